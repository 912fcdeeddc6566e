/*
 * Exercises Core's engines, capture, analysis, recording and history on real files under one
 * temporary folder created per test run. Frames are 160x120 binary PPM images, gray 60 with a
 * 30-pixel square of 200 whose left edge sets where motion is expected, and videos are DIVX AVI
 * files at 10 frames per second built from such frames. Engines come from CoreStatic with unique
 * ids, and private processes inside an engine are reached through reflection by field name.
 * Asynchronous results are awaited with WaitFor or events collected under locks, since processes
 * raise them from their own threads.
 */
using Core.Analysis;
using Core.Capture;
using Core.CoreInterface;
using Core.CoreInterface.Structures;
using Core.Image;
using Core.Processes;
using Core.Processes.Structures;
using Core.Recording;
using Core.Storage.Structures;
using Core.VideoWriter;
using DataBase;
using DataBase.Structures;
using Exceptions;
using Lib.Buffers;
using Lib.Ip;
using Lib.Processes;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Tests.Core
{
    /// <summary>
    /// Core's jobs through CoreStatic, ProcessingEngine and its processes: engines, capture, analysis, recording, history.
    /// </summary>
    [TestClass]
    public class CoreJobsTests
    {
        /// <summary>
        /// Frame size and square side, in pixels.
        /// </summary>
        const int Width = 160;
        const int Height = 120;
        const int Side = 30;

        /// <summary>
        /// Shared by all tests; set once before any of them and deleted after all of them.
        /// </summary>
        static string _root;

        [AssemblyInitialize]
        public static void UseTemporaryApplicationData(TestContext context)
        {
            // CoreStatic's static ctor reads ApplicationData (XDG_CONFIG_HOME on Linux) once per test run.
            _root = Path.Combine(Path.GetTempPath(), "CoreJobsTests-" + Guid.NewGuid().ToString("N"));
            // The folder must exist before it serves as the configuration home.
            Directory.CreateDirectory(_root);
            // Because AssemblyInitialize runs before every test, CoreStatic cannot have read the
            // variable yet.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _root);
        }

        [AssemblyCleanup]
        public static void DeleteTemporaryFolder()
        {
            // Deletes the whole tree; an IOException, such as a file still held open, is ignored
            // so cleanup cannot fail the run, while any other exception propagates.
            try
            {
                Directory.Delete(_root, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Up to 200 polls of 50 ms, about 10 s, then one final check whose result is returned.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>
        /// Reads a private instance field by name; a misspelled name makes GetField return null so
        /// GetValue throws NullReferenceException, and a wrong T makes the cast throw.
        /// </summary>
        static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        static string NewFolder()
        {
            // A new uniquely named subfolder of the run's root, returned as a full path.
            return Directory.CreateDirectory(Path.Combine(_root, Guid.NewGuid().ToString("N"))).FullName;
        }

        // A gray frame with a bright square whose top-left corner is at (x, 40); no square when x < 0.
        static CVImage Frame(int x)
        {
            // Three bytes per pixel: 160 * 120 * 3 = 57600 bytes, all 60.
            byte[] pixels = Enumerable.Repeat((byte)60, Width * Height * 3).ToArray();
            // x < 0 ends the loop before its first row, so no square is drawn; otherwise rows 40
            // to 69 are filled.
            for (int row = 40; x >= 0 && row < 40 + Side; row++)
            {
                // Each row gets 30 pixels (90 bytes) starting at (row * 160 + x) * 3; for x = 40
                // and row 40 that is offset 19320. x above 130 would spill into the next row.
                Array.Fill(pixels, (byte)200, (row * Width + x) * 3, Side * 3);
            }
            string file = Path.Combine(_root, Guid.NewGuid().ToString("N") + ".ppm");
            // P6 header "P6\n160 120\n255\n" followed by the raw bytes; the file stays in the root
            // until cleanup.
            File.WriteAllBytes(file, Encoding.ASCII.GetBytes($"P6\n{Width} {Height}\n255\n").Concat(pixels).ToArray());
            return new CVImage(file);
        }

        static string WriteVideo(string file, IEnumerable<int> squareXs)
        {
            // DIVX at 10 fps and the frame size, in color; each frame is disposed right after it
            // is written, and ReleaseVideoWriter finishes the file.
            var writer = new VideoWriter();
            Assert.IsTrue(writer.OpenVideoWriter(file, writer.Fourcc('D', 'I', 'V', 'X'), 10, Width, Height, true));
            foreach (int x in squareXs)
            {
                using CVImage frame = Frame(x);
                Assert.IsTrue(writer.WriteFrame(frame));
            }
            writer.ReleaseVideoWriter();
            return file;
        }

        /// <summary>
        /// Left edge of a contour: the smallest X among its points, compared with a square's x.
        /// </summary>
        static int Left(Contour contour) => contour.ContourPoints.Min(p => p.X);

        /// <summary>
        /// A fresh Settings reading CoreStatic.SettingsFolder, so the list reflects what is saved,
        /// not what is in memory.
        /// </summary>
        static List<string> SavedCameras() => new Settings(CoreStatic.SettingsFolder).DeviceSettings.LoadSavedDevices();

        [TestMethod]
        public void SchedulersTickOnlyOnceStartedAndTheDateObserverStartsItsOwn()
        {
            // InteractiveOrganizer's use: no tick before ReStart (automatic mode), none after Stop.
            int ticks = 0;
            // Nothing must tick in 500 ms before ReStart, at least two ticks must come after it,
            // and none once Stop has taken effect.
            var scheduler = new EventScheduler(0.1, true);
            scheduler.ElapsedEvent += (s, e) => Interlocked.Increment(ref ticks);
            Thread.Sleep(500);
            Assert.AreEqual(0, ticks);
            scheduler.ReStart();
            Assert.IsTrue(WaitFor(() => ticks >= 2));
            scheduler.Stop();
            // The 200 ms pause lets a tick already under way finish before the count is frozen and
            // compared 400 ms later.
            Thread.Sleep(200);
            int stopped = ticks;
            Thread.Sleep(400);
            Assert.AreEqual(stopped, ticks);

            // The observer checks the day once a minute from its construction on.
            var observer = new DateObserver();
            // The stored day is forced to 0 through reflection so the observer's next check sees a
            // change; 65 s allows one full minute plus margin.
            typeof(DateObserver).GetField("_currentDay", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(observer, 0);
            var changed = new ManualResetEventSlim();
            observer.DateChangedEvent += (s, e) => changed.Set();
            Assert.IsTrue(changed.Wait(65000), "no DateChangedEvent");
        }

        [TestMethod]
        public void EngineIsRegisteredLoadsItsSettingsBackAndIsRemoved()
        {
            string id = Guid.NewGuid().ToString("N");
            // Creating an engine also saves its id to the saved devices list.
            ProcessingEngine engine = CoreStatic.CreateEngine(id, false);
            CollectionAssert.Contains(SavedCameras(), id);

            engine.Settings.HistoryDbPath.Value = "/records";
            engine.Settings.IsAutostart.Value = true;
            engine.Settings.CaptureStatus.Value = eCaptureStatus.Connected;
            engine.Live.RemoteSettings.DeviceName.Value = "Garden";
            engine.Settings.Save();
            engine.Live.RemoteSettings.Save();
            // UnloadEngine drops the engine from CoreStatic's registry; CreateEngine with true
            // then loads the saved settings back into a new engine that GetEngine returns.
            CoreStatic.UnloadEngine(id);
            Assert.IsNull(CoreStatic.GetEngine(id));

            ProcessingEngine loaded = CoreStatic.CreateEngine(id, true);
            Assert.AreSame(loaded, CoreStatic.GetEngine(id));
            Assert.AreEqual(id, loaded.DeviceId);
            Assert.AreEqual("/records", loaded.Settings.HistoryDbPath.Value);
            Assert.IsTrue(loaded.Settings.IsAutostart.Value);
            // DeviceName on the engine reflects the remote settings' DeviceName saved above.
            Assert.AreEqual("Garden", loaded.DeviceName);
            // A capture state saved with the settings must not keep StartAsync from starting.
            Assert.AreEqual(eCaptureStatus.NotConnected, loaded.Settings.CaptureStatus.Value);

            // Unlike UnloadEngine, RemoveEngine also drops the id from the saved devices list.
            CoreStatic.RemoveEngine(id);
            Assert.IsNull(CoreStatic.GetEngine(id));
            CollectionAssert.DoesNotContain(SavedCameras(), id);
        }

        [TestMethod]
        public void CaptureFillsCameraBufferFromVideoFileAndRetriesMissingFile()
        {
            ProcessingEngine engine = CoreStatic.CreateEngine(Guid.NewGuid().ToString("N"), false);
            string folder = NewFolder();
            // Ten frames with the square at x = 0, 10, ..., 90.
            string file = WriteVideo(Path.Combine(folder, "camera.avi"), Enumerable.Range(0, 10).Select(i => 10 * i));
            // Capacity 5, so after ten frames only the last five remain, and the ID of each added
            // item is recorded from GetCurrent.
            var buffer = new ItemBuffer(5, "CameraBuffer", true);
            var ids = new List<long>();
            buffer.ItemAddedEvent += (s, e) => ids.Add(((CaptureItem)buffer.GetCurrent()).ID);
            var statuses = new List<eCaptureStatus>();
            // Status changes arrive from the capture thread, so the list is read and written under
            // a lock.
            engine.Settings.CaptureStatus.ValueChangedEvent += (s, e) => { lock (statuses) statuses.Add(e.NewValue); };
            var capture = new VideoCaptureProcess(buffer, engine.Settings);
            capture.SetRemoteSettings(engine.Live.RemoteSettings);

            capture.CameraString = file;
            capture.Start();
            Assert.IsTrue(WaitFor(() => ids.Count >= 10));
            capture.Stop();
            // Frame IDs start at 0 and rise by one per frame; the first two statuses are
            // Connecting then Connected, and the five items left in the buffer still hold their
            // images.
            CollectionAssert.AreEqual(Enumerable.Range(0, 10).Select(i => (long)i).ToList(), ids.Take(10).ToList());
            CollectionAssert.AreEqual(new[] { eCaptureStatus.Connecting, eCaptureStatus.Connected }, statuses.Take(2).ToList());
            Assert.AreEqual(5, buffer.CurrentSize);
            Assert.IsTrue(buffer.GetAll().All(item => ((CaptureItem)item).Image.IsImageExists()));

            lock (statuses) statuses.Clear();
            // A missing file must fail and retry: Connecting, OpenError, NotConnected, then
            // Connecting and OpenError again.
            capture.CameraString = Path.Combine(folder, "missing.avi");
            capture.Start();
            Assert.IsTrue(WaitFor(() => { lock (statuses) return statuses.Count(s => s == eCaptureStatus.OpenError) >= 2; }));
            capture.Stop();
            CollectionAssert.AreEqual(new[] { eCaptureStatus.Connecting, eCaptureStatus.OpenError, eCaptureStatus.NotConnected,
                eCaptureStatus.Connecting, eCaptureStatus.OpenError }, statuses.Take(5).ToList());
        }

        [TestMethod]
        public void AnalyzerFindsTheMovingSquare()
        {
            ProcessingEngine engine = CoreStatic.CreateEngine(Guid.NewGuid().ToString("N"), false);
            var buffer = new ItemBuffer(5, "CameraBuffer", true);
            var analyzed = new List<CaptureItem>();
            var analyzer = new AnalyzerProcess(buffer, engine.Settings);
            analyzer.ImageAnalisysReady += (s, e) => { lock (analyzed) analyzed.Add(e); };

            // The first frame has no square and serves as background; the others place it at 40,
            // 70 and 100.
            int[] xs = { -1, 40, 70, 100 };
            for (int i = 0; i < xs.Length; i++)
            {
                Thread.Sleep(250); // at most one analysis every 0.2 s
                buffer.AddToEnd(new CaptureItem { Image = Frame(xs[i]), ID = i });
                // Each frame must be analyzed before the next is added, so every item gets its own
                // result.
                Assert.IsTrue(WaitFor(() => { lock (analyzed) return analyzed.Count == i + 1; }));
            }
            analyzer.Stop();
            // The tagging process listens to the same camera buffer.
            Activator.CreateInstance(typeof(AnalyzerProcess).Assembly.GetType("Core.Processes.TaggingProcess"), buffer, new DataStorage(engine.Settings, new ItemPoolBuffer(3, "MemoryBuffer", true)), engine.Settings);

            // The background frame shows no difference; every later frame does, with a contour
            // whose left edge is within 5 px of that frame's square.
            Assert.IsFalse(analyzed[0].Result.IsDifferenceDetected);
            foreach (CaptureItem item in analyzed.Skip(1))
            {
                Assert.IsTrue(item.Result.IsDifferenceDetected);
                Assert.IsTrue(item.Result.MetaInfo.Contours.Any(c => Math.Abs(Left(c) - xs[item.ID]) <= 5), "square at " + xs[item.ID]);
            }
        }

        [TestMethod]
        public void RecordingWritesDayFolderVideoAndSwitchesOffWithoutFolder()
        {
            string folder = NewFolder();
            ProcessingEngine engine = CoreStatic.CreateEngine(Guid.NewGuid().ToString("N"), false);
            engine.Settings.HistoryDbPath.Value = folder;
            engine.Settings.IsSaveActive.Value = true;
            // The engine's _processingCore field holds the ProcessingCore, whose _videoSaveProcess
            // field is the recorder fed below.
            var save = Field<VideoSaveProcess>(Field<ProcessingCore>(engine, "_processingCore"), "_videoSaveProcess");
            var saved = new List<CaptureItem>();
            save.CaptureItemSavedEvent += (s, e) => { lock (saved) saved.Add(e); };
            long completedFile = -1;
            engine.History.FileCompletedEvent += (s, e) => completedFile = e;

            for (int i = 0; i < 4; i++)
            {
                // Four frames with the square at 20, 30, 40 and 50 and IDs 0 to 3.
                save.AddItem(new CaptureItem { Image = Frame(20 + 10 * i), ID = i, CaptureDateTime = DateTime.Now });
            }
            Assert.IsTrue(WaitFor(() => { lock (saved) return saved.Count == 4; }));
            // Recordings go to the history root, then the device id, then today's date as
            // yyyy-MM-dd.
            string dayFolder = Path.Combine(folder, engine.DeviceId, DateTime.Today.ToString("yyyy-MM-dd"));
            string fileName = saved[0].SaveResult.DataLocationMain.FileName;
            // Name pattern: year_month_day__hour_minute_second_milliseconds.avi.
            StringAssert.Matches(fileName, new Regex(@"^\d{4}_\d\d_\d\d__\d\d_\d\d_\d\d_\d{3}\.avi$"));
            for (int i = 0; i < 4; i++)
            {
                // All four frames share one folder and one file, with Index 0 to 3 giving each
                // frame's position in it.
                Assert.AreEqual(dayFolder, saved[i].SaveResult.FolderPath);
                Assert.AreEqual(fileName, saved[i].SaveResult.DataLocationMain.FileName);
                Assert.AreEqual(i, saved[i].SaveResult.DataLocationMain.Index);
                // recorded without a detected difference: nothing else needs the frame
                Assert.IsFalse(saved[i].Image.IsImageExists());
            }

            // FinishFile closes the current file and the value passed, 7, comes back through
            // History's FileCompletedEvent; the file then holds the four frames.
            save.FinishFile(7);
            Assert.IsTrue(WaitFor(() => completedFile == 7));
            var video = new VideoCapture();
            Assert.IsTrue(video.OpenCameraString(Path.Combine(dayFolder, fileName)));
            Assert.AreEqual(4, video.GetFrameCount());
            video.ReleaseCamera();

            Exception raised = null;
            // Only a NoOutputPathException is captured, and the handler is removed afterwards
            // because ExceptionRaisedEvent is shared by every test.
            EventHandler<Exception> onError = (s, e) => { if (e is NoOutputPathException) raised = e; };
            ErrorHandler.ExceptionRaisedEvent += onError;
            // With an empty history path the next item cannot be written, so saving switches
            // itself off and the exception is reported.
            engine.Settings.HistoryDbPath.Value = string.Empty;
            save.AddItem(new CaptureItem { Image = Frame(50), CaptureDateTime = DateTime.Now });
            Assert.IsTrue(WaitFor(() => !engine.Settings.IsSaveActive.Value));
            ErrorHandler.ExceptionRaisedEvent -= onError;
            Assert.IsInstanceOfType(raised, typeof(NoOutputPathException));
        }

        [TestMethod]
        public void ReleasedEngineClosesTheVideoBeingRecorded()
        {
            ProcessingEngine engine = CoreStatic.CreateEngine(Guid.NewGuid().ToString("N"), false);
            engine.Settings.HistoryDbPath.Value = NewFolder();
            engine.Settings.IsSaveActive.Value = true;
            var save = Field<VideoSaveProcess>(Field<ProcessingCore>(engine, "_processingCore"), "_videoSaveProcess");
            var saved = new List<CaptureItem>();
            save.CaptureItemSavedEvent += (s, e) => { lock (saved) saved.Add(e); };
            for (int i = 0; i < 3; i++)
            {
                save.AddItem(new CaptureItem { Image = Frame(20 + 10 * i), ID = i, CaptureDateTime = DateTime.Now });
            }
            Assert.IsTrue(WaitFor(() => { lock (saved) return saved.Count == 3; }));

            // The file is never finished explicitly; removing the engine must close it so all
            // three frames can be read back.
            CoreStatic.RemoveEngine(engine.DeviceId);
            var video = new VideoCapture();
            Assert.IsTrue(video.OpenCameraString(Path.Combine(saved[0].SaveResult.FolderPath, saved[0].SaveResult.DataLocationMain.FileName)));
            Assert.AreEqual(3, video.GetFrameCount());
            video.ReleaseCamera();
        }

        [TestMethod]
        public void HistoryRowsOfADayComeBackWithFolderAndRecordedFrame()
        {
            string root = NewFolder();
            ProcessingEngine engine = CoreStatic.CreateEngine(Guid.NewGuid().ToString("N"), false);
            engine.Settings.HistoryDbPath.Value = root;
            // Yesterday, so the rows and folder belong to a past day.
            DateTime day = DateTime.Today.AddDays(-1);
            string dayFolder = DbPathGenerator.GetHistoryDbFolder(root, engine.DeviceId, day);
            Directory.CreateDirectory(dayFolder);
            int[] xs = { 20, 45, 70, 95, 120 };
            // Five frames with the square at 20, 45, 70, 95 and 120.
            WriteVideo(Path.Combine(dayFolder, "rec.avi"), xs);
            var db = new HistoryDataBase(engine.DeviceId);
            db.CreateIfNotExists(dayFolder);
            // Two rows fall on the day at 09:00 and 23:00; the third, at 09:00 on the next day,
            // must not be returned for it.
            db.HistoryTable.InsertIntoHistoryTable(day.AddHours(9), 2.5, "rec.avi", 3, "", "", false, 1);
            db.HistoryTable.InsertIntoHistoryTable(day.AddHours(23), 3.5, "rec.avi", 1, "", "", false, 2);
            db.HistoryTable.InsertIntoHistoryTable(day.AddDays(1).AddHours(9), 4.5, "rec.avi", 2, "", "", false, 3);

            List<HistoryData> rows = engine.History.GetMetaDatas(day);
            Assert.AreEqual(2, rows.Count);
            Assert.IsTrue(rows.All(r => r.FolderPath == dayFolder));
            // The 09:00 row points at frame index 3 of rec.avi.
            HistoryData row = rows.Single(r => r.CreationTime == day.AddHours(9));
            Assert.AreEqual(3, row.MainFile.Index);

            var storage = new DataStorage(engine.Settings, new ItemPoolBuffer(3, "MemoryBuffer", true));
            using CVImage frame = storage.GetFromFile(row, eDataPurpose.Display).MainFile.UnmanagedImage;
            var analyzer = new DiffAnalyzer();
            using (CVImage background = Frame(-1))
            {
                // The analyzer first sees a frame without a square as background, so the next
                // analysis finds exactly one contour.
                analyzer.Analyze(background, engine.Settings);
            }
            // The single contour's left edge must be within 5 px of xs[3] = 95.
            Assert.AreEqual(xs[3], Left(analyzer.Analyze(frame, engine.Settings).MetaInfo.Contours.Single()), 5);

            // Disposed as an item, a data set of the row releases its frame (it has no background frame).
            StoredImageDatas set = storage.GetFromFile(row, eDataPurpose.Display);
            ((IDisposable)new RequestedDataSets { ImageDatas = new List<StoredImageDatas> { set } }).Dispose();
            Assert.IsFalse(set.MainFile.UnmanagedImage.IsImageExists());
        }
    }
}
