/*
 * Holds one chart entry, a tag and its value, plus the Ratio and Center that MyPieChart fills in
 * while building the chart.
 */
using Rhino.Geometry;

namespace AutoPlanning
{
    public class MyPieSeries
    {
        public string Tag { get; set; }
        public double Number { get; set; }
        public double Ratio { get; set; }
        public Point3d Center { get; set; }

        public MyPieSeries(string tag, double number)
        {
            Tag = tag;
            Number = number;
        }
    }
}
