/*
 * Exercises the SQLite-backed software database and the per-day history database in a temporary
 * folder shared by the class. One SoftwareDataBase is created in ClassInitialize and used by all
 * tests: for device registration and per-device key/value tables, the settings table, and tag
 * categories through AnnTagsStorage. A separate history database for one device and day checks
 * inserts, time-range selects, tag updates and the selection of training rows.
 */
using DataBase;
using DataBase.SoftwareDataBase;
using DataBase.Structures;
using Lib.Tagging;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Tests.DataBase
{
    [TestClass]
    public class SoftwareDataBaseTests
    {
        private static string _folder;
        private static SoftwareDataBase _db;

        [ClassInitialize]
        public static void Init(TestContext context)
        {
            _folder = Path.Combine(Path.GetTempPath(), "dbtest-" + Guid.NewGuid().ToString("N"));
            _db = new SoftwareDataBase(_folder);
            _db.CreateDataBaseIfNotExists();
        }

        [ClassCleanup]
        public static void Cleanup()
        {
            // Pooled SQLite connections can keep the database files open, which would make the
            // recursive delete fail.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }

        [TestMethod]
        public void DeviceRegisteredListedRemoved()
        {
            // The device is listed first, then its own key/value table is created.
            _db.DevicesTable.InsertOrUpdateIntoDevicesTable("cam1");
            _db.OneDeviceTable.CreateIfNotExists("cam1");
            _db.OneDeviceTable.InsertOrUpdate("cam1", "Ip", "127.0.0.1");
            _db.OneDeviceTable.InsertOrUpdate("cam1", "Ip", "127.0.0.2");

            CollectionAssert.Contains(_db.DevicesTable.SelectAllFromDevicesTable(), "cam1");
            Assert.AreEqual("127.0.0.2", _db.OneDeviceTable.GetValue("cam1", "Ip"));

            // The device's table is dropped before the device is removed from the list.
            _db.OneDeviceTable.DropTable("cam1");
            _db.DevicesTable.Delete("cam1");
            CollectionAssert.DoesNotContain(_db.DevicesTable.SelectAllFromDevicesTable(), "cam1");
        }

        [TestMethod]
        public void SettingSetReadDeleted()
        {
            _db.SettingsTable.InsertOrUpdate("MinTagConfidence", "80");
            Assert.AreEqual("80", _db.SettingsTable.GetValue("MinTagConfidence"));

            _db.SettingsTable.Delete("MinTagConfidence");
            // Reading a deleted key gives null rather than an empty string.
            Assert.IsNull(_db.SettingsTable.GetValue("MinTagConfidence"));
        }

        [TestMethod]
        public void TagCategoriesAddedListedDeleted()
        {
            var storage = new AnnTagsStorage(_db.AnnTagsTable);
            storage.AddUpdateEntry(0, "person", "a human");
            storage.AddUpdateEntry(1, "car", "a vehicle");

            var tags = storage.GetAll();
            Assert.AreEqual("person", tags.Single(t => t.CategoryIndex == 0).Name);
            Assert.AreEqual(2, tags.Count);

            // Entries are deleted by category index, leaving only "car".
            storage.DeleteEntry(0);
            Assert.AreEqual("car", storage.GetAll().Single().Name);
        }

        [TestMethod]
        public void HistoryInsertSelectUpdateTags()
        {
            var day = new DateTime(2024, 3, 5, 10, 0, 0);
            string dayFolder = DbPathGenerator.GetHistoryDbFolder(_folder, "cam2", day);
            Directory.CreateDirectory(dayFolder);
            var history = new HistoryDataBase("cam2");
            Assert.IsTrue(history.CreateIfNotExists(dayFolder));

            for (int i = 0; i < 3; i++)
                history.HistoryTable.InsertIntoHistoryTable(day.AddSeconds(i), 1.5 * i, "scene.avi", i, "{}", string.Empty, null, 7);

            // Both ends of the range are inclusive: day to day + 1 s returns the rows at 0 s and 1
            // s.
            List<HistoryData> range = history.HistoryTable.SelectFromHistoryTable(day, day.AddSeconds(1));
            Assert.AreEqual(2, range.Count);
            Assert.AreEqual(7, range[0].SceneNr);

            // The row at 2 s has frame index 2 and difference 1.5 * 2 = 3.0.
            HistoryData one = history.HistoryTable.SelectOneFromHistoryTable(day.AddSeconds(2));
            Assert.AreEqual(2, one.MainFile.Index);
            Assert.AreEqual(3.0, one.DiffPerc);

            // Rewrites the row's contours, sets its tag to "person" and marks it as user tagged.
            history.HistoryTable.UpdateTags(day.AddSeconds(2), "{\"Contours\":[]}", "person", eTaggers.User);
            Assert.AreEqual("{\"Contours\":[]}", history.HistoryTable.SelectOneFromHistoryTable(day.AddSeconds(2)).MetaInfoSerialized);

            // Only the user-tagged row at 2 s is training data, so a range ending at 1 s finds
            // none.
            List<HistoryData> training = history.HistoryTable.SelectTrainingData(day, day.AddSeconds(2));
            Assert.AreEqual(day.AddSeconds(2), training.Single().CreationTime);
            Assert.AreEqual(0, history.HistoryTable.SelectTrainingData(day, day.AddSeconds(1)).Count);

            // a row whose tags were never written is still read with the others
            history.HistoryTable.InputCommand("INSERT INTO history (dateTime, diffPerc, fileName, frameIndex, contours, isUserTagged, sceneNr) values ('2024-03-05 10:00:03.000', 1, 'scene.avi', 3, '{}', 0, 7);");
            Assert.AreEqual(4, history.HistoryTable.SelectFromHistoryTable(day, day.AddSeconds(3)).Count);
        }
    }
}
