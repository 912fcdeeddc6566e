using Core.Analyzer.DeepNet;
using Core.CoreInterface;
using Core.Image;
using Core.NeuralControl;
using Core.NeuralControl.Extensions;
using Core.NeuralControl.Structures;
using Core.Processes;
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

        static readonly Random _random = new Random(2);
        static string _folder;
        static NeuralControlModul _modul;

        [ClassInitialize]
        public static void Init(TestContext context)
        {
            _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "NeuralTaggingTests-" + Guid.NewGuid().ToString("N"))).FullName;
            _modul = new NeuralControlModul();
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
            int lightSide = _random.Next(16, 40);
            int shadowSide = _random.Next(16, 40);
            var light = new Rectangle(_random.Next(0, Width / 2 - lightSide), _random.Next(0, Height - lightSide), lightSide, lightSide);
            var shadow = new Rectangle(Width / 2 + _random.Next(0, Width / 2 - shadowSide), _random.Next(0, Height - shadowSide), shadowSide, shadowSide);
            byte[] pixels = new byte[Width * Height * 3];
            for (int i = 0; i < pixels.Length; i++)
            {
                var point = new Point(i / 3 % Width, i / 3 / Width);
                pixels[i] = (byte)(light.Contains(point) ? _random.Next(180, 256) : shadow.Contains(point) ? _random.Next(0, 60) : _random.Next(80, 140));
            }
            string file = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".ppm");
            File.WriteAllBytes(file, Encoding.ASCII.GetBytes($"P6\n{Width} {Height}\n255\n").Concat(pixels).ToArray());
            return (file, light, shadow);
        }

        static Contour Contour(Rectangle r, eTaggers tagger = eTaggers.NoTagger, string tag = null)
        {
            var points = new List<Point> { r.Location, new Point(r.Right - 1, r.Top), new Point(r.Right - 1, r.Bottom - 1), new Point(r.Left, r.Bottom - 1) };
            return new Contour(points) { Tagger = tagger, Tags = tag == null ? null : new List<Tag> { new Tag { ID = tag, Name = tag } } };
        }

        static string MetaInfo(params Contour[] contours) => MetaInfoConverter.Metainfo2String(new MetaInfo { Contours = contours.ToList() });

        static string TagsOf(Contour contour) => string.Join(",", contour.Tags.Select(t => t.ID));

        // Detections whose contours the user tagged, one category after the other, through the processor as NeuralControlModul feeds it.
        static NeuralProcessor Train(DeepNetwork network, List<double> errors)
        {
            network.LoadNetwork(1);
            var processor = new NeuralProcessor(new ItemBuffer(5, "NeuralItemBuffer", true), network);
            var ready = new AutoResetEvent(false);
            processor.TrainOneIsReady += (s, e) => { errors.Add(e.Delta); ready.Set(); };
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
            return processor;
        }

        [TestMethod]
        public void CategoriesAddedAndRemovedComeBackAndFeedTheNetwork()
        {
            int count = _modul.GetCategories().Count;
            _modul.AddNewCategory("cat");
            _modul.AddNewCategory("dog");
            CategoryTag cat = _modul.GetCategories().Single(n => n.Name == "cat");
            Assert.AreEqual(count, cat.CategoryIndex);

            _modul.RemoveCategory(cat);
            List<CategoryTag> categories = _modul.GetCategories();
            CollectionAssert.AreEqual(Enumerable.Range(0, count + 1).ToList(), categories.Select(n => n.CategoryIndex).ToList());
            categories[count].Name = "bird";
            _modul.SaveCategory(categories[count]);
            var network = new DeepNetwork();
            network.LoadNetwork(1);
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
            Assert.IsTrue(errors.Skip(60).Average() < 0.2, "error " + errors.Skip(60).Average());

            int light = network.Categories.IndexOf("light");
            int shadow = network.Categories.IndexOf("shadow");
            var frame = Frame();
            using (var image = new CVImage(frame.File))
            {
                Assert.IsTrue(network.Predict(image, frame.Light)[light] > 0.8 && network.Predict(image, frame.Shadow)[shadow] > 0.8);
            }

            NeuralAnalysisReadyEventArgs analyzed = null;
            var ready = new AutoResetEvent(false);
            processor.DataAnalysisIsReady += (s, e) => { analyzed = e; ready.Set(); };
            var data = new HistoryData { MetaInfoSerialized = MetaInfo(Contour(frame.Light), Contour(frame.Shadow), Contour(frame.Shadow, eTaggers.User, "light")) };
            processor.AddItem(new AnalyzeOneItem { Image = new CVImage(frame.File), Data = data });
            Assert.IsTrue(ready.WaitOne(5000));
            processor.Stop();

            // The user's tag stays; the others get the network's tags above the confidence threshold.
            Assert.AreEqual(2, analyzed.TaggedRois.Count);
            Assert.AreEqual("light", analyzed.TaggedRois[0].Tags[0].Name);
            Assert.AreEqual("shadow", analyzed.TaggedRois[1].Tags[0].Name);
            List<Contour> contours = MetaInfoConverter.StringToMetaInfo(analyzed.HistoryData.MetaInfoSerialized).Contours;
            Assert.AreEqual("light,shadow,light", string.Join(",", contours.Select(TagsOf)));
            Assert.AreEqual(eTaggers.AI, contours[0].Tagger);
            Assert.AreEqual(eTaggers.User, contours[2].Tagger);

            // The training sets: detections with a contour that the user (not the network) tagged with the category.
            var statistics = new List<StatisticsPerDevice> { new StatisticsPerDevice("cam") { StatisticsData = new List<HistoryData> { analyzed.HistoryData } } };
            List<HistoryDataPerCategory> sets = DataOrganizer.GetCategorySets(statistics, _modul.GetCategories());
            Assert.AreEqual(1, sets.Single(n => n.Category.Name == "light").HistoryDatas.Count);
            Assert.AreEqual(0, sets.Single(n => n.Category.Name == "shadow").HistoryDatas.Count);
        }

        [TestMethod]
        public void TaggerTagsTheContoursOfARecordedDay()
        {
            Train(new DeepNetwork(), new List<double>()).Stop();

            // Two detections recorded today, one contour of the second tagged by the user.
            string id = Guid.NewGuid().ToString("N");
            string folder = Directory.CreateDirectory(DbPathGenerator.GetHistoryDbFolder(_folder, id, DateTime.Today)).FullName;
            var frames = new[] { Frame(), Frame() };
            var writer = new VideoWriter();
            Assert.IsTrue(writer.OpenVideoWriter(Path.Combine(folder, "rec.avi"), writer.Fourcc('D', 'I', 'V', 'X'), 10, Width, Height, true));
            foreach (var frame in frames)
            {
                using CVImage image = new CVImage(frame.File);
                Assert.IsTrue(writer.WriteFrame(image));
            }
            writer.ReleaseVideoWriter();
            var db = new HistoryDataBase(id);
            db.CreateIfNotExists(folder);
            db.HistoryTable.InsertIntoHistoryTable(DateTime.Today.AddSeconds(1), 3.0, "rec.avi", 0, MetaInfo(Contour(frames[0].Light), Contour(frames[0].Shadow)), "", false, 1);
            db.HistoryTable.InsertIntoHistoryTable(DateTime.Today.AddSeconds(2), 3.0, "rec.avi", 1, MetaInfo(Contour(frames[1].Light), Contour(frames[1].Shadow, eTaggers.User, "light")), "", false, 2);

            ProcessingEngine engine = CoreStatic.CreateEngine(id, false);
            engine.Settings.HistoryDbPath.Value = _folder;
            var done = new ManualResetEventSlim();
            CoreStatic.Tagger.StatusChanged += (s, e) => { if (!e.IsActive) done.Set(); };
            try
            {
                CoreStatic.SoftwareSettings.IsTaggingEnabled.Value = true;
            }
            catch (FileNotFoundException)
            {
                // Enabling calls DataTagger.Start, which goes through the WPF dispatcher (not on Linux).
            }
            CoreStatic.Tagger.Restart();
            Assert.IsTrue(done.Wait(60000), "tagging did not end");
            CoreStatic.SoftwareSettings.IsTaggingEnabled.Value = false;
            CoreStatic.RemoveEngine(id);

            List<List<Contour>> rows = db.HistoryTable.SelectFromHistoryTable(DateTime.Today, DateTime.Now)
                .Select(n => MetaInfoConverter.StringToMetaInfo(n.MetaInfoSerialized).Contours).ToList();
            Assert.AreEqual("light|shadow|light|light", string.Join("|", rows.SelectMany(n => n).Select(TagsOf)));
            Assert.IsTrue(rows[0][0].Tags[0].Confidence >= CoreStatic.SoftwareSettings.MinTagConfidencePerc.Value);
            CollectionAssert.AreEqual(new[] { eTaggers.AI, eTaggers.AI, eTaggers.AI, eTaggers.User }, rows.SelectMany(n => n).Select(n => n.Tagger).ToArray());
        }
    }
}
