/*
 * Tests four library pieces: a job queue that runs jobs in order and reports exceptions through an
 * event, a gate that opens on Restart and closes again after a set period, a round trip of contour
 * metadata through its string form, and a mapping of score arrays to tags by a percent threshold.
 * Work that runs asynchronously is awaited on wait handles with time limits rather than fixed
 * sleeps.
 */
using Lib.ImageProcessing;
using Lib.Ip;
using Lib.Messaging;
using Lib.Processors;
using Lib.StringConverters;
using Lib.Tagging;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace Tests.Lib
{
    [TestClass]
    public class LibTests
    {
        [TestMethod]
        public void QueueProcessorRunsJobsInOrderAndSurvivesErrors()
        {
            var processor = new QueueProcessor(3, false);
            var done = new List<int>();
            var errors = new List<Exception>();
            var finished = new ManualResetEventSlim();
            processor.ErrorEvent += (s, e) => errors.Add(e);

            // The sleep makes the order check meaningful: if jobs ran side by side, 3, 4 and 5
            // would be added before 1.
            processor.AddJob(new JobItem<int>(n => { Thread.Sleep(100); done.Add(n); return true; }, 1));
            // The throwing job must not stop the queue; its exception reaches ErrorEvent and 2
            // never reaches done.
            processor.AddJob(new JobItem<int>(n => throw new InvalidOperationException("bad job"), 2));
            for (int i = 3; i <= 5; i++)
                processor.AddJob(new JobItem<int>(n => { done.Add(n); return true; }, i));
            // This job only sets the signal; because jobs run in order, it runs only after every
            // earlier job has finished.
            processor.AddJob(new JobItem<int>(n => { finished.Set(); return true; }, 0));

            Assert.IsTrue(finished.Wait(5000));
            // Job 2 is missing because it threw before adding its number.
            CollectionAssert.AreEqual(new[] { 1, 3, 4, 5 }, done);
            Assert.AreEqual("bad job", errors.Single().Message);
        }

        [TestMethod]
        public void GateClosesAfterItsTimeAndCountsScenes()
        {
            var gate = new GateScheduler(0.2, false);
            var closed = new List<CloseEventArgs>();
            var closedSignal = new AutoResetEvent(false);
            gate.ClosedEvent += (s, e) => { closed.Add(e); closedSignal.Set(); };
            // A new gate starts closed until Restart opens it.
            Assert.IsFalse(gate.IsOpen);

            gate.Restart();
            Assert.IsTrue(gate.IsOpen);
            Assert.IsTrue(closedSignal.WaitOne(3000));
            Assert.IsFalse(gate.IsOpen);

            gate.Restart();
            Assert.IsTrue(closedSignal.WaitOne(3000));
            // Each close raises ClosedEvent and counts once; OldValue carries the counter before
            // that close, so it is 0 and then 1.
            Assert.AreEqual(2, gate.CloseCounter);
            Assert.AreEqual(0, closed[0].OldValue);
            Assert.AreEqual(1, closed[1].OldValue);
        }

        [TestMethod]
        public void MetaInfoRoundTripKeepsContoursAndTags()
        {
            // A whole-second timestamp, so the value read back can be compared for exact equality.
            var updated = new DateTime(2024, 3, 5, 10, 0, 0);
            var contour = new Contour(new List<Point> { new Point(1, 2), new Point(30, 40) })
            {
                Tags = new List<Tag> { new Tag { ID = "person", Name = "person", Confidence = 91.5 } },
                Tagger = eTaggers.AI,
                Updated = updated,
            };
            // The second contour has no tags, which checks that a null Tags list comes back as
            // null.
            var meta = new MetaInfo { Contours = new List<Contour> { contour, new Contour(new List<Point> { new Point(5, 6) }) } };

            MetaInfo back = MetaInfoConverter.StringToMetaInfo(MetaInfoConverter.Metainfo2String(meta));

            Assert.AreEqual(2, back.Contours.Count);
            CollectionAssert.AreEqual(contour.ContourPoints, back.Contours[0].ContourPoints);
            Assert.AreEqual(91.5, back.Contours[0].Tags.Single().Confidence);
            Assert.AreEqual("person", back.Contours[0].Tags.Single().ID);
            Assert.AreEqual(eTaggers.AI, back.Contours[0].Tagger);
            Assert.AreEqual(updated, back.Contours[0].Updated);
            Assert.IsNull(back.Contours[1].Tags);
            // Text that cannot be parsed gives an empty MetaInfo rather than an exception.
            Assert.AreEqual(0, MetaInfoConverter.StringToMetaInfo("not json").Contours.Count);
        }

        [TestMethod]
        public void ConvertResponseKeepsTagsAboveThreshold()
        {
            var categories = new List<string> { "person", "car", "cat" };

            // The threshold is in percent and the scores are fractions: 0.9 becomes 90 and is
            // kept, 0.2 becomes 20 and is dropped, and 0.5 becomes 50, equal to the threshold, and
            // is kept.
            List<Tag> tags = TagMapping.ConvertResponse(50, new[] { 0.9f, 0.2f, 0.5f }, categories);

            CollectionAssert.AreEqual(new[] { "person", "cat" }, tags.Select(t => t.ID).ToList());
            Assert.AreEqual(90, tags[0].Confidence, 0.001);
        }
    }
}
