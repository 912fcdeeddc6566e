/*
 * Drives training and analysis of the deep network over recorded history. A Start call
 * re-subscribes to every processing engine and asks each engine for its history statistics. Each
 * reply is stored per device and wrapped in a TrainNetwork or AnalyzeDatas item for
 * NeuralControlProcessor. That processor then requests single records, which come back through
 * OnRequestedDataIsReady and are queued on NeuralProcessor. NeuralProcessor's per-record results
 * call NeuralControlProcessor.UpdateResult, which releases its wait for the next record. Category
 * edits go to the annTags table and reload the network.
 */
using Core.CoreInterface;
using Core.NeuralControl.Extensions;
using Core.NeuralControl.Structures;
using Core.Processes;
using Core.Processes.Structures;
using Core.Recording;
using DataBase.SoftwareDataBase;
using DataBase.Structures;
using Lib.Buffers;
using Lib.ImageProcessing;
using Lib.Tagging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.NeuralControl
{
    public class NeuralControlModul
    {
        Core.Processes.NeuralProcessor _neuralProcessor;
        NeuralControlProcessor _neuralControlProcessor;
        /// <summary>
        /// Holds one entry per engine and is rebuilt on each Start. Every item enqueued until the
        /// next Start shares this list object, so entries filled in later are visible to items
        /// already queued.
        /// </summary>
        List<StatisticsPerDevice> _requestedStatistics;
        ProcessingEngine _currentEngine;

        /// <summary>
        /// Category names from the loaded network; only the count is used here, as the output size
        /// for training items.
        /// </summary>
        List<String> _categories;       

        public event EventHandler<NeuralAnalysisReadyEventArgs> DataAnalysisIsReady;
        public event EventHandler<TrainOneIsReadyEventArgs> NetworkTrainingIsReady;
        public event EventHandler<Exception> TrainedOneEvent;

        List<ProcessingEngine> _engines;

        Core.Analyzer.DeepNet.DeepNetwork _deepNet;
        AnnTagsStorage _annTags;

        /// <summary>
        /// The network is loaded first because NeuralProcessor is handed it. Both processors are
        /// started at construction, so Start calls can follow at once.
        /// </summary>
        public NeuralControlModul()
        {
            _annTags = new AnnTagsStorage(new SoftwareDataBase(CoreStatic.SettingsFolder).AnnTagsTable);
            _deepNet = new Core.Analyzer.DeepNet.DeepNetwork();            
            _deepNet.LoadNetwork(1);
            _categories = _deepNet.GetCategories();

            ItemBuffer neuralItemBuffer = new ItemBuffer(5, "NeuralItemBuffer", true);
            _neuralProcessor = new NeuralProcessor(neuralItemBuffer, _deepNet);
            _neuralProcessor.Create();

            ItemBuffer neuralControlItemBuffer = new ItemBuffer(1, "NeuralControllItemBuffer", true);
            _neuralControlProcessor = new NeuralControlProcessor(neuralControlItemBuffer);
            _neuralControlProcessor.NetworkTrainedEvent += OnNetworkTrainedEvent;
            _neuralControlProcessor.OneBatchTrainedEvent += OnOneBatchTrainedEvent;
            _neuralControlProcessor.DataAnalysisIsReadyEvent += OnDatasAnalyzeIsReady;
            _neuralControlProcessor.Start();

            _neuralProcessor.DataAnalysisIsReady += OnOneDataAnalysisReady;
            _neuralProcessor.TrainOneIsReady += OnTrainOneIsReady;
            _neuralProcessor.Start();
        }

        /// <summary>
        /// Raised when an analysis pass ends without a stop. After a one-second pause, analysis
        /// restarts with fresh statistics, so it repeats until StopAnalysis. The Sleep blocks the
        /// raising thread for that second.
        /// </summary>
        private void OnDatasAnalyzeIsReady(object sender, DatasAnalyzedEventArgs e)
        {
            System.Threading.Thread.Sleep(1000);
            if (! _neuralControlProcessor.IsStopped()) 
            {
                StartAnalysis();
            }
        }

        

        /// <summary>
        /// Removing the handlers first keeps repeated Start calls from subscribing twice, which
        /// would make every reply enqueue duplicate items.
        /// </summary>
        private void DetachFromEngines()
        {
            if (_engines != null)
            {
                foreach (var engine in _engines)
                {
                    engine.History.RequestManager.RequestedStatisticsIsReadyEvent -= OnStatisticsIsReady;
                    engine.History.RequestManager.RequestedDataIsReadyEvent -= OnRequestedDataIsReady;
                }
            }
        }

        private void AttachToEngines()
        {
            // A fresh list drops the readiness flags of the previous run, while items queued
            // earlier keep the old list.
            _requestedStatistics = new List<StatisticsPerDevice>();
            _engines = CoreStatic.GetAllEngines();
            foreach (var engine in _engines)
            {
                var newItem = new StatisticsPerDevice(engine.DeviceId);

                _requestedStatistics.Add(newItem);
                engine.History.RequestManager.RequestedStatisticsIsReadyEvent += OnStatisticsIsReady;
                engine.History.RequestManager.RequestedDataIsReadyEvent += OnRequestedDataIsReady;
            }
        }

        private void OnRequestedDataIsReady(object sender, IRequestedItem e)
        {
            // e must be a RequestedData. The purpose picks which item type is queued on
            // NeuralProcessor; other purposes are dropped.
            RequestedData data = (e as RequestedData);

            if (data.DataPurpose == eDataPurpose.ForTraining)
            {
                // CategoryCount comes from the network's category list, while TrainCategoryIndex
                // comes from the annTags table through the DataRequest.
                TrainOneItem item = new TrainOneItem()
                {
                    CategoryCount = _categories.Count,
                    TrainCategoryIndex = data.CategoryIndex,
                    Image = data.Image,
                    Data = data.Request.HistoryInfo
                };
                _neuralProcessor.AddItem(item);
            }
            if (data.DataPurpose == eDataPurpose.Analysis)
            {
                AnalyzeOneItem item = new AnalyzeOneItem()
                {
                    Image = data.Image,
                    Data = data.Request.HistoryInfo
                };
                _neuralProcessor.AddItem(item);
            }
        }

        private void OnStatisticsIsReady(object sender, RequestedStatistics e)
        {
            // A null reply is ignored.
            if (e != null)
            {
                RequestedStatistics req = e;
                if (req.DataPurpose == eDataPurpose.ForTraining)
                {
                    TrainStatisticsReady(req);
                }
                if (req.DataPurpose == eDataPurpose.Analysis)
                {
                    AnalysisStatisticsIsReady(req);
                }
            }
        }

        private void TrainStatisticsReady(RequestedStatistics request)
        {
            // First throws InvalidOperationException if the device had no entry at the last Start.
            // Each device's reply enqueues its own item, and the processor skips any item it
            // dequeues before every entry is ready.
            var statisticsObj = _requestedStatistics.First(n => n.DeviceId == request.DeviceId);
            statisticsObj.StatisticsData = request.Statistics;            
            statisticsObj.IsReady = true;

            // This allows at most 10 batches of 10 rounds, with each round requesting one random
            // record per nonempty category.
            TrainNetwork nextNetworkTraining = new TrainNetwork()
            {
                MaxIterations = 10,
                BatchSize = 10,
                StatisticsForDevices = _requestedStatistics,
                Categories = GetCategories()
            };
            _neuralControlProcessor.AddItem(nextNetworkTraining);
        }
        /// <summary>
        /// Same bookkeeping as TrainStatisticsReady, but queues an AnalyzeDatas item covering the
        /// records of all devices.
        /// </summary>
        private void AnalysisStatisticsIsReady(RequestedStatistics request)
        {
            var statisticsObj = _requestedStatistics.First(n => n.DeviceId == request.DeviceId);
            statisticsObj.StatisticsData = request.Statistics;            
            statisticsObj.IsReady = true;

            AnalyzeDatas item = new AnalyzeDatas()
            {
                StatisticsForDevices = _requestedStatistics                
            };
            _neuralControlProcessor.AddItem(item);
        }

        public void StartTrain()
        {
            DetachFromEngines();
            AttachToEngines();
            // The time window runs from DateTime.MinValue to now, so it spans the whole recorded
            // history.
            foreach (ProcessingEngine engine in CoreStatic.GetAllEngines())
            {
                //Falls mehr als eine Engine muss hier eine Synchronisierung eingebaut werden
                //Im Moment hat eine Engine genau eine Kamera. 
                engine.History.RequestManager.RequestForHistoryStatistics(DateTime.MinValue, DateTime.Now, eDataPurpose.ForTraining);
            }
        }

        public void StopTrain()
        {
            // Training and analysis share one processor, so StopTrain and StopAnalysis behave the
            // same.
            _neuralControlProcessor.StopProcesssing();
        }

        public void StartAnalysis()
        {
            DetachFromEngines();
            AttachToEngines();
            foreach (ProcessingEngine engine in CoreStatic.GetAllEngines())
            {
                //Falls mehr als eine Engine muss hier eine Synchronisierung eingebaut werden
                //Im Moment hat eine Engine genau eine Kamera. 
                engine.History.RequestManager.RequestForHistoryStatistics(DateTime.MinValue, DateTime.Now, eDataPurpose.Analysis);
            }

        }
        public void StopAnalysis()
        {
            _neuralControlProcessor.StopProcesssing();
        }
        /// <summary>
        /// The tag categories of the annTags table; their indices are the positions of the network's outputs.
        /// </summary>
        public List<CategoryTag> GetCategories()
        {
            return _annTags.GetAll().OrderBy(n => n.CategoryIndex).ToList();
        }

        public void AddNewCategory(string name)
        {
            // New entries get index Count, the next free position, with an empty description; for
            // example, three categories (0..2) give the new one index 3.
            _annTags.AddUpdateEntry(GetCategories().Count, name, string.Empty);
            ReloadNetwork();
        }

        public void RemoveCategory(CategoryTag category)
        {
            // The following categories move down one index, so the indices stay 0..n-1.
            List<CategoryTag> categories = GetCategories();
            categories.RemoveAll(n => n.CategoryIndex == category.CategoryIndex);
            // Example: with A(0), B(1), C(2) and B removed, this deletes the entry at index 2,
            // then the loop writes A as 0 and C as 1.
            _annTags.DeleteEntry(categories.Count);
            for (int i = 0; i < categories.Count; i++)
            {
                _annTags.AddUpdateEntry(i, categories[i].Name, categories[i].Description);
            }
            ReloadNetwork();
        }

        public void SaveCategory(CategoryTag category)
        {
            _annTags.AddUpdateEntry(category.CategoryIndex, category.Name, category.Description);
            ReloadNetwork();
        }

        private void ReloadNetwork()
        {
            // Reloads with the same argument as the constructor, then refreshes the cached
            // category names.
            _deepNet.LoadNetwork(1);
            _categories = _deepNet.GetCategories();
        }

        public void UpdateTag(HistoryData historyData, eTaggers tagger)
        {
            ProcessingEngine engine = CoreInterface.CoreStatic.GetEngine(historyData.DeviceId);
            // The record is located on its device's engine by CreationTime and stored with its
            // serialized meta info and the given tagger.
            engine.History.RequestManager.UpdateTagEndtry(historyData.CreationTime, historyData.MetaInfoSerialized, tagger);
        }



        private void OnTrainOneIsReady(object sender, Core.NeuralControl.Structures.TrainOneIsReadyEventArgs e)
        {
            // Passing the training delta wakes the processor waiting in its training loop and
            // feeds that delta into the batch average.
            _neuralControlProcessor.UpdateResult(e.Delta);
        }

        private void OnOneDataAnalysisReady(object sender, NeuralAnalysisReadyEventArgs e)
        {
            String tagStr = Lib.StringConverters.TagConverter.TaggedRoisToString(e.TaggedRois);
            ProcessingEngine engine = CoreStatic.GetEngine(e.HistoryData.DeviceId);
            // Stores the record's meta info with the AI tagger, then releases the analysis wait
            // with a delta of 0.
            UpdateTag(e.HistoryData, eTaggers.AI);
            _neuralControlProcessor.UpdateResult(0);
            Console.WriteLine("AnalyseOne: ");
        }

        private void OnNetworkTrainedEvent(object sender, EventArgs e)
        {
        }

        private void OnOneBatchTrainedEvent(object sender, Core.NeuralControl.Structures.TrainOneBatchEventArgs e)
        {
            Console.WriteLine("Delta: " + e.Delta);
            // Forwards each batch's average delta to NetworkTrainingIsReady subscribers.
            NetworkTrainingIsReady?.Invoke(this, new TrainOneIsReadyEventArgs() { Delta = e.Delta });
        }
    }
}
