/*
 * Writes captured frames into video files on its own worker and reports each saved frame with its
 * file name and frame index. The first frame after start, or after a file was finished, opens a
 * writer in a folder built from the history path, the device id and today's date. FinishFile only
 * requests a close: it sets _cleanUpOne and signals _nextSourceItem so the worker can close the
 * file through OnCleanupOne. OnCleanupOne releases the writer, publishes LastClosedFileDate and
 * raises FileCompletedEvent. HistoryReaderProcess uses LastClosedFileDate to choose between memory
 * and disk.
 */
namespace Core.Processes
{
    using Core.Analysis;
    using Core.Capture;
    using Core.Image;
    using Core.Processes.Structures;
    using Core.VideoWriter;
    using DataBase.Structures;
    using Exceptions;
    using Lib.Buffers;
    using Lib.Processes;
    using Logger;
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// VideoSaveProcess class.
    /// </summary>
    public class VideoSaveProcess : Lib.Processes.ProcessingBaseExt
    {
        Core.VideoWriter.VideoWriter _videoWriter;
        EngineSettings _settings;
        private Size _lastImageSize;
        /// <summary>
        /// Capture time of the last frame written; it becomes LastClosedFileDate when the file
        /// closes.
        /// </summary>
        private DateTime _lastSavedImageDate;
        /// <summary>
        /// Zero-based index of the next frame within the current file.
        /// </summary>
        private long _frameCounter;
        private String _folderPath;
        private string _fileName;
        public event EventHandler<CaptureItem> CaptureItemSavedEvent;
        public event EventHandler<FileCompletedEventArgs> FileCompletedEvent;
        private readonly object _fileSaveLocker = new object();
        private DateTime _lastClosedFileDate;
        /// <summary>
        /// Id passed to FinishFile, reported in FileCompletedEvent when the close runs.
        /// </summary>
        private long _fileToFinish;
        Connection.RemoteSettings _remoteSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoSaveProcess"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public VideoSaveProcess(EngineSettings settings, int bufferSize)
            : base(bufferSize, true)
        {
            _settings = settings;
            _name = "VIDEOSAVE";
            _videoWriter = new Core.VideoWriter.VideoWriter();
            _videoWriter.VideoWriterErrorEvent += OnVideoWriterError;
            // Starting at construction time means frames captured after creation count as under
            // processing until the first file closes.
            _lastClosedFileDate = DateTime.Now;
        }

        ~VideoSaveProcess()
        {
            _videoWriter.DisposeVideoWriter();
        }

        public DateTime LastClosedFileDate
        {
            get
            {
                // Locked because HistoryReaderProcess and ProcessingCore read this value while the
                // save worker updates it.
                lock (_fileSaveLocker)
                {
                    return _lastClosedFileDate;
                }
            }
            set
            {
                lock (_fileSaveLocker)
                {
                    _lastClosedFileDate = value;
                }
            }
        }

        public bool IsUnderProcessing(DateTime imageDateTime)
        {
            // True when the frame is newer than the last closed file, that is, still in the file
            // being written; equal times count as closed.
            return  DateTime.Compare(imageDateTime, this.LastClosedFileDate) > 0;
        }

        private void OnVideoWriterError(object sender, VideoWriterErrorArgs e)
        {
            Logging.Log(e.ErrorStr, eLogLevels.Debug);
        }

        public void FinishFile(long fileId)
        {
            this._fileToFinish = fileId;
            // With no open writer there is nothing to close, and the id is only stored.
            if (_videoWriter.IsOpenVideoWriter())
            {
                _cleanUpOne = true;
                this._nextSourceItem.Set();
            }
        }

        protected override void ProcessItem(Item item)
        {
            // With saving off, items are disposed without being written, and an open file stays
            // open.
            if (_settings.IsSaveActive.Value)
            {
                CaptureItem captureItem = item as CaptureItem;

                // Every file must use the size of the first frame seen, not just the current one.
                CheckSize(captureItem.Image);

                if (!_videoWriter.IsOpenVideoWriter())
                {
                    OpenWriter(captureItem.Image.GetSize());
                }

                if (_videoWriter.IsOpenVideoWriter())
                {
                    captureItem.SaveResult = SaveImage(captureItem);
                }

                // A null SaveResult means the writer did not open, and that case is reported by
                // throwing instead of raising the event.
                if (captureItem.SaveResult != null)
                {
                    this.CaptureItemSavedEvent(this, captureItem);
                }
                else
                {
                    throw new Exception("Video Save Processor: Could not save data!");
                }
            }
            else
            {
                item.Dispose();
            }
        }

