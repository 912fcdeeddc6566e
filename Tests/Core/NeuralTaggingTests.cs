/*
 * Covers tag categories, training and analysis of the neural processor, and tagging of recorded
 * days. It uses synthetic 160 by 120 PPM frames with a noisy light square in the left half and a
 * dark square in the right half. One NeuralControlModul is shared by the whole class and is first
 * made to hold the "light" and "shadow" categories. Train sends 80 user-tagged detections through
 * a NeuralProcessor, one at a time. Record writes frames into a DIVX video in a camera's history
 * folder for a day, plus one history row per frame. The seeded _random and the modul's category
 * list are shared state: tests add and remove categories and draw frames from the same sequence.
 */
using Core.Analyzer.DeepNet;
using Core.CoreInterface;
using Core.Image;
using Core.NeuralControl;
using Core.NeuralControl.Extensions;
using Core.NeuralControl.Structures;
using Core.Processes;
using Core.Recording;
using Core.Tagging;
using Core.VideoWriter;
using DataBase;
using DataBase.Structures;
using Lib.Buffers;
using Lib.ImageProcessing;
using Lib.Ip;
using Lib.StringConverters;
using Lib.Tagging;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Tests.Core
{
    /// <summary>
    /// Tag categories (NeuralControlModul), training and analysis (NeuralProcessor) and the tagging of a recorded day (DataTagger).
    /// </summary>
    [TestClass]
    public class NeuralTaggingTests
    {
        const int Width = 160;
        const int Height = 120;

        /// <summary>
        /// One seeded generator for all tests, so the frames repeat between runs but depend on the
        /// order the tests run in.
        /// </summary>
        static readonly Random _random = new Random(2);
        static string _folder;
        static NeuralControlModul _modul;

        [ClassInitialize]
        public static void Init(TestContext context)
        {
            _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "NeuralTaggingTests-" + Guid.NewGuid().ToString("N"))).FullName;
            _modul = new NeuralControlModul();
            // Only names that are missing are added, so categories already stored are not
            // duplicated.
            foreach (string name in new[] { "light", "shadow" }.Where(n => _modul.GetCategories().All(c => c.Name != n)))
            {
                _modul.AddNewCategory(name);
            }
        }

        [ClassCleanup]
        public static void Cleanup()
        {
            Directory.Delete(_folder, true);
        }

        // A gray frame with a light square in its left half and a dark one in its right half, at random places and sizes.
        static (string File, Rectangle Light, Rectangle Shadow) Frame()
        {
            // Square sides are 16 to 39 pixels.
            int lightSide = _random.Next(16, 40);
            int shadowSide = _random.Next(16, 40);
            // The light square's x stays below Width / 2 - lightSide, so the square lies in
            // columns 0 to 79. The shadow square is offset by Width / 2, so it starts at column 80
            // or later.
            var light = new Rectangle(_random.Next(0, Width / 2 - lightSide), _random.Next(0, Height - lightSide), lightSide, lightSide);
            var shadow = new Rectangle(Width / 2 + _random.Next(0, Width / 2 - shadowSide), _random.Next(0, Height - shadowSide), shadowSide, shadowSide);
            byte[] pixels = new byte[Width * Height * 3];
            for (int i = 0; i < pixels.Length; i++)
            {
                // i / 3 is the pixel number, which gives column and row. For example, i = 483 is
                // pixel 161, which is point (1, 1).
                var point = new Point(i / 3 % Width, i / 3 / Width);
                // Each of the three channels is drawn separately: light 180 to 255, shadow 0 to
                // 59, background 80 to 139.
                pixels[i] = (byte)(light.Contains(point) ? _random.Next(180, 256) : shadow.Contains(point) ? _random.Next(0, 60) : _random.Next(80, 140));
            }
            string file = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".ppm");
            File.WriteAllBytes(file, Encoding.ASCII.GetBytes($"P6\n{Width} {Height}\n255\n").Concat(pixels).ToArray());
            return (file, light, shadow);
        }

        static Contour Contour(Rectangle r, eTaggers tagger = eTaggers.NoTagger, string tag = null)
        {
            // The four corners with inclusive right and bottom edges. Rectangle (10, 20, 16, 16)
            // gives (10,20), (25,20), (25,35), (10,35).
            var points = new List<Point> { r.Location, new Point(r.Right - 1, r.Top), new Point(r.Right - 1, r.Bottom - 1), new Point(r.Left, r.Bottom - 1) };
            // Without a tag name, Tags is left null and the contour counts as untagged.
            return new Contour(points) { Tagger = tagger, Tags = tag == null ? null : new List<Tag> { new Tag { ID = tag, Name = tag } } };
        }

        static string MetaInfo(params Contour[] contours) => MetaInfoConverter.Metainfo2String(new MetaInfo { Contours = contours.ToList() });

        static string TagsOf(Contour contour) => string.Join(",", contour.Tags.Select(t => t.ID));

        // Detections whose contours the user tagged, one category after the other, through the processor as NeuralControlModul feeds it.
        static NeuralProcessor Train(DeepNetwork network, List<double> errors)
        {
            network.LoadNetwork(1);
            // The processor takes its items from a five-slot buffer and trains the given network.
            var processor = new NeuralProcessor(new ItemBuffer(5, "NeuralItemBuffer", true), network);
            var ready = new AutoResetEvent(false);
            // Each finished item adds its error and releases the wait in the loop, so items go
            // through one at a time.
            processor.TrainOneIsReady += (s, e) => { errors.Add(e.Delta); ready.Set(); };
            // 80 fresh frames. Even items train the "light" category and odd items train "shadow",
            // although both contours are tagged in every item.
            for (int i = 0; i < 80; i++)
            {
                var frame = Frame();
                processor.AddItem(new TrainOneItem
                {
                    Image = new CVImage(frame.File),
                    Data = new HistoryData { MetaInfoSerialized = MetaInfo(Contour(frame.Light, eTaggers.User, "light"), Contour(frame.Shadow, eTaggers.User, "shadow")) },
                    TrainCategoryIndex = network.Categories.IndexOf(i % 2 == 0 ? "light" : "shadow"),
                    CategoryCount = network.Categories.Count
                });
                Assert.IsTrue(ready.WaitOne(5000), "no TrainOneIsReady");
            }
            // The processor is returned still running, and callers stop it.
            return processor;
        }

        // Detections of the frames recorded on a day of a camera's history, one a frame, with the given contours.
        static HistoryDataBase Record(string id, DateTime day, (string File, Rectangle Light, Rectangle Shadow)[] frames, Func<int, string> metaInfo)
        {
            string folder = Directory.CreateDirectory(DbPathGenerator.GetHistoryDbFolder(_folder, id, day)).FullName;
            var writer = new VideoWriter();
            // The video name matches the file name written into every history row, and row i
            // points at frame i.
            Assert.IsTrue(writer.OpenVideoWriter(Path.Combine(folder, "rec.avi"), writer.Fourcc('D', 'I', 'V', 'X'), 10, Width, Height, true));
            foreach (var frame in frames)
            {
                using CVImage image = new CVImage(frame.File);
                Assert.IsTrue(writer.WriteFrame(image));
            }
            writer.ReleaseVideoWriter();
            var db = new HistoryDataBase(id);
            db.CreateIfNotExists(folder);
            for (int i = 0; i < frames.Length; i++)
            {
                // Row i is stamped one second apart starting at day + 1 s. It has difference 3.0,
                // frame index i, and scene number i + 1.
                db.HistoryTable.InsertIntoHistoryTable(day.AddSeconds(i + 1), 3.0, "rec.avi", i, metaInfo(i), "", false, i + 1);
            }
            return db;
        }

        [TestMethod]
        public void CategoriesAddedAndRemovedComeBackAndFeedTheNetwork()
        {
            // Taken before the two extra categories are added, because the test returns the list
            // to this size at the end.
            int count = _modul.GetCategories().Count;
            _modul.AddNewCategory("cat");
            _modul.AddNewCategory("dog");
            CategoryTag cat = _modul.GetCategories().Single(n => n.Name == "cat");
            // A new category gets the next free index, which equals the number of categories
            // already there.
            Assert.AreEqual(count, cat.CategoryIndex);

            _modul.RemoveCategory(cat);
            List<CategoryTag> categories = _modul.GetCategories();
            // After "cat" is removed, the indexes stay contiguous: with count 2, cat held 2 and
            // dog 3, and dog moves down to 2.
            CollectionAssert.AreEqual(Enumerable.Range(0, count + 1).ToList(), categories.Select(n => n.CategoryIndex).ToList());
            // Renaming goes through SaveCategory, and the network loaded below must show the new
            // name.
            categories[count].Name = "bird";
            _modul.SaveCategory(categories[count]);
            var network = new DeepNetwork();
            network.LoadNetwork(1);
            // The network must list the same names as the modul, in the same order.
            CollectionAssert.AreEqual(_modul.GetCategories().Select(n => n.Name).ToList(), network.Categories);
            Assert.AreEqual("bird", network.Categories.Last());

            _modul.RemoveCategory(categories[count]);
            Assert.AreEqual(count, _modul.GetCategories().Count);
        }

        [TestMethod]
        public void TrainedProcessorSeparatesTheCategoriesAndTagsAnalyzedContours()
        {
            var network = new DeepNetwork();
            var errors = new List<double>();
            NeuralProcessor processor = Train(network, errors);
            // One error per detection; only the contour tagged with the item's category is trained.
            Assert.AreEqual(80, errors.Count);
            // Only the last 20 of the 80 errors are averaged, so the early, untrained steps do not
            // count.
            Assert.IsTrue(errors.Skip(60).Average() < 0.2, "error " + errors.Skip(60).Average());

            int light = network.Categories.IndexOf("light");
            int shadow = network.Categories.IndexOf("shadow");
            var frame = Frame();
            using (var image = new CVImage(frame.File))
            {
                // The frame comes after training, so this checks the network on squares it has not
                // seen.
                Assert.IsTrue(network.Predict(image, frame.Light)[light] > 0.8 && network.Predict(image, frame.Shadow)[shadow] > 0.8);
            }

            NeuralAnalysisReadyEventArgs analyzed = null;
            var ready = new AutoResetEvent(false);
            processor.DataAnalysisIsReady += (s, e) => { analyzed = e; ready.Set(); };
            // Three contours: the light and shadow squares untagged, plus the shadow square again
            // tagged "light" by the user.
            var data = new HistoryData { MetaInfoSerialized = MetaInfo(Contour(frame.Light), Contour(frame.Shadow), Contour(frame.Shadow, eTaggers.User, "light")) };
            processor.AddItem(new AnalyzeOneItem { Image = new CVImage(frame.File), Data = data });
            Assert.IsTrue(ready.WaitOne(5000));
            // The processor is stopped once the analysis event has fired.
            processor.Stop();

            // The user's tag stays; the others get the network's tags above the confidence threshold.
            Assert.AreEqual(2, analyzed.TaggedRois.Count);
            Assert.AreEqual("light", analyzed.TaggedRois[0].Tags[0].Name);
            Assert.AreEqual("shadow", analyzed.TaggedRois[1].Tags[0].Name);
            List<Contour> contours = MetaInfoConverter.StringToMetaInfo(analyzed.HistoryData.MetaInfoSerialized).Contours;
            // The user's contour keeps "light" even though it covers the dark square.
            Assert.AreEqual("light,shadow,light", string.Join(",", contours.Select(TagsOf)));
            // Contours tagged by the network are marked as AI, while the user's contour keeps the
            // User mark.
            Assert.AreEqual(eTaggers.AI, contours[0].Tagger);
            Assert.AreEqual(eTaggers.User, contours[2].Tagger);

            // The training sets: detections with a contour that the user (not the network) tagged with the category.
            var statistics = new List<StatisticsPerDevice> { new StatisticsPerDevice("cam") { StatisticsData = new List<HistoryData> { analyzed.HistoryData } } };
            List<HistoryDataPerCategory> sets = DataOrganizer.GetCategorySets(statistics, _modul.GetCategories());
            // Only the user-tagged contour counts, so "light" gets the one detection and "shadow"
            // gets none.
            Assert.AreEqual(1, sets.Single(n => n.Category.Name == "light").HistoryDatas.Count);
            Assert.AreEqual(0, sets.Single(n => n.Category.Name == "shadow").HistoryDatas.Count);

            // A batch of one, trained by NeuralControlModul's processors: its error is raised as NetworkTrainingIsReady.
            // (The history read that would answer the request takes WPF types, so the test hands the detection on.)
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // The modul's private processors are reached through reflection, so the test can feed
            // them directly.
            var controlProcessor = (NeuralControlProcessor)typeof(NeuralControlModul).GetField("_neuralControlProcessor", flags).GetValue(_modul);
            var neuralProcessor = (NeuralProcessor)typeof(NeuralControlModul).GetField("_neuralProcessor", flags).GetValue(_modul);
            double trained = double.NaN;
            TrainOneIsReadyEventArgs raised = null;
            var trainedReady = new AutoResetEvent(false);
            neuralProcessor.TrainOneIsReady += (s, e) => { trained = e.Delta; trainedReady.Set(); };
            // Both handlers set the same AutoResetEvent, so each wait below consumes one signal,
            // from whichever event fires.
            _modul.NetworkTrainingIsReady += (s, e) => { raised = e; trainedReady.Set(); };
            // The detection is pointed at a newly created engine, which is removed near the end of
            // the test.
            analyzed.HistoryData.DeviceId = CoreStatic.CreateEngine(Guid.NewGuid().ToString("N"), false).DeviceId;
            statistics[0].IsReady = true;
            var batch = new TrainNetwork { MaxIterations = 1, BatchSize = 1, StatisticsForDevices = statistics };
            // Categories is set through reflection rather than in the initializer.
            typeof(TrainNetwork).GetProperty("Categories").SetValue(batch, _modul.GetCategories());
            // One item trained with the "light" category sets trained before the batch runs.
            neuralProcessor.AddItem(new TrainOneItem { Image = new CVImage(frame.File), Data = analyzed.HistoryData, TrainCategoryIndex = light, CategoryCount = network.Categories.Count });
            Assert.IsTrue(trainedReady.WaitOne(10000), "no TrainOneIsReady");
            controlProcessor.AddItem(batch);
            Assert.IsTrue(trainedReady.WaitOne(10000), "no NetworkTrainingIsReady");
            // Stopped while it waits for the detection, the training reports no batch.
            controlProcessor.AddItem(batch);
            // The pause gives the second batch time to start waiting before StopTrain is called.
            Thread.Sleep(500);
            _modul.StopTrain();
            Assert.IsFalse(trainedReady.WaitOne(1000), "batch reported after the stop");
            CoreStatic.RemoveEngine(analyzed.HistoryData.DeviceId);
            Assert.IsTrue(trained > 0, "error " + trained);
            // The error raised with NetworkTrainingIsReady must equal the last error reported by
            // TrainOneIsReady.
            Assert.AreEqual(trained, raised.Delta);
        }

        [TestMethod]
        public void UserTagsOfAnEarlierDayAreSavedAndSelectedForTraining()
        {
            // Detections recorded yesterday and today; the user tags their contours as the trainer panel saves a pick.
            string id = Guid.NewGuid().ToString("N");
            // Four frames: the first two are recorded for yesterday and the last two for today.
            var frames = Enumerable.Range(0, 4).Select(n => Frame()).ToArray();
            HistoryDataBase earlier = Record(id, DateTime.Today.AddDays(-1), frames.Take(2).ToArray(), i => MetaInfo(Contour(frames[i].Light), Contour(frames[i].Shadow)));
            Record(id, DateTime.Today, frames.Skip(2).ToArray(), i => MetaInfo(Contour(frames[2 + i].Light), Contour(frames[2 + i].Shadow)));
            ProcessingEngine engine = CoreStatic.CreateEngine(id, false);
            engine.Settings.HistoryDbPath.Value = _folder;
            var storage = new DataStorage(engine.Settings, new ItemPoolBuffer(2, "MemoryBuffer", true));
            // One TagDbEntryUpdatedEvent is expected per row, four in all.
            var updated = new CountdownEvent(frames.Length);
            engine.History.RequestManager.TagDbEntryUpdatedEvent += (s, e) => updated.Signal();
            // The statistics request of a training: every day from DateTime.MinValue on (HistoryReaderProcess).
            foreach (HistoryData row in storage.GetHistoryStatisticsOfDays(DateTime.MinValue, DateTime.Now))
            {
                // MainFile.Index is the frame's index within its own day's video, so today's rows
                // are offset by 2 in frames.
                var frame = frames[row.CreationTime.Date == DateTime.Today ? 2 + row.MainFile.Index : row.MainFile.Index];
                row.DeviceId = id;
                // Only the light square is tagged by the user, and the shadow contour stays
                // untagged.
                row.MetaInfoSerialized = MetaInfo(Contour(frame.Light, eTaggers.User, "light"), Contour(frame.Shadow));
                _modul.UpdateTag(row, eTaggers.User);
            }
            Assert.IsTrue(updated.Wait(10000), "tags not saved");
            CoreStatic.RemoveEngine(id);

            // The contours of yesterday's rows, in row order, so saved[0] is the light contour of
            // the first row.
            List<Contour> saved = earlier.HistoryTable.SelectFromHistoryTable(DateTime.MinValue, DateTime.Now).SelectMany(n => MetaInfoConverter.StringToMetaInfo(n.MetaInfoSerialized).Contours).ToList();
            Assert.AreEqual("light", TagsOf(saved[0]));
            Assert.AreEqual(eTaggers.User, saved[0].Tagger);
            // The database file is read directly to check the distinct isUserTagged value stored
            // in the history table.
            using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + DbPathGenerator.GetHistoryDbPath(DbPathGenerator.GetHistoryDbFolder(_folder, id, DateTime.Today.AddDays(-1)), id)))
            {
                connection.Open();
                using var command = new System.Data.SQLite.SQLiteCommand("SELECT DISTINCT isUserTagged FROM history", connection);
                Assert.AreEqual((long)eTaggers.User, Convert.ToInt64(command.ExecuteScalar()));
            }

            // Training takes the detections of both days for the category the user gave.
            var statistics = new List<StatisticsPerDevice> { new StatisticsPerDevice(id) { StatisticsData = storage.GetHistoryStatisticsOfDays(DateTime.MinValue, DateTime.Now) } };
            List<HistoryDataPerCategory> sets = DataOrganizer.GetCategorySets(statistics, _modul.GetCategories());
            // Two rows from each day, so four in all and two of them from before today.
            Assert.AreEqual(4, sets.Single(n => n.Category.Name == "light").HistoryDatas.Count);
            Assert.AreEqual(2, sets.Single(n => n.Category.Name == "light").HistoryDatas.Count(n => n.CreationTime < DateTime.Today));
            Assert.AreEqual(0, sets.Single(n => n.Category.Name == "shadow").HistoryDatas.Count);
        }

        [TestMethod]
        public void TaggerTagsTheContoursOfARecordedDayWithTheCurrentNetwork()
        {
            // Two detections recorded today, one contour of the second tagged by the user.
            string id = Guid.NewGuid().ToString("N");
            var frames = new[] { Frame(), Frame() };
            // The second detection's shadow contour carries a user tag "light", so it must survive
            // both scans.
            HistoryDataBase db = Record(id, DateTime.Today, frames, i => i == 0
                ? MetaInfo(Contour(frames[0].Light), Contour(frames[0].Shadow))
                : MetaInfo(Contour(frames[1].Light), Contour(frames[1].Shadow, eTaggers.User, "light")));
            ProcessingEngine engine = CoreStatic.CreateEngine(id, false);
            engine.Settings.HistoryDbPath.Value = _folder;
            var done = new ManualResetEventSlim();
            // Scan completion is detected when a status change reports the tagger as no longer
            // active.
            EventHandler<TaggingStatusEventArgs> onStatus = (s, e) => { if (!e.IsActive) done.Set(); };
            CoreStatic.Tagger.StatusChanged += onStatus;
            try
            {
                CoreStatic.SoftwareSettings.IsTaggingEnabled.Value = true;
            }
            catch (FileNotFoundException)
            {
                // Enabling calls DataTagger.Start, which goes through the WPF dispatcher (not on Linux).
            }

            // A scan with a category that has no trained weights, then the category goes and the network is trained.
            _modul.AddNewCategory("unknown");
            CoreStatic.Tagger.Restart();
            Assert.IsTrue(done.Wait(60000), "tagging did not end");
            _modul.RemoveCategory(_modul.GetCategories().Single(n => n.Name == "unknown"));
            // A freshly trained network is left behind for the second scan, and its processor is
            // stopped.
            Train(new DeepNetwork(), new List<double>()).Stop();
            // Reset so the next wait covers only the second scan.
            done.Reset();
            CoreStatic.Tagger.Restart();
            Assert.IsTrue(done.Wait(60000), "tagging did not end");
            CoreStatic.Tagger.StatusChanged -= onStatus;
            CoreStatic.SoftwareSettings.IsTaggingEnabled.Value = false;
            CoreStatic.RemoveEngine(id);

            List<List<Contour>> rows = db.HistoryTable.SelectFromHistoryTable(DateTime.Today, DateTime.Now)
                .Select(n => MetaInfoConverter.StringToMetaInfo(n.MetaInfoSerialized).Contours).ToList();
            // The network tags the three untagged contours as light, shadow and light. The user's
            // "light" on the dark square stays.
            Assert.AreEqual("light|shadow|light|light", string.Join("|", rows.SelectMany(n => n).Select(TagsOf)));
            // The first contour's confidence must be at least the configured minimum tag
            // confidence.
            Assert.IsTrue(rows[0][0].Tags[0].Confidence >= CoreStatic.SoftwareSettings.MinTagConfidencePerc.Value);
            CollectionAssert.AreEqual(new[] { eTaggers.AI, eTaggers.AI, eTaggers.AI, eTaggers.User }, rows.SelectMany(n => n).Select(n => n.Tagger).ToArray());
        }
    }
}
