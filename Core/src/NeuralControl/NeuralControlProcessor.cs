/*
 * Runs training and analysis as jobs taken from its input buffer, one record at a time. For each
 * record it sends a history-data request to the record's engine, then blocks on an AutoResetEvent
 * until UpdateResult signals that the record was handled. Training picks one random user-tagged
 * record per category per round, averages the returned deltas per batch and stops early below 0.1.
 * Analysis walks every record of every device. A volatile stop flag, checked between requests,
 * ends both loops, and StopProcesssing also sets the event so a blocked wait returns.
 */
using Core.NeuralControl.Structures;
using Core.Processes;
using DataBase.Structures;
using Lib.Buffers;
using Lib.DbTools;
using Lib.Processes;
using Lib.ImageProcessing;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace Core.NeuralControl
{
    public class NeuralControlProcessor : ProcessingBaseExt
    {
        /// <summary>
        /// Each Set releases exactly one WaitOne, so one UpdateResult answers one request. A Set
        /// with no waiter stays signalled and lets the next WaitOne return at once.
        /// </summary>
        protected EventWaitHandle _itemProcessed;
        /// <summary>
        /// Written by UpdateResult before the Set, so the woken loop reads the delta of the record
        /// just handled.
        /// </summary>
        private double _lastDelta;
        /// <summary>
        /// Volatile so the loops see a stop set by another thread's StopProcesssing call.
        /// </summary>
        private volatile bool _isStopped;
        ItemBuffer _itemBuffer;

        public NeuralControlProcessor(ItemBuffer inputBuffer) : base(inputBuffer, true)
        {
            _itemBuffer = inputBuffer;
            _itemProcessed = new AutoResetEvent(false);
            _name = "NEURAL CONTROL PROCESSOR";
        }
        public void UpdateResult(double delta)
        {
            _lastDelta = delta;
            _itemProcessed.Set();
        }
        Random _rnd = new Random();


        protected override void ProcessItem(Item item)
        {           
            // The flag is cleared for every dequeued item, so a stop lasts only until the next
            // item is processed.
            _isStopped = false;

            if (item is TrainNetwork)
            {
                TrainNetwork(item as TrainNetwork);
                return;
            }
            if (item is AnalyzeDatas)
            {
                AnalyzeDatas(item as AnalyzeDatas);
            }
        }

        public bool IsStopped() { return _isStopped; }

        /// <summary>
        /// Discards queued items, then sets the flag and signals the event so a loop blocked in
        /// WaitOne wakes and sees the stop.
        /// </summary>
        public void StopProcesssing()
        {
            _itemBuffer.DisposeAll();
            _isStopped = true;
            _itemProcessed.Set();
        }

        public event EventHandler<EventArgs> NetworkTrainedEvent;       

        public event EventHandler<TrainOneBatchEventArgs> OneBatchTrainedEvent;

        public event EventHandler<DatasAnalyzedEventArgs> DataAnalysisIsReadyEvent;



        private void TrainNetwork(TrainNetwork item)
        {           
            // A job dequeued before every device's statistics have arrived does nothing.
            bool allAreReady = item.StatisticsForDevices.All(n => n.IsReady);
            if (allAreReady)
            {
                //Collects Statistic data with images to each category that is related.
                List<HistoryDataPerCategory> categorySets = Extensions.DataOrganizer.GetCategorySets(item.StatisticsForDevices, item.Categories);

                for (int i = 0; i < item.MaxIterations; i++)
                {
                    double aggregatedDelta = 0.0;
                    double count = 0.0;
                    // Each pass of n requests and awaits one random record per nonempty category;
                    // for example, 3 nonempty categories with BatchSize 10 give 30 deltas per
                    // batch.
                    for (int n = 0; n < item.BatchSize && !_isStopped; n++)
                    {
                        foreach (HistoryDataPerCategory historyDataPerCategory in categorySets.TakeWhile(c => !_isStopped))
                        {
                            //Just train the network if there are data.
                            if (historyDataPerCategory.HistoryDatas.Count > 0)
                            {
                                //Choose a random Image
                                CategoryTag categoryTag = historyDataPerCategory.Category;
                                int rndIdx = _rnd.Next(historyDataPerCategory.HistoryDatas.Count);
                                HistoryData randomItem = historyDataPerCategory.HistoryDatas[rndIdx];

                                ProcessingEngine engine = Core.CoreInterface.CoreStatic.GetEngine(randomItem.DeviceId);
                                DataRequest req = new DataRequest()
                                {
                                    DataPourpose = Recording.eDataPurpose.ForTraining,
                                    HistoryInfo = randomItem,
                                    CategoryIndex = categoryTag.CategoryIndex,
                                };
                                engine.History.RequestManager.RequestForHistoryData(req);
                                //After sending the request, wait for the result.
                                if (_itemProcessed.WaitOne())
                                {
                                    aggregatedDelta += _lastDelta;
                                    count++;
                                }
                                else
                                {
                                   Console.WriteLine("No feedback from TrainOne");
                                }
                            }
                        }                        
                    }
                    // Ends training on a stop or when no category had data, which also keeps the
                    // division below from using a zero count.
                    if (_isStopped || count == 0)
                        break;
                    double aggregatedDeltaOfOneBatch = aggregatedDelta / count;
                    if (OneBatchTrainedEvent != null)
                    {
                        OneBatchTrainedEvent(this, new TrainOneBatchEventArgs() { Delta = aggregatedDeltaOfOneBatch });
                    }
                    // Example: deltas 0.05, 0.12 and 0.10 average 0.09, which is below 0.1, so
                    // NetworkTrainedEvent fires and the remaining iterations are skipped.
                    if (aggregatedDeltaOfOneBatch < 0.1)
                    {
                        if (NetworkTrainedEvent != null)
                        {
                            NetworkTrainedEvent(this, new EventArgs());                            
                        }
                        break;
                    }
                }
            }
        }



        private void AnalyzeDatas(AnalyzeDatas item)
        {
            bool allAreReady = item.StatisticsForDevices.All(n => n.IsReady);

            if (allAreReady)
            {
                foreach (StatisticsPerDevice statisticData in item.StatisticsForDevices)
                {
                    if (_isStopped)
                        break;
                    // TakeWhile and the break above let a stop end the walk between records.
                    foreach (HistoryData historyData in statisticData.StatisticsData.TakeWhile(n => !_isStopped))
                    {
                        ProcessingEngine engine = Core.CoreInterface.CoreStatic.GetEngine(historyData.DeviceId);
                        engine.History.RequestManager.RequestForHistoryData(new DataRequest() { DataPourpose = Recording.eDataPurpose.Analysis, HistoryInfo = historyData });
                        //After sending the request, wait for the result (NeuralControlModul.OnOneDataAnalysisReady).
                        _itemProcessed.WaitOne();
                    }
                }
            }
            // Also raised when the statistics were not all ready, as long as no stop occurred;
            // NeuralControlModul then restarts analysis.
            if (!_isStopped)
                DataAnalysisIsReadyEvent(this, new DatasAnalyzedEventArgs());
        }
    }
}
