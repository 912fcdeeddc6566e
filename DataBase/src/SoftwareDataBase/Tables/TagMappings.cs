/*
 * Maps annotation tag indices to names and descriptions in the annTags table, with tagIndex as
 * primary key. Rows are turned into CategoryTag objects by SelectAllReder for the full list and by
 * SelectOneReder for a single index. Insert and delete put the index into the SQL as quoted text,
 * while SelectOne binds it as a parameter.
 */
using Lib.ImageProcessing;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Text;

namespace DataBase.SoftwareDataBase.Tables
{
    public class TagMappings : DataBaseBase.DataBaseProxy
    {
        public TagMappings( string connectionString)
        {
            SetConnection(connectionString);
        }

        public void CreateTableIfNotExists()
        {
            string cmd = @"CREATE TABLE if not exists annTags (tagIndex INT PRIMARY KEY, tagName TEXT, description TEXT)";
            InputCommand(cmd);
        }

        public void InitTable()
        {
        }

        public void InsertOrUpdate(long tagIndex, string tagName, string description)
        {
            // The index is written as quoted text such as '5'. The INT column's integer affinity
            // stores it as the number 5, so INSERT OR REPLACE still matches the existing key.
            string query = @"INSERT OR REPLACE INTO annTags (tagIndex, tagName, description) VALUES ('" + tagIndex.ToString() + "', @tagName, @description);";
            InputCommand(query, CreateParameter("@tagName", tagName), CreateParameter("@description", description));
        }

        public List<CategoryTag> SelectAllFromTable()
        {
            string query = @"SELECT * FROM annTags;";

            return OutPutCommand(query, SelectAllReder);
        }

        /// <summary>
        /// The string parameter is compared with an integer-affinity column, so SQLite converts
        /// numeric text like "5" before comparing, and it matches the stored 5.
        /// </summary>
        public CategoryTag SelectOne(string tagIndex)
        {
            string query = @"SELECT * FROM annTags WHERE tagIndex = @tagIndex;";

            return OutPutCommand(query, SelectOneReder, CreateParameter("@tagIndex", tagIndex));
        }

        List<CategoryTag> SelectAllReder(DbDataReader reader)
        {
            List<CategoryTag> categoryTags = new List<CategoryTag>();

            // Columns are read by position: index, name, description. The result is empty when the
            // table has no rows.
            while (reader.Read())
            {
                int index = reader.GetInt32(0);
                string name = reader.GetString(1);
                string description = reader.GetString(2);
                categoryTags.Add(new CategoryTag(index, name, description));
            }

            return categoryTags;
        }

        CategoryTag SelectOneReder(DbDataReader reader)
        {
            CategoryTag categoryTag = null;

            // Returns null when no row has that index.
            if (reader.Read())
            {
                categoryTag = new CategoryTag(reader.GetInt32(0), reader.GetString(1), reader.GetString(2));
            }
            return categoryTag;
        }


        public void Delete(long tagIndex)
        {
            // Deleting an index that does not exist changes nothing and does not throw.
            string query = @"DELETE FROM annTags WHERE tagIndex = '" + tagIndex.ToString() + "';";
            InputCommand(query);
        }

        public void DropTable()
        {
            string command = @"DROP TABLE if exists annTags";
            InputCommand(command);
        }
    }
}
