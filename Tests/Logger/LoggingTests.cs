/*
 * Tests the logging pipeline against a real SQLite database and log file in a temporary folder
 * that is created once for the class. Entries must appear both in log.txt and in the log table. A
 * date-selection request must answer through LogRequestResultEvent without writing a file line. A
 * LogProcessor must keep working after one item fails to write. Writing happens asynchronously, so
 * each check polls with WaitFor instead of reading right away.
 */
using DataBase.SoftwareDataBase;
using Lib.Buffers;
using Lib.Logging;
using Logger;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Tests.Logger
{
    [TestClass]
    public class LoggingTests
    {
        private static string _folder;
        private static SoftwareDataBase _db;

        [ClassInitialize]
        public static void Init(TestContext context)
        {
            // A new folder name for each run keeps runs from sharing a database or log file.
            _folder = Path.Combine(Path.GetTempPath(), "logtest-" + Guid.NewGuid().ToString("N"));
            _db = new SoftwareDataBase(_folder);
            _db.CreateDataBaseIfNotExists();
            // Logging is static and is set up once for the class, so all tests write to the same
            // file and table and check with Any instead of exact counts.
            Logging.Init(new LogDataStorage(_db.LogInfoTable), _folder);
        }

        [ClassCleanup]
        public static void Cleanup()
        {
            // Pooled SQLite connections can keep the database file open, which would make the
            // folder delete fail.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }

        private static string LogFile => Path.Combine(_folder, "log.txt");

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 50 ms, about five seconds, then checks once more so that a
            // condition which turns true at the end still passes.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        [TestMethod]
        public void InfoAndExceptionLandInFileAndTable()
        {
            Logging.Log("camera started");
            Logging.Log(new InvalidOperationException("disk full"), "dev1");

            // At least two lines, because both the info entry and the exception entry must be
            // written.
            Assert.IsTrue(WaitFor(() => File.Exists(LogFile) && File.ReadAllLines(LogFile).Length >= 2));
            string[] lines = File.ReadAllLines(LogFile);
            Assert.IsTrue(lines.Any(l => l.Contains("camera started") && l.Contains("Info")));
            Assert.IsTrue(lines.Any(l => l.Contains("disk full") && l.Contains("Error") && l.Contains("dev1")));

            // A range from midnight today to one minute ahead covers the entries just written.
            List<LogEntry> rows = _db.LogInfoTable.SelectDate(DateTime.Today, DateTime.Now.AddMinutes(1));
            Assert.IsTrue(rows.Any(r => r.Msg == "camera started" && r.LogLevel == "Info"));
            Assert.IsTrue(rows.Any(r => r.Msg == "disk full" && r.DeviceId == "dev1"));
        }

        [TestMethod]
        public void DateQueryAnswersThroughEventWithoutFileLine()
        {
            Logging.Log("before query");
            Assert.IsTrue(WaitFor(() => File.Exists(LogFile) && File.ReadAllText(LogFile).Contains("before query")));
            // The line count before the query is what shows that the query itself writes nothing
            // to the file.
            int fileLines = File.ReadAllLines(LogFile).Length;

            List<LogEntry> result = null;
            EventHandler<List<LogEntry>> handler = (s, e) => result = e;
            Logging.LogProcessor.LogRequestResultEvent += handler;
            var filter = new LogFilterCriteria { StartDate = DateTime.Today, EndDate = DateTime.Now.AddMinutes(1) };
            Logging.LogProcessor.AddItem(new LogEventItem { EventType = eLogEventType.DateSelection, Filter = filter }, false);

            Assert.IsTrue(WaitFor(() => result != null));
            Logging.LogProcessor.LogRequestResultEvent -= handler;
            Assert.IsTrue(result.Any(r => r.Msg == "before query"));
            // An unchanged line count means the date-selection item added no line to the file.
            Assert.AreEqual(fileLines, File.ReadAllLines(LogFile).Length);
        }

        [TestMethod]
        public void FailingItemDoesNotStopProcessor()
        {
            // This test uses its own buffer and processor, separate from the static Logging, so
            // the failing item touches nothing else.
            var buffer = new ItemBuffer(10, "test");
            var processor = new LogProcessor(buffer, new LogDataStorage(_db.LogInfoTable));
            var seen = new List<string>();
            processor.NewLogEvent += (s, e) => seen.Add(e.Msg);
            var now = DateTime.Now;
            // The folder "missing" does not exist, so writing the first item fails.
            string badPath = Path.Combine(_folder, "missing", "log.txt");
            string goodPath = Path.Combine(_folder, "other.txt");

            buffer.AddToEnd(new LogEventItem { EventType = eLogEventType.Information, InputEntry = new LogEntry { Msg = "first", DateTime = now }, FullPath = badPath });
            buffer.AddToEnd(new LogEventItem { EventType = eLogEventType.Information, InputEntry = new LogEntry { Msg = "second", DateTime = now }, FullPath = goodPath });

            Assert.IsTrue(WaitFor(() => seen.Contains("second")));
            // Only "second" is seen: the failed item raises no NewLogEvent, and the item after it
            // is still processed.
            CollectionAssert.AreEqual(new[] { "second" }, seen);
            processor.Stop();
        }
    }
}
