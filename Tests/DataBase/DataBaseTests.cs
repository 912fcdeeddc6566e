/*
 * MSTest methods that exercise SQLite file creation, SQLBase bulk inserts and a HistoryDataBase
 * date-range select against fixed local paths. None assert anything; a test fails only if an
 * exception is thrown. The ones marked "Windows" depend on those drive paths existing.
 */
using DataBase;
using Lib.ImageProcessing;
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DataBase
{



    [TestClass]
    public class DataBaseTests
    {
        [TestMethod]
        [TestCategory("Windows")]
        public void create()
        {
            System.Data.SQLite.SQLiteConnection.CreateFile(@"e:\sdsdf");
        }


        [TestMethod]
        [TestCategory("Windows")]
        public void ConnectDBTest()
        {
            bool x64 = Environment.Is64BitProcess;

            SQLBase sql = new SQLBase();

            sql.CreateDataBase();
            sql.Open();
            // CreateDeviceTable has no "if not exists", so running this again against the same
            // file throws.
            sql.CreateDeviceTable();

            // The 10000 inserts share one explicit transaction between Begin and End instead of
            // each running on its own.
            sql.Begin();
            for (int i = 0; i < 10000; i++)
                sql.InsertIntoDeviceTable("cam" + i.ToString(), "admin", "admin", "fdfddfgjhdassdfsdfsdfsdfgdsig", "sdfljkhsdlufhsdufsfsdfsdfsdfh");

            sql.End();
            sql.Close();
        }

        [TestMethod]
        public void InsertTest()
        {
            bool x64 = Environment.Is64BitProcess;

            for (int i = 0; i < 10; i++)
            {
                DateTime now = System.DateTime.Now;
            }
        }


        [TestMethod]
        [TestCategory("Windows")]
        public void SelectTest()
        {
            bool x64 = Environment.Is64BitProcess;
            // With an empty device id, the file opened is named ".sqlite" inside the folder passed
            // to CreateIfNotExists, which treats d:\fgg.sqlite as that folder.
            HistoryDataBase db = new HistoryDataBase("");
            db.CreateIfNotExists(@"d:\fgg.sqlite");
            DateTime now = DateTime.Now;
            DateTime now2 = now.ToUniversalTime();

            // The range is 100 ms wide and inclusive at both ends, matching
            // SelectFromHistoryTable's BETWEEN on millisecond text.
            DateTime start = DateTime.Parse("2018-01-05 19:05:03.900");
            DateTime end = DateTime.Parse("2018-01-05 19:05:04.000");
            db.HistoryTable.SelectFromHistoryTable(start, end);
        }
    }
}
