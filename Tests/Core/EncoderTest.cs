/*
 * Times image encoding and decoding: it loads one image from a fixed path, encodes it ten times
 * with ImageEncoder, then decodes each result, writing elapsed milliseconds to standard error. It
 * checks no results, so it passes unless a call throws.
 */
using Core.Image;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Core.Image
{
    [TestClass]
    public class EncoderTest
    {
        TestContext testContextInstance;
        /// <summary>
        /// Set by the MSTest framework before the test runs.
        /// </summary>
        public TestContext TestContext
        {
            get { return testContextInstance; }
            set { testContextInstance = value; }
        }

        [TestMethod]
        [TestCategory("Windows")]
        public void EncodeImageTest()
        {
            CVImage e = new CVImage("e:\\img.JPG");
            bool x = false;
            List<IntPtr> encodedImages = new List<IntPtr>();
            for (int i = 0; i < 10; i++)
            {
                Stopwatch stopwatch05 = Stopwatch.StartNew();
                var ptr = ImageEncoder.EncodeImage(e.MatPtr, 10, ref x);
                var ms = stopwatch05.ElapsedMilliseconds;
                Console.Error.WriteLine("convert: " + i + "elapsed ms: " + ms);
                encodedImages.Add(ptr);
            }
            // Decodes the pointers in encoding order, timing each one separately.
            foreach (var ptr in encodedImages)
            {
                Stopwatch stopwatch05 = Stopwatch.StartNew();
                ImageEncoder.DecodeImage(ptr, ref x);
                var ms = stopwatch05.ElapsedMilliseconds;
                Console.Error.WriteLine("decode elapsed ms: " + ms);
            }


        }
    }
}
