using System;
using System.Collections.Generic;
using Core.Analyzer.DeepNet;
using Core.NeuralControl;
using Core.NeuralControl.Structures;
using Lib.Buffers;
using Lib.Processes;
using Lib.StringConverters;

namespace Core.Processes
{
    public class NeuralProcessor : ProcessingBaseExt
    {
        DeepNetwork _deepNetwork;

        public event EventHandler<NeuralAnalysisReadyEventArgs> DataAnalysisIsReady;
        public event EventHandler<TrainOneIsReadyEventArgs> TrainOneIsReady;
        public bool IsNetworkCreated { get; set; }

        public NeuralProcessor(ItemBuffer itemBuffer, DeepNetwork deepNet) : base(itemBuffer, true)
        {
            _deepNetwork = deepNet;
            _name = "NEURAL PROCESSOR";
        }

        public void Create()
        {
            IsNetworkCreated = true;
        }

        void AnalyzeOne(AnalyzeOneItem inputData)
        {
            var metaInfo = MetaInfoConverter.StringToMetaInfo(inputData.Data.MetaInfoSerialized);

            var contours = metaInfo.Contours;
            var rois = new List<Lib.DbTools.TaggedRoi>();

            for (int contourIdx = 0; contourIdx < contours.Count; contourIdx++)
            {
                var rect = Wrapper.Statistics.GetBoundingRect(contours[contourIdx].ContourPoints.ToArray());
            }

            inputData.Image.Dispose();

            var result = new NeuralAnalysisReadyEventArgs()
            {
                HistoryData = inputData.Data,
                TaggedRois = rois
            };

            DataAnalysisIsReady(this, result);
        }

        void TrainOne(TrainOneItem inputData)
        {
            int expectedIdx = inputData.TrainCategoryIndex;
            var metaInfo = MetaInfoConverter.StringToMetaInfo(inputData.Data.MetaInfoSerialized);

            var contours = metaInfo.Contours;
        }

        protected override void ProcessItem(Item item)
        {
            if (item is TrainOneItem)
                TrainOne(item as TrainOneItem);
            else if (item is AnalyzeOneItem)
                AnalyzeOne(item as AnalyzeOneItem);
        }
    }
}
