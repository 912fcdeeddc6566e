/*
 * Request result carrying a history record and its stored image pairs. Dispose frees the unmanaged
 * main and background images of every pair, skipping images that are null.
 */
using Core.Storage.Structures;
using DataBase.Structures;
using System.Collections.Generic;


namespace Core.Processes.Structures
{
    public class RequestedDataSets : RequestedItem
    {
        public HistoryData HistoryInfo { get; set; }
        public List<StoredImageDatas> ImageDatas { get; set; }
        public override void Dispose()
        {
            foreach (var set in ImageDatas)
            {
                set.BackgFile.UnmanagedImage?.Dispose();
                set.MainFile.UnmanagedImage?.Dispose();
            }
        }
    }
}