        /// <summary>
        /// Stops saving and closes the file being written, so that it plays back.
        /// </summary>
        public void Release()
        {
            Stop();
            _videoWriter.ReleaseVideoWriter();
        }

        protected override void OnCleanupOne()
        {
            // The file is closed before the date is published, so a reader that sees the new
            // LastClosedFileDate finds those frames on disk. The reported close time is the
            // current time, not the last frame's time.
            _videoWriter.ReleaseVideoWriter();
            this.LastClosedFileDate = this._lastSavedImageDate;
            FileCompletedEvent(this, new FileCompletedEventArgs(DateTime.Now, this._fileToFinish));
            Console.WriteLine("File CLosed at: " + DateTime.Now.ToString());
        }

        /// <summary>
        /// On Save Exception.
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnException(Exception e)
        {
            // Any save failure closes the file first, so the next frame opens a new one; this also
            // raises FileCompletedEvent when no file was open. A missing output path additionally
            // turns saving off.
            this.OnCleanupOne();
            ErrorHandler.Handle(e, true);

            if (e is NoOutputPathException)
            {
                _settings.IsSaveActive.Value = false;
            }
        }

        /// <summary>
        /// Checks the size.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <exception cref="System.Exception">Image size changed!</exception>
        private void CheckSize(CVImage image)
        {
            // A zero width or height means no frame has been seen yet. On a mismatch, the image is
            // disposed and the stored size is not updated, so every later frame of the new size is
            // rejected too.
            if (_lastImageSize.Width != 0 && _lastImageSize.Height != 0)
            {
                if (image.Height != _lastImageSize.Height || image.Width != this._lastImageSize.Width)
                {
                    image.Dispose();
                    throw new Exception("Image size changed!");
                }
            }

            _lastImageSize = image.GetSize();
        }

        private void OpenWriter(Size imgSize)
        {
            _frameCounter = 0;
            _fileName = GetFileName();
            _folderPath = GetFolderPath();

            // Frames are encoded with the DIVX FourCC at the configured frame rate and the first
            // frame's size, with the last argument passed as true.
            int fourcc = _videoWriter.Fourcc('D', 'I', 'V', 'X');
            String fullFileName = Path.Combine(_folderPath, _fileName);

            _videoWriter.OpenVideoWriter(fullFileName, fourcc, _settings.Fps.Value, imgSize.Width, imgSize.Height, true);
        }

        private VideoWriterResults SaveImage(CaptureItem captureItem)
        {
            var result = new VideoWriterResults(_folderPath);
            // The index is taken before the counter is incremented, so a file's first frame has
            // Index 0 and its third has Index 2.
            result.DataLocationMain = new DataLocation { FileName = _fileName, Index = _frameCounter };

            // A failed write throws before the date and counter move, so the next frame reuses
            // this index.
            if (!_videoWriter.WriteFrame(captureItem.Image))
            {
                throw new Exception("Error saving frame!");
            }

            _lastSavedImageDate = captureItem.CaptureDateTime;
            _frameCounter++;

            return result;
        }

        private String GetFolderPath()
        {
            // An empty or non-existent history path throws NoOutputPathException, which
            // OnException answers by turning saving off.
            if (_settings.HistoryDbPath.Value == String.Empty || !Directory.Exists(_settings.HistoryDbPath.Value))
            {
                throw new NoOutputPathException("No valid folder path is defined for recording: " + _remoteSettings.DeviceName.Value);
            }

            string historyDbFolder = DataBase.DbPathGenerator.GetHistoryDbFolder(_settings.HistoryDbPath.Value, _settings.DeviceId.Value, DateTime.Today);

            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(historyDbFolder);

            return historyDbFolder;
        }

        private String GetFileName()
        {
            // The name is the local time to the millisecond, formatted in invariant culture,
            // followed by the configured extension.
            return DateTime.Now.ToString("yyyy_MM_dd__HH_mm_ss_fff", CultureInfo.InvariantCulture) + _settings.Extension.Value;
        }

        internal void SetRemoteSettings(Connection.RemoteSettings remoteSettings)
        {
            this._remoteSettings = remoteSettings;
        }
    }
}
