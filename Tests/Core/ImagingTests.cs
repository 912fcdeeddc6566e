/*
 * Drives the native imaging wrapper with synthetic 320 by 240 PPM frames: mid gray, with an
 * optional bright square whose top edge is at row 100. Each test gets its own temporary folder,
 * created before the test and deleted after it. DiffAnalyzer is used in pairs of calls: first with
 * the empty background, then with a frame that has the square. The single contour it finds is
 * reduced to a bounding box, which must lie near the drawn square. Other tests write a DIVX video
 * and read it back, check the native polygon-versus-area test used for live detections, and check
 * how CVImage handles being disposed.
 */
using Core.Analysis;
using Core.Capture;
using Core.Processes;
using Core.Storage.Settings;
using Lib.StringConverters;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Core.Image
{
    /// <summary>
    /// The native Imaging library through VideoWriter, VideoCapture, DiffAnalyzer and CVImage.
    /// </summary>
    [TestClass]
    public class ImagingTests
    {
        const int Width = 320;
        const int Height = 240;
        /// <summary>
        /// The default side of the bright square, in pixels.
        /// </summary>
        const int Side = 40;

        string _folder;

        [TestInitialize]
        public void Init()
        {
            // A GUID in the folder name keeps repeated or parallel runs from sharing files.
            _folder = Path.Combine(Path.GetTempPath(), "ImagingTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
        }

        [TestCleanup]
        public void Cleanup()
        {
            Directory.Delete(_folder, true);
        }

        // A gray frame, with a bright square whose top-left corner is at (x, 100) when x >= 0.
        CVImage Frame(int x, int side = Side)
        {
            // Three bytes per pixel, all set to 60, give a uniform gray frame.
            byte[] pixels = Enumerable.Repeat((byte)60, Width * Height * 3).ToArray();
            // A negative x skips the loop and leaves a plain background frame. Otherwise rows 100
            // to 100 + side - 1 are filled.
            for (int row = 100; x >= 0 && row < 100 + side; row++)
            {
                // Fills side pixels (side * 3 bytes) of one row starting at column x. For example,
                // x = 20 in row 100 starts at byte (32000 + 20) * 3 = 96060. Callers keep x + side
                // within the width; otherwise the fill spills into the next row.
                Array.Fill(pixels, (byte)200, (row * Width + x) * 3, side * 3);
            }
            // Every call overwrites the same file. Tests still use earlier frames after later
            // calls, so they rely on each CVImage holding its own pixels once it is constructed.
            string file = Path.Combine(_folder, "frame.ppm");
            File.WriteAllBytes(file, System.Text.Encoding.ASCII.GetBytes($"P6\n{Width} {Height}\n255\n").Concat(pixels).ToArray());
            return new CVImage(file);
        }

        EngineSettings Settings()
        {
            // Settings are rooted in the test folder under the device name "cam", so every
            // analyzer in a test reads the same device settings.
            var settings = new Core.CoreInterface.Structures.Settings(_folder);
            return new EngineSettings("cam", new SettingsDbStorage("cam", settings.DeviceSettings));
        }

        // The bounding box of the single contour found.
        static Rectangle Box(AnalysisResult result)
        {
            // Exactly one contour is required before the box is taken.
            Assert.AreEqual(1, result.MetaInfo.Contours.Count);
            var points = result.MetaInfo.Contours[0].ContourPoints;
            int left = points.Min(p => p.X);
            int top = points.Min(p => p.Y);
            // Width and height are max minus min. A 40-pixel square spanning 100 to 139 therefore
            // gives 39, which the size tolerance absorbs.
            return new Rectangle(left, top, points.Max(p => p.X) - left, points.Max(p => p.Y) - top);
        }

        static void AssertAround(int x, Rectangle box)
        {
            // The position may be off by up to 5 pixels and each side by up to 8.
            Assert.IsTrue(Math.Abs(box.X - x) <= 5 && Math.Abs(box.Y - 100) <= 5, "box at " + box);
            Assert.IsTrue(Math.Abs(box.Width - Side) <= 8 && Math.Abs(box.Height - Side) <= 8, "box size " + box);
        }

        [TestMethod]
        public void VideoWrittenAsDivxReadsBack()
        {
            string file = Path.Combine(_folder, "video.avi");
            var writer = new Core.VideoWriter.VideoWriter();
            int fourcc = writer.Fourcc('D', 'I', 'V', 'X');
            Assert.IsTrue(writer.OpenVideoWriter(file, fourcc, 10, Width, Height, true));
            // Ten frames with the square at x = 20, 45, ..., 245. The right edge stays at most
            // 285, inside the frame.
            for (int i = 0; i < 10; i++)
            {
                using CVImage frame = Frame(20 + 25 * i);
                Assert.IsTrue(writer.WriteFrame(frame));
            }
            // A CVImage built from a zero pointer and zero sizes has no image data, so the writer
            // must refuse it.
            using (CVImage other = new CVImage(IntPtr.Zero, 0, 0, 0, 0))
            {
                Assert.IsFalse(writer.WriteFrame(other));
            }
            Assert.IsTrue(writer.ReleaseVideoWriter());
            Assert.IsFalse(writer.IsOpenVideoWriter());

            var capture = new VideoCapture();
            // The video path is opened through the same string entry point as a camera.
            Assert.IsTrue(capture.OpenCameraString(file));
            Assert.AreEqual(10, capture.GetFrameCount());
            Assert.AreEqual(10.0, capture.GetFps(), 0.01);

            // Frames are indexed 0 to 9, so both 10 and -1 must give null.
            Assert.IsNull(capture.ReadImageFromIndex(10));
            Assert.IsNull(capture.ReadImageFromIndex(-1));
            using CVImage read = capture.ReadImageFromIndex(7);
            Assert.AreEqual(new Size(Width, Height), read.GetSize());
            using CVImage background = Frame(-1);
            var analyzer = new DiffAnalyzer();
            EngineSettings settings = Settings();
            // This first analysis gives the analyzer the background, and its result is not
            // checked.
            analyzer.Analyze(background, settings);
            // DIVX compression is lossy, so the box is only checked within the tolerances of
            // AssertAround.
            AssertAround(195, Box(analyzer.Analyze(read, settings)));
            Assert.IsTrue(capture.ReleaseCamera());
            Assert.IsFalse(capture.OpenCameraString(Path.Combine(_folder, "missing.avi")));
        }

        // Core.Tools.PolygonTest hands each area as its corners BottomLeft, BottomRight, TopLeft, TopRight (two doubles each).
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool PolygonTest(Point[] polygon, int polygonCount, double[] points, int pointCount);

        /// <summary>
        /// Each rectangle becomes eight doubles: its four corners in the order PolygonTest expects.
        /// pointCount is the number of corner points, four per area. With y growing downward,
        /// Bottom is Top + Height, so (110, 110, 10, 10) gives (110,120), (120,120), (110,110),
        /// (120,110).
        /// </summary>
        static bool IsIntersect(Point[] outline, params RectangleF[] areas)
        {
            double[] corners = areas.SelectMany(r => new double[] { r.Left, r.Bottom, r.Right, r.Bottom, r.Left, r.Top, r.Right, r.Top }).ToArray();
            return PolygonTest(outline, outline.Length, corners, corners.Length / 2);
        }

        [TestMethod]
        public void AreaFilterKeepsLiveDetectionsThatOverlapAnArea()
        {
            // A detection of the square at (100, 100), handed on live as the engine saves it.
            EngineSettings settings = Settings();
            var analyzer = new DiffAnalyzer();
            using CVImage background = Frame(-1);
            using CVImage frame = Frame(100);
            analyzer.Analyze(background, settings);
            // The item carries the analysis of the square frame and a result writer rooted in the
            // test folder, as a saved detection would.
            var item = new CaptureItem { Result = analyzer.Analyze(frame, settings), SaveResult = new Core.VideoWriter.VideoWriterResults(_folder) };
            ProcessingEngine engine = Core.CoreInterface.CoreStatic.CreateEngine(Guid.NewGuid().ToString("N"), false);
            // History is switched on before the saved-to-database handler is invoked, so the
            // handler runs with history active.
            engine.Settings.IsHistoryActive.Value = true;
            DataBase.Structures.HistoryData detected = null;
            engine.Live.DifferenceDetectedEvent += (s, e) => detected = e.DetectedHistoryData;
            // Reflection reaches the engine's private processing core and calls its private
            // handler directly, with a null sender, as if the item had just been saved.
            var core = typeof(ProcessingEngine).GetField("_processingCore", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine);
            core.GetType().GetMethod("OnSavedToDbEvent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(core, new object[] { null, item });
            // The test reads detected right after Invoke returns, so it expects
            // DifferenceDetectedEvent to have been raised during that call.
            Core.CoreInterface.CoreStatic.RemoveEngine(engine.DeviceId);
            Point[] outline = MetaInfoConverter.StringToMetaInfo(detected.MetaInfoSerialized).Contours.Single().ContourPoints.ToArray();

            // The detected square spans about 100 to 139 on both axes. The frame-wide area
            // contains it, and the 110 to 120 area lies inside it.
            Assert.IsTrue(IsIntersect(outline, new RectangleF(0, 0, Width, Height)), "area around the detection");
            Assert.IsTrue(IsIntersect(outline, new RectangleF(110, 110, 10, 10)), "area inside the detection");
            Assert.IsTrue(IsIntersect(outline, new RectangleF(0, 115, Width, 10)), "band across the detection");
            // This area starts at 130, so it overlaps only the bottom-right corner region, about
            // 130 to 139.
            Assert.IsTrue(IsIntersect(outline, new RectangleF(130, 130, 50, 50)), "area over a corner of the detection");
            // This area ends at 70, well left of and above the square, so no overlap is expected.
            Assert.IsFalse(IsIntersect(outline, new RectangleF(10, 10, 60, 60)), "area beside the detection");
            // With several areas, overlapping one of them is enough: the second area (90 to 150)
            // covers the square.
            Assert.IsTrue(IsIntersect(outline, new RectangleF(10, 10, 60, 60), new RectangleF(90, 90, 60, 60)), "second area");
        }

        [TestMethod]
        public void DiffAnalyzerFindsTheMovingSquareOnly()
        {
            EngineSettings settings = Settings();
            var analyzer = new DiffAnalyzer();
            using CVImage background = Frame(-1);
            // Analyzing the unchanged background three times must give no difference and no
            // contour each time.
            for (int i = 0; i < 3; i++)
            {
                AnalysisResult still = analyzer.Analyze(background, settings);
                Assert.IsFalse(still.IsErrorWhileAnalysis);
                Assert.IsFalse(still.IsDifferenceDetected);
                Assert.AreEqual(0, still.MetaInfo.Contours.Count);
            }

            foreach (int x in new[] { 60, 90, 120 })
            {
                using CVImage frame = Frame(x);
                AnalysisResult result = analyzer.Analyze(frame, settings);
                Assert.IsTrue(result.IsDifferenceDetected);
                // A 40 by 40 square is 1600 of 76800 pixels, about 2.1 %, which falls inside the
                // expected band.
                Assert.IsTrue(result.DifferenceInPerc > 1.5 && result.DifferenceInPerc < 4, "percent " + result.DifferenceInPerc);
                AssertAround(x, Box(result));
            }

            // "Minimal object size" 1 %: a square of about 0.4 % of the frame is dropped.
            using CVImage small = Frame(200, 14);
            // The background is analyzed again before the small frame, so the small square is the
            // only change from the frame just before it.
            analyzer.Analyze(background, settings);
            AnalysisResult smallResult = analyzer.Analyze(small, settings);
            Assert.IsFalse(smallResult.IsDifferenceDetected);
            Assert.AreEqual(0, smallResult.MetaInfo.Contours.Count);

            // A frame that was not read is an analysis error.
            Assert.IsTrue(new DiffAnalyzer().Analyze(new CVImage(IntPtr.Zero, 0, 0, 0, 0), settings).IsErrorWhileAnalysis);
        }

        [TestMethod]
        public void CVImageFromFileAndDisposedTwice()
        {
            CVImage image = Frame(10);
            Assert.IsTrue(image.IsImageExists());
            Assert.AreEqual(new Size(Width, Height), image.GetSize());
            image.Dispose();
            // A second Dispose must be harmless. Afterwards the image reports no data and its
            // native pointer is zero.
            image.Dispose();
            Assert.IsFalse(image.IsImageExists());
            Assert.AreEqual(IntPtr.Zero, image.MatPtr);
            // A file that does not exist gives an empty image rather than an exception.
            Assert.IsFalse(new CVImage(Path.Combine(_folder, "missing.png")).IsImageExists());
        }
    }
}
