/*
 * Reads and writes one device's capture history. Rows go into a per-device history database, and
 * images come back either from a shared in-memory frame buffer or from recorded video files. Day
 * queries build a dated database folder, try to load it into the single _historyDB, and stamp each
 * returned row with that folder so later file reads can find the video. Several methods query
 * whatever database _historyDB holds at that moment, so the order of loads and queries decides
 * which day they see.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Core.Capture;
using Core.Processes;
using Core.Storage.Structures;
using DataBase;
using DataBase.Structures;
using Lib.Buffers;
using Lib.Tagging;

namespace Core.Recording
{
    public class DataStorage
    {
        private HistoryDataBase _historyDB;
        private VideoCapture _videoCapture;
        private ItemPoolBuffer _memoryBuffer;
        private EngineSettings _settings;

        public DataStorage(EngineSettings settings, ItemPoolBuffer memoryBuffer)
        {
            this._settings = settings;
            this._memoryBuffer = memoryBuffer;
            // The database object is bound to the device id once; later TryLoad calls only change
            // which day folder it has loaded.
            this._historyDB = new HistoryDataBase(settings.DeviceId.Value);
            this._videoCapture = new VideoCapture();
        }

        public void CreateStorageIfNotExists(string folderPath)
        {
            _historyDB.CreateIfNotExists(folderPath);
        }

        /// <summary>
        /// Method to load metadata about recorded historydata
        /// </summary>
        public List<HistoryData> GetHistoryStatistics(DateTime startDate, DateTime endDate)
        {
            // Only the start date's day picks the folder, so rows of later days inside the range
            // are not read by this call.
            var folderPath = DbPathGenerator.GetHistoryDbFolder(_settings.HistoryDbPath.Value, _settings.DeviceId.Value, startDate.Date);

            // When no database exists for that day, the caller gets an empty list rather than
            // null.
            if (_historyDB.TryLoad(folderPath))
            {
                List<HistoryData> result = _historyDB.HistoryTable.SelectFromHistoryTable(startDate, endDate);
                // GetFromFile combines FolderPath with MainFile.FileName, so rows returned without
                // this stamp cannot be opened from disk.
                result.ForEach(n => n.FolderPath = folderPath);
                return result;
            }
            return new List<HistoryData>();

        }

        /// <summary>
        /// Method to load metadata of several days: each day of the range that has a database answers its rows.
        /// </summary>
        public List<HistoryData> GetHistoryStatisticsOfDays(DateTime startDate, DateTime endDate)
        {
            var result = new List<HistoryData>();
            // Day databases are expected in subfolders of HistoryDbPath/DeviceId named yyyy-MM-dd.
            // If the device folder is absent, the result is empty.
            var deviceFolder = Path.Combine(_settings.HistoryDbPath.Value, _settings.DeviceId.Value);

            if (Directory.Exists(deviceFolder))
            {
                // Ordinal name order of yyyy-MM-dd names is also date order, so rows are appended
                // day by day ascending.
                foreach (var folder in Directory.GetDirectories(deviceFolder).OrderBy(n => n))
                {
                    // Folder names that do not parse are skipped. If the start is 14:00 on day D
                    // and the end is midnight of D+2, then D and D+1 pass, and D+2 fails the
                    // strict less-than check.
                    if (DateTime.TryParseExact(Path.GetFileName(folder), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day)
                        && day >= startDate.Date && day < endDate)
                    {
                        // For day D, midnight is before the 14:00 start, so the start itself is
                        // passed; for D+1 its midnight is passed. Each call reloads _historyDB
                        // with that day's database.
                        result.AddRange(GetHistoryStatistics(day < startDate ? startDate : day, endDate));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Method to load metadata about recorded data
        /// </summary>
        public List<HistoryData> GetTrainingDataInfo(DateTime startDate, DateTime endDate)
        {
            // No folder is loaded here, so the rows come from whichever database _historyDB
            // currently holds.
            return _historyDB.HistoryTable.SelectTrainingData(startDate, endDate);
        }

        /// <summary>
        /// The row is passed by ref so that a caller passing null gets back the row found by
        /// creationTime. If no row is found, an empty container with blank image entries is
        /// returned. The file or buffer paths can still yield null.
        /// </summary>
        public StoredImageDatas GetStoredData(ref HistoryData historyData, eDataPurpose dataPurpose, DateTime creationTime)
        {
            StoredImageDatas result = new StoredImageDatas();

            if (historyData == null)
            {
                // Loads from files
                historyData = _historyDB.HistoryTable.SelectOneFromHistoryTable(creationTime);
            }

            if (historyData != null)
            {
                {
                    // Loads from memory
                    Lib.Buffers.FrameItem frameCompare = this._memoryBuffer.GetFirst();

                    // If the first frame in the buffer was captured before the row was created,
                    // the row's image is taken to be still in memory; otherwise it is read from
                    // disk.
                    if (frameCompare != null && frameCompare.CaptureDateTime < historyData.CreationTime)
                    {
                        // The last data are still in buffer;
                        result = GetFromMemoryBuffer(historyData, dataPurpose);
                    }
                    else
                    {
                        // Load the data from files
                        result = GetFromFile(historyData, dataPurpose);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Method to load images from files.
        /// </summary>
        public Core.Storage.Structures.StoredImageDatas GetFromFile(HistoryData historyData, eDataPurpose dataPurpose)
        {
            Core.Storage.Structures.StoredImageDatas result = new Core.Storage.Structures.StoredImageDatas();
            try
            {
                // FolderPath must already be set, as GetHistoryStatistics does.
                var filePath = Path.Combine(historyData.FolderPath, historyData.MainFile.FileName);

                // A missing file is thrown only so the catch below logs it and the method returns
                // null.
                if (!File.Exists(filePath))
                    throw new Exception("File not exists");
                
                // If the video cannot be opened, the container is still returned, but its main
                // image stays null.
                if (_videoCapture.OpenCameraString(filePath))
                {
                    // Index is the frame position within the video, as written by
                    // InsertIntoHistoryTable from the save result.
                    result.MainFile.UnmanagedImage = _videoCapture.ReadImageFromIndex(historyData.MainFile.Index);
                }

                return result;
            }
            catch (Exception e)
            {
                Logger.Logging.Log(e);
            }

            return null;
        }

        /// <summary>
        /// method to obtain data from buffer.
        /// </summary>
        public Core.Storage.Structures.StoredImageDatas GetFromMemoryBuffer(HistoryData historyData, eDataPurpose dataPurpose)
        {
            Core.Storage.Structures.StoredImageDatas result = null;

            // A missing entry, or an item that is not a CaptureItem, leaves the result null.
            var memoryItem = this._memoryBuffer.GetItem(historyData.CreationTime) as CaptureItem;

            if (memoryItem != null)
            {
                result = new Core.Storage.Structures.StoredImageDatas();
                // Only MainFile is filled from memory, with the buffered bitmap and native image;
                // no background entry is set.
                result.MainFile = new StoredImageData(memoryItem.ImageToDisplay,memoryItem.Image);
            }

            return result;
        }

        /// <summary>
        /// methode to insert tags to the Database.
        /// </summary>
        public void UpdateTagInfo(DateTime dateTime, string metaInfo, string taggedRois, eTaggers tagger)
        {
            try
            {
                // The folder comes from the tagged record's own time, so this loads that day's
                // database into _historyDB and replaces whatever was loaded before.
                var parentFolder = DbPathGenerator.GetHistoryDbFolder(_settings.HistoryDbPath.Value, _settings.DeviceId.Value, dateTime);

                if (_historyDB.TryLoad(parentFolder))
                {
                    _historyDB.HistoryTable.UpdateTags(dateTime, metaInfo, taggedRois, tagger);
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the console, and the caller gets no signal.
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// method to insert values into the database.
        /// </summary>
        public void InsertIntoHistoryTable(CaptureItem captureItem)
        {
            // The row goes into the database currently loaded. It has an empty tag string and
            // false for the flag argument.
            _historyDB.HistoryTable.InsertIntoHistoryTable(captureItem.CaptureDateTime,
            captureItem.Result.DifferenceInPerc, captureItem.SaveResult.DataLocationMain.FileName, captureItem.SaveResult.DataLocationMain.Index,
            Lib.StringConverters.MetaInfoConverter.Metainfo2String(captureItem.Result.MetaInfo), string.Empty, false, captureItem.SceneNr);

            if (_settings.IsMemoryBufferEnabled.Value)
            {
                // The bitmap is converted at most once, so GetFromMemoryBuffer can hand a display
                // image straight from the buffer.
                if (captureItem.ImageToDisplay == null)
                    captureItem.ImageToDisplay = captureItem.Image.ConvertToBitmapImage();

                this._memoryBuffer.AddToEnd(captureItem, false);
            }

            captureItem.Dispose();
        }
    }
}
