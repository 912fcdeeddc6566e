/*
 * Answer to a StatisticsRequest, holding the per-day HistoryData list and the original request.
 */
namespace Core.Processes.Structures
{
    using DataBase.Structures;
    using System.Collections.Generic;

    public class RequestedStatistics : RequestedItem
    {
        public List<HistoryData> Statistics { get; set; }
        public StatisticsRequest Request { get; set; }
    }
}
