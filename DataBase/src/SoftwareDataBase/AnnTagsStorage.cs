/*
 * Forwards add-or-update, delete and list calls for annotation tags, keyed by tag index, straight
 * to a TagMappings table, so each call runs in its own connection and transaction.
 */
using System.Collections.Generic;
using Lib.ImageProcessing;
using DataBase.SoftwareDataBase.Tables;

namespace DataBase.SoftwareDataBase
{
    public class AnnTagsStorage
    {
        TagMappings _tagsTable;

        public AnnTagsStorage(TagMappings tagsTable)
        {
            _tagsTable = tagsTable;
        }

        public void AddUpdateEntry(long tagIndex, string tagName, string description)
        {
            // An existing index is overwritten, because TagMappings uses INSERT OR REPLACE.
            _tagsTable.InsertOrUpdate(tagIndex, tagName, description);
        }

        public void DeleteEntry(long tagIndex)
        {
            _tagsTable.Delete(tagIndex);
        }

        public List<CategoryTag> GetAll()
        {
            return _tagsTable.SelectAllFromTable();
        }
    }
}
