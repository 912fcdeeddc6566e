/*
 * Runs frame differencing through a native analyzer in Imaging.dll and turns its output into an
 * AnalysisResult. Analyze first makes sure a native analyzer exists for the current frame size,
 * then calls AnalyzeImage to get the number of difference contours, GetResults to fill the summary
 * struct and per-contour point counts, and GetContours to copy each contour's points. The native
 * handle in _instance is shared by all these calls, so they must run on the same instance in this
 * order. Native error messages can reach ErrorEvent through ExceptionCallbackMethod.
 */
using Core.Capture;
using Core.Image;
using Core.Processes;
using Lib.ImageProcessing;
using Lib.Ip;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace Core.Analysis
{
    /// <summary>
    /// Filled by native GetResults through a ref parameter, so the order and types of these
    /// properties define the marshalled layout. MeanIntensity and StdDevIntensity are not copied
    /// into AnalysisResult.
    /// </summary>
    public struct DetectionResults
    {
        public double MeanIntensity { get; set; }
        public double StdDevIntensity { get; set; }
        public bool IsFaceDetected { get; set; }
        public double DiffInPercent { get; set; }
        public bool IsDiffDetected { get; set; }
    }

    public class DiffAnalyzer
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ExceptionThrowedCallback(string str);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnalyzerErrorCallback(IntPtr analyzer, ExceptionThrowedCallback fn);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetCameraErrorCallback();

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateAnalyzer();

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DisposeAnalyzer(IntPtr analyzer);

        /// <summary>
        /// Returns the contour count through diffContourCount; Analyze stores the bool return as-is
        /// in IsErrorWhileAnalysis.
        /// </summary>
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool AnalyzeImage(IntPtr analyzer, IntPtr image,
           double maxDiffInPerc, double thresholdInPerc,
         ref int diffContourCount);

        /// <summary>
        /// Copies the summary into results and up to arraySize contour point counts into the
        /// caller-allocated contourSizes.
        /// </summary>
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetResults(IntPtr analyzer, ref DetectionResults results, [In, Out] int[] contourSizes, int arraySize);


        /// <summary>
        /// Writes contour number contourIndex into points, which must already be sized to that
        /// contour's point count.
        /// </summary>
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetContourPoints(IntPtr analyzer, [In, Out] Point[] points, int contourIndex);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetMaskImage(IntPtr analyzer);

        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetBackgroundImage(IntPtr analyzer, int position);

        /// <summary>
        /// Native analyzer handle; stays IntPtr.Zero until CheckImage first sees a frame whose size
        /// differs from 0x0.
        /// </summary>
        IntPtr _instance = IntPtr.Zero;

        /// <summary>
        /// Size the current native analyzer was created for; starts at 0x0.
        /// </summary>
        Size _currentImgSize = new Size();

        public event EventHandler<AnalyzerErrorArgs> ErrorEvent;

        public DiffAnalyzer()
        {
        }

        /// <summary>
        /// Releases the native analyzer and returns its success flag; the class does not implement
        /// IDisposable, so callers must call this themselves.
        /// </summary>
        public bool Dispose()
        {
            return DisposeAnalyzer(_instance);
        }

        public AnalysisResult Analyze(CVImage image, EngineSettings setting)
        {
            CheckImage(image);

            AnalysisResult result = new AnalysisResult();
            int diffContourCount = 0;
            DetectionResults detectionResults = new DetectionResults();

            result.IsErrorWhileAnalysis = AnalyzeImage(_instance, image.MatPtr,
                setting.MinDifferencePerc.Value, setting.ThresholdPerc.Value,
                ref diffContourCount);

            // Sized from the native count so GetResults can write one point count per contour; a
            // count of 0 gives an empty array and no contours.
            int[] contourSizes = new int[diffContourCount];

            GetResults(_instance, ref detectionResults, contourSizes, diffContourCount);

            List<Contour> contours = GetContours(contourSizes);

            // Contours are set only when some were found; otherwise MetaInfo keeps what its
            // constructor gave. Example: a count of 2 with sizes [4, 7] yields two Contour objects
            // of 4 and 7 points.
            if (contours.Count() > 0)
            {
                result.MetaInfo.Contours = contours;
            }
            result.IsDifferenceDetected = detectionResults.IsDiffDetected;
            result.IsFaceDetected = detectionResults.IsFaceDetected;
            result.DifferenceInPerc = detectionResults.DiffInPercent;

            return result;
        }


        /// <summary>
        /// Recreates the native analyzer when the frame size changes, e.g. from 640x480 to
        /// 1280x720, disposing the old handle first; frames of the same size reuse it.
        /// </summary>
        void CheckImage(CVImage image)
        {
            Size size = image.GetSize();
            
            if (_currentImgSize.Width != size.Width || _currentImgSize.Height != size.Height)
            {
                DisposeAnalyzer(_instance);
                _instance = CreateAnalyzer();

            }

            _currentImgSize = size;
        }

        /// <summary>
        /// For each index i, allocates contourSizes[i] points and lets native code fill them, so
        /// the sizes must come from the GetResults call of the same analysis.
        /// </summary>
        public List<Contour> GetContours(int[] contourSizes)
        {
            List<Contour> contours = new List<Contour>();
            for (int i = 0; i < contourSizes.Count(); i++)
            {
                Point[] points = new Point[contourSizes[i]];
                GetContourPoints(_instance, points, i);
                var contour = new Contour(points.ToList());
                contours.Add(contour);
            }
            return contours;
        }

        /// <summary>
        /// Forwards a native error message to ErrorEvent subscribers with a null sender; does
        /// nothing when none are attached.
        /// </summary>
        public void ExceptionCallbackMethod(String str)
        {
            if (ErrorEvent != null)
            {
                ErrorEvent(null, new AnalyzerErrorArgs(str.ToString()));
            }
        }
    }
}
