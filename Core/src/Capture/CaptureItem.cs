/*
 * Bundles one captured frame's image and display bitmap with its id, capture time, analysis and
 * save results, fps, disconnect count and scene number. Dispose frees the image and then its
 * encoded copy.
 */
using Core.Analysis;
using Core.Image;
using Core.VideoWriter;
using Lib.Buffers;
using System;
using System.Windows.Media.Imaging;

namespace Core.Capture
{
    public class CaptureItem : FrameItem, IDisposable
    {
        public Boolean IsGrabOk { get; set; }
        public BitmapImage ImageToDisplay { get; set; }
        public CVImage Image { get; set; }
        public long ID { get; set; }
        public DateTime CaptureDateTime { get; set; }
        public AnalysisResult Result { get; set; }
        public VideoWriterResults SaveResult { get; set; }
        public double Fps { get; set; }
        public Int64 Disconnects { get; set; }

        public Int64 SceneNr { get; set; }

        public TimeSpan Elapsed { get; set; }

        /// <summary>
        /// Image must be set before Dispose is called, since both release calls go through it.
        /// </summary>
        public void Dispose()
        {
            Image.Dispose();
            Image.DisposeEncodedImg();
           
        }
    }
}
