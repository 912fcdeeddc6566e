/*
 * Trains a DeepNetwork on a synthetic gray image whose top half is bright noise and bottom half
 * dark noise, after storing two tag categories, "bright" and "dark", in the software database
 * under the settings folder. Training alternates random square regions from each half and keeps
 * the error of the last step. Fixed regions in each half must then score above 0.9 for their
 * category. A second network loaded afterwards must give exactly the same output as the trained
 * one.
 */
using Core.Analyzer.DeepNet;
using Core.CoreInterface;
using Core.Image;
using Core.NeuralControl.Extensions;
using DataBase.SoftwareDataBase;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace Tests.Core
{
    [TestClass]
    public class DeepNetworkTests
    {
        // CoreStatic's settings folder is a temporary one (CoreJobsTests.UseTemporaryApplicationData).
        [TestMethod]
        public void TrainedNetworkSeparatesBrightFromDarkAndLoadsBack()
        {
            // The test looks both categories up by name after LoadNetwork, so it does not depend
            // on the order of network.Categories.
            var annTags = new AnnTagsStorage(new SoftwareDataBase(CoreStatic.SettingsFolder).AnnTagsTable);
            annTags.AddUpdateEntry(0, "bright", "");
            annTags.AddUpdateEntry(1, "dark", "");

            // 128 x 64 gray image: bright noise above, dark noise below.
            var random = new Random(1);
            string file = Path.Combine(CoreStatic.SettingsFolder, "regions.pgm");
            // The first 128 * 32 bytes are rows 0 to 31, with values 160 to 255. The rest are rows
            // 32 to 63, with values 0 to 95. Random(1) makes the image the same on every run.
            byte[] pixels = Enumerable.Range(0, 128 * 64).Select(i => (byte)(i < 128 * 32 ? random.Next(160, 256) : random.Next(0, 96))).ToArray();
            // A binary PGM header (P5, 128 by 64, maximum value 255) followed by one raw byte per
            // pixel.
            File.WriteAllBytes(file, Encoding.ASCII.GetBytes("P5\n128 64\n255\n").Concat(pixels).ToArray());

            using (var image = new CVImage(file))
            {
                var network = new DeepNetwork();
                network.LoadNetwork(1);
                int bright = network.Categories.IndexOf("bright");
                int dark = network.Categories.IndexOf("dark");

                double error = 0.0;
                for (int step = 0; step < 100; step++)
                {
                    int half = step % 2;
                    int size = random.Next(8, 25);
                    // Even steps sample the top half and odd steps the bottom half, and the square
                    // always stays inside its half. For example, half 1 with size 24 gives y = 32
                    // + 0..8, so the bottom edge is at most row 63.
                    var roi = new Rectangle(random.Next(0, 128 - size), half * 32 + random.Next(0, 33 - size), size, size);
                    error = network.Train(image, roi, ResponseConverter.ToResponse(half == 0 ? bright : dark, network.Categories.Count));
                }
                Assert.IsTrue(error < 0.1, "error " + error);

                // Rows 4 to 23 lie wholly in the bright half and rows 40 to 59 wholly in the dark
                // half.
                float[] brightResponse = network.Predict(image, new Rectangle(50, 4, 20, 20));
                float[] darkResponse = network.Predict(image, new Rectangle(20, 40, 20, 20));
                Assert.IsTrue(brightResponse[bright] > 0.9 && darkResponse[dark] > 0.9);

                var loaded = new DeepNetwork();
                loaded.LoadNetwork(1);
                // An exact element-by-element comparison, so the reloaded weights must reproduce
                // the trained output bit for bit.
                CollectionAssert.AreEqual(brightResponse, loaded.Predict(image, new Rectangle(50, 4, 20, 20)));
            }
        }
    }
}
