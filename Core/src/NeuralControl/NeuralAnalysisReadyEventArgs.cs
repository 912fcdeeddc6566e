/*
 * Carries one analyzed history record together with the tagged regions found for it.
 */
using DataBase.Structures;
using Lib.DbTools;
using System;
using System.Collections.Generic;

namespace Core.NeuralControl
{
    public class NeuralAnalysisReadyEventArgs : EventArgs
    {
        public HistoryData HistoryData { get; set; }
        public List<TaggedRoi> TaggedRois { get; set; }
    }

}
