/*
 * Request that carries a list of HistoryData entries and the purpose the data is wanted for.
 */
namespace Core.Processes
{
    using Core.Recording;
    using DataBase.Structures;
    using System.Collections.Generic;

    public class DataSetRequest : RequestItem
    {
        public List<HistoryData> HistoryInfos { get; set; }
        public eDataPurpose DataPourpose { get; set; }
    }
}
