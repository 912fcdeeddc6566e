/*
 * One history row as HistoryTable.ReadOneRow fills it: CreationTime, DiffPerc, MainFile,
 * MetaInfoSerialized and SceneNr. DeviceId, MetaInfo and FolderPath are left unset. The
 * constructor creates MainFile so that ReadOneRow's nested initializer can assign into it without
 * a null reference.
 */
using Lib.ImageProcessing;
using System;

namespace DataBase.Structures
{
    public class HistoryData
    {
        public HistoryData()
        {
            MainFile = new DataLocation();
        }

        public DateTime CreationTime { get; set; }

        public double DiffPerc { get; set; }

        public DataLocation MainFile { get; set; }
 
        public string DeviceId { get; set; }

        public string MetaInfoSerialized { get; set; }

        public MetaInfo MetaInfo { get; set; }

        public string FolderPath { get; set; }

        public long SceneNr { get; set; }
    }
}
