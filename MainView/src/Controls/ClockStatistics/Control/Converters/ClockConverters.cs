/*
 * Converts between times, dial angles and screen points for a 12-hour dial whose zero is at the
 * top.
 */
using System;
using System.Windows;

namespace MainView.Controls.ClockStatistics.Control.Converters
{
    public static class ClockConverters
    {
        public static TimeSpan AngleToTime(double angle)
        {
            // One subtraction folds angles up to 720 into 0–360; each degree is 120 seconds, so 90
            // gives 3 hours.
            angle = angle > 360 ? angle - 360 : angle;
            return TimeSpan.FromSeconds(angle * 12 * 60 * 60 / 360);
        }

        public static double TimeToAngleRad(DateTime time)
        {
            int hour = time.Hour;
            int minute = time.Minute;
            int second = time.Second;

            //Convert to a 12 hour clock
            if (hour > 12) hour -= 12;

            int timeSeconds = second + (minute * 60) + (hour * (60 * 60));

            double hoursDivisor = 12 * 60 * 60;
            double currentAngle = 360.0 * timeSeconds / hoursDivisor; //To get current angle

            // Subtracting 90 degrees puts 0 hours at the top in screen coordinates, where Y grows
            // downward; 3:00 gives 0 radians.
            double rad = Math.PI / 180 * (currentAngle - 90);
            return rad;
        }

        public static double GetAngleBetweenPoints(Point pt1, Point pt2)
        {
            double deltaX = pt2.X - pt1.X;
            // Angle of the vector from pt1 to pt2 in degrees, moved from (−180, 180] into [0,
            // 360).
            double radAngle = (Math.Atan2(pt2.Y - pt1.Y, deltaX)) * (180 / Math.PI);

            if (radAngle < 0.0)
                radAngle += 360.0;

            return radAngle;
        }
    }
}
