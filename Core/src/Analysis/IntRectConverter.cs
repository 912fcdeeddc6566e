/*
 * Converts an IntRect array into a List of Rectangle, copying X, Y, Width and Height in order; an
 * empty array yields an empty list.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Core.Analysis
{
    public class IntRectConverter
    {
        public static List<Rectangle> IntRectArrayToList(IntRect[] intRects)
        {
             List<Rectangle> rects = new List<Rectangle>();

            foreach(var intRect in intRects)
            {
                rects.Add(new Rectangle(intRect.X, intRect.Y, intRect.Width, intRect.Height));
            }

            return rects;
        }
    }
}
