/*
 * Worker on a shared ItemBuffer that runs a DeepNetwork over history records. ProcessItem sends
 * TrainOneItem items to training and AnalyzeOneItem items to prediction. Both read the record's
 * serialized meta info, work on the bounding rectangle of each chosen contour in the item's image,
 * and dispose that image before raising their result event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Analyzer.DeepNet;
using Core.CoreInterface;
using Core.NeuralControl;
using Core.NeuralControl.Extensions;
using Core.NeuralControl.Structures;
using Lib.Buffers;
using Lib.Processes;
using Lib.StringConverters;
using Lib.Tagging;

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
                // Contours tagged by the user are left unchanged here, and contours with no
                // bounding rect, or items without an image, are skipped.
                if (rect != null && contours[contourIdx].Tagger != eTaggers.User && inputData.Image?.IsImageExists() == true)
                {
                    float[] response = _deepNetwork.Predict(inputData.Image, rect.Value);
                    // TaggedRoi records the contour index, so each result can be matched back to
                    // its contour.
                    rois.Add(new Lib.DbTools.TaggedRoi(contourIdx, ResponseConverter.ToTags(response.Length, response, _deepNetwork.Categories)));
                    contours[contourIdx].Tags = TagMapping.ConvertResponse(CoreStatic.SoftwareSettings.MinTagConfidencePerc.Value, response, _deepNetwork.Categories);
                    contours[contourIdx].Updated = DateTime.Now;
                    // Marking the contour as AI-tagged keeps it eligible for later analysis but
                    // out of training, which only uses user-tagged contours.
                    contours[contourIdx].Tagger = eTaggers.AI;
                }
            }
            // Reserializing writes the new tags back into the HistoryData that is sent with the
            // result.
            inputData.Data.MetaInfoSerialized = MetaInfoConverter.Metainfo2String(metaInfo);

            // The image is released before the event, so subscribers get the record and ROIs but
            // must not use the image.
            inputData.Image?.Dispose();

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
            // One target vector, built from the expected category index and the category count, is
            // used for every matching contour.
            float[] response = ResponseConverter.ToResponse(expectedIdx, inputData.CategoryCount);
            var errors = new List<double>();

            // The contours that the user tagged with the category.
            foreach (var contour in contours.Where(n => n.Tagger == eTaggers.User && n.Tags.Any(t => t.ID == _deepNetwork.Categories[expectedIdx])))
            {
                var rect = Wrapper.Statistics.GetBoundingRect(contour.ContourPoints.ToArray());
                if (rect != null && inputData.Image?.IsImageExists() == true)
                {
                    errors.Add(_deepNetwork.Train(inputData.Image, rect.Value, response));
                }
            }

            inputData.Image?.Dispose();
            // DefaultIfEmpty makes the average NaN when no contour was trained, instead of
            // throwing on an empty sequence; errors of 0.2 and 0.4 give 0.3.
            TrainOneIsReady?.Invoke(this, new TrainOneIsReadyEventArgs() { Delta = errors.DefaultIfEmpty(double.NaN).Average() });
        }

        protected override void ProcessItem(Item item)
        {
            // Items of any other type are ignored.
            if (item is TrainOneItem)
                TrainOne(item as TrainOneItem);
            else if (item is AnalyzeOneItem)
                AnalyzeOne(item as AnalyzeOneItem);
        }
    }
}
