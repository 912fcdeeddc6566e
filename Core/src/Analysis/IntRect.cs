/*
 * Integer rectangle with its origin at X, Y and given Width, Height.
 */
namespace Core.Analysis
{
    public struct IntRect
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
    }
}
