/*
 * Gathers history rows for tagging from every engine for one scan date. Per scene it keeps only
 * the row with the highest difference percentage, pairs each row with a storage bound to that
 * engine's settings, and returns them newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Recording;
using DataBase.Structures;

namespace Core.Tagging
{
    public class DataManager
    {
        internal static List<ScanData> GetData(List<Core.Processes.ProcessingEngine> engines, DateTime scanDate)
        {
           List<ScanData> scanDatas = new List<ScanData>();

           foreach (var engine in engines)
           {
                // A separate storage per engine makes tag updates land in that engine's own device
                // database. The new buffer is built with the arguments 2, "TaggerBuffer" and true.
                DataStorage storage = new DataStorage(engine.Settings, new Lib.Buffers.ItemPoolBuffer(2, "TaggerBuffer", true));
                 DateTime lastClose = engine.History.GetLastClosed();
                // The range runs from scanDate to the engine's last closed time, but
                // GetHistoryStatistics reads only scanDate's day database.
                var historyDatas = SceneFilter(storage.GetHistoryStatistics(scanDate, lastClose));

                foreach (var historyData in historyDatas)
                {
                    ScanData scanData = new ScanData()
                    {
                        Data = historyData,
                        Storage = storage,
                    };

                    scanDatas.Add(scanData);
                }
            }

            return scanDatas.OrderByDescending(n=> n.Data.CreationTime).ToList();
        }

        /// <summary>
        /// Filter clips by showes only the scene with higest peek
       /// </summary>
        public static List<HistoryData> SceneFilter(List<HistoryData> historyDatas)
        {
            List<HistoryData> result = new List<HistoryData>();

            var groupByScenes = historyDatas.OrderBy(n => n.SceneNr).ToList().GroupBy(n => n.SceneNr).ToList();

            foreach (var scenGroup in groupByScenes)
            {
                // Ordering by DiffPerc and taking the last row gives the maximum. A scene with
                // rows at 2.5 and 7.1 keeps the 7.1 row, and an empty input gives an empty result.
                var maxperc = scenGroup.OrderBy(n=> n.DiffPerc).Last();

                result.Add(maxperc);
            }
            
            return result;
        }
    }

}
