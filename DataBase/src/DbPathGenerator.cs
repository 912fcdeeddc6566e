/*
 * Builds per-day history paths as basePath/id/yyyy-MM-dd, and the database file inside that folder
 * as id plus ".sqlite".
 */
using System;
using System.IO;


namespace DataBase
{
    public class DbPathGenerator
    {
        public static string GetHistoryDbFolder(string basePath, string id, DateTime date)
        {
            return Path.Combine(basePath, id, date.Date.ToString("yyyy-MM-dd"));
        }

        public static string GetHistoryDbPath(string folder, string id)
        {
            return Path.Combine(folder, id + ".sqlite");
        }
    }
}
