using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace MyToolkit
{
    /// <summary>
    /// Sun directions for the sunlight analysis: on the reference day, over its effective hours
    /// in true solar time, one direction for each half hour (at its middle), from the sun towards
    /// a point on the ground. X is east, Y north and Z up.
    /// </summary>
    public class Sunlight
    {
        /// <summary>
        /// The named reference days of the sunlight code, with their date and effective hours:
        /// 大寒日 from 8 to 16 o'clock and 冬至日 from 9 to 15 o'clock.
        /// </summary>
        private static readonly Dictionary<string, (int Month, int Day, int StartHour, int EndHour)> ReferenceDays =
            new Dictionary<string, (int, int, int, int)>
            {
                { "大寒日", (1, 20, 8, 16) },
                { "冬至日", (12, 22, 9, 15) },
            };

        /// <summary>Beijing time runs on the meridian of 120 degrees east.</summary>
        private const double StandardMeridian = 120.0;

        /// <summary>
        /// The light directions of the reference day at the city's position, each pointing from the
        /// sun to the ground, as the sunlight checks read them. offsetAngle is how
        /// far the city lies east of the standard meridian, in degrees (15 degrees an hour), so
        /// a true solar hour falls offsetAngle / 15 hours before the same clock hour.
        /// </summary>
        public static List<Vector3d> GetLights(int referenceYear, string referenceDay, string province, string city, out double offsetAngle)
        {
            DataProcess.GetLocation(province, city, out double latitude, out double longitude);
            offsetAngle = longitude - StandardMeridian;

            var day = ReferenceDays[referenceDay];
            int dayOfYear = new DateTime(referenceYear, day.Month, day.Day).DayOfYear;
            // Cooper's formula for the sun's declination on that day.
            double declination = ToRadians(23.45 * Math.Sin(ToRadians(360.0 * (284 + dayOfYear) / 365.0)));
            double phi = ToRadians(latitude);

            var lights = new List<Vector3d>();
            for (double hour = day.StartHour + 0.25; hour < day.EndHour; hour += 0.5)
            {
                double omega = ToRadians(15.0 * (hour - 12.0));
                double east = -Math.Cos(declination) * Math.Sin(omega);
                double north = Math.Sin(declination) * Math.Cos(phi) - Math.Cos(declination) * Math.Sin(phi) * Math.Cos(omega);
                double up = Math.Sin(declination) * Math.Sin(phi) + Math.Cos(declination) * Math.Cos(phi) * Math.Cos(omega);
                var light = new Vector3d(-east, -north, -up);
                light.Unitize();
                lights.Add(light);
            }
            return lights;
        }

        /// <summary>
        /// The angle between two vectors in radians, from 0 to pi.
        /// </summary>
        public static double VectorVectorAngle(Vector3d vector1, Vector3d vector2)
        {
            double cos = (vector1 * vector2) / (vector1.Length * vector2.Length);
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
