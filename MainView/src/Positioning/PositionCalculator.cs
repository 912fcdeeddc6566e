using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace MainView.Positioning
{
    /// <summary>
    /// Start positions of 3D tiles: count points evenly spread on a ring of radius width around the Z axis,
    /// the first at z = height, each next one depth / count further along Z.
    /// </summary>
    internal static class PositionCalculator
    {
        /// <summary>
        /// Count 4 with width 40 gives X/Y points (40,0), (0,40), (-40,0) and (0,-40). Count 0
        /// gives an empty list.
        /// </summary>
        public static List<Point3D> Generate(int count, double width, double depth, double height)
        {
            List<Point3D> positions = new List<Point3D>();
            for (int i = 0; i < count; i++)
            {
                double angle = 2 * Math.PI * i / count;
                positions.Add(new Point3D(width * Math.Cos(angle), width * Math.Sin(angle), height + depth * i / count));
            }
            return positions;
        }
    }
}
