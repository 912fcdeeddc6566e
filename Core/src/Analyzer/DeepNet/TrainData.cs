/*
 * Pairs an image and a rectangle within it with a float response array.
 */
using Core.Image;
using System.Drawing;

namespace Core.Analyzer.DeepNet
{
    public class TrainData
    {
        public CVImage Image { get; set; }
        public Rectangle Roi { get; set; }
        public float[] Response { get; set; }
    }


}
