using System;
using System.Windows.Media.Media3D;

namespace MainView.Helper
{
    public static class Transformations
    {
        /// <summary>
        /// Rotates about an axis parallel to Y through centerPoint, with angle in degrees. Example:
        /// (1,0,0) about the origin by 90 gives about (0,0,1).
        /// </summary>
        public static Point3D RotatePoint3D(Point3D pointToRotate, Point3D centerPoint, double angle)
        {
            var angleInRadians = angle * (Math.PI / 180.0);
            var cosTheta = Math.Cos(angleInRadians);
            var sinTheta = Math.Sin(angleInRadians);

            // Rotate the point around the center point
            var newX = (cosTheta * (pointToRotate.X - centerPoint.X)) - (sinTheta * (pointToRotate.Z - centerPoint.Z)) + centerPoint.X;
            var newZ = (sinTheta * (pointToRotate.X - centerPoint.X)) + (cosTheta * (pointToRotate.Z - centerPoint.Z)) + centerPoint.Z;

            // Set the Y value to remain the same as the original point
            var newY = pointToRotate.Y;

            // Create a new Point3D with the updated values
            return new Point3D(newX, newY, newZ);
        }
    }
}
