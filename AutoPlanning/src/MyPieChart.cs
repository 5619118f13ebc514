/*
 * Builds a ring chart from tagged values beside the document's geometry and captures it as an 800
 * by 800 bitmap. The constructor runs a fixed pipeline: drop non-positive values, compute shares
 * and cumulative boundaries, place the centre, build one planar brep per ring segment, add
 * percentage labels and a two-column legend, lay a background, and take the screenshot. Each stage
 * reads fields that the earlier ones fill. The MyPieSeries list passed in is changed in place:
 * entries are removed, and Ratio and Center are set.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ViewModel;
using AutoPlanning.DisplayConduit;



namespace AutoPlanning
{
    public class MyPieChart
    {
        public List<MyPieSeries> Collection { get; set; }

        private RhinoDoc Doc { get; set; }
        /// <summary>
        /// Outer and inner ring radii in model units. All geometry is built in the constructor, so
        /// changing them later does not redraw the chart.
        /// </summary>
        public double RadiusOut { get; set; } = 10;
        public double RadiusIn { get; set; } = 7;

        private Point3d Center { get; set; }
        private List<Brep> PieGeometry { get; set; }

        private List<Brep> PieDot { get; set; }
        private List<Text3d> PieText { get; set; }
        private List<Brep> BackGround { get; set; }

        public Bitmap Bitmap { get; set; }
        /// <summary>
        /// Cumulative share at the end of each series, reaching 1 for the last.
        /// </summary>
        private List<double> Parameters { get; set; }

        public MyPieChart(List<MyPieSeries> cl, RhinoDoc doc)
        {
            Collection = cl;
            Doc = doc;
            PieGeometry = new List<Brep>();
            PieDot = new List<Brep>();
            PieText = new List<Text3d>();
            BackGround = new List<Brep>();

            RemoveZero();
            CalRatio();
            CalCenter();
            DrawPieChart();
            DrawText();
            DrawBackground();
            CalScreenShot();
        }

        private void RemoveZero()
        {
            Collection.RemoveAll(pieSeries => pieSeries.Number <= 0);
        }
        /// <summary>
        /// For example, Numbers [2, 3, 5] give a total of 10, Parameters [0.2, 0.5, 1.0] and Ratios
        /// [0.2, 0.3, 0.5].
        /// </summary>
        private void CalRatio()
        {
            var paras = new List<double>();
            double totalValue = 0;
            for (int i = 0; i < Collection.Count; i++)
            {
                totalValue += Collection[i].Number;
                paras.Add(totalValue);
            }

            for (int i = 0; i < Collection.Count; i++)
            {
                paras[i] /= totalValue;
                Collection[i].Ratio = Collection[i].Number / totalValue;
            }

            Parameters = paras;
        }
        /// <summary>
        /// Unions the bounding boxes of every document object that has geometry. The chart centre
        /// is the max corner plus (20, 20, 0), so the chart sits beyond the model in +X and +Y.
        /// </summary>
        private void CalCenter()
        {
            var objTable = Doc.Objects;
            var boundingbox = BoundingBox.Empty;
            foreach (RhinoObject obj in objTable)
            {
                GeometryBase geo = obj.Geometry;
                if (geo == null) continue;
                boundingbox.Union(geo.GetBoundingBox(true));
            }
            Center = boundingbox.Max + new Point3d(20, 20, 0);
        }
        private void DrawPieChart()
        {
            var center = Center;
            var out_circle = new Circle(center, RadiusOut);
            var out_curve = out_circle.ToNurbsCurve();
            var in_circle = new Circle(center, RadiusIn);
            var in_curve = in_circle.ToNurbsCurve();

            // A single series becomes one full ring lofted between the two circles, with its label
            // at the centre.
            if (Collection.Count == 1)
            {
                var geo = Brep.CreateFromLoft(new List<Curve> { out_curve, in_curve }, Point3d.Unset, Point3d.Unset, LoftType.Normal, false);
                PieGeometry.AddRange(geo);

                Collection[0].Center = center;
                return;
            }

            var out_lines = new List<Line>();
            var paras = Parameters;
            var allpara = new List<double>();
            for (int i = 0; i < Collection.Count; i++)
            {
                var para = paras[i];
                // Each series ends at its cumulative share of the circle's length, measured from
                // the circle's start. A radial line joins the outer and inner points there.
                var outloc = out_curve.PointAtNormalizedLength(para);
                var inloc = in_curve.PointAtNormalizedLength(para);

                var curline = new Line(outloc, inloc);
                out_lines.Add(curline);

                // The outer curve parameter at this point is kept and later used to trim both
                // circles.
                out_curve.ClosestPoint(outloc, out double pa1);
                allpara.Add(pa1);
            }

            for (int i = 0; i < Collection.Count; i++)
            {
                // init
                var cutCurves = new List<Curve>();

                // border
                int last = ((i + Collection.Count - 1) % Collection.Count);
                cutCurves.Add(out_lines[last].ToNurbsCurve());
                cutCurves.Add(out_lines[i].ToNurbsCurve());

                // arc
                double a1 = allpara[last];
                double a2 = allpara[i];
                // Both circles are trimmed between the same two parameters, giving the outer and
                // inner arcs of the segment.
                var area_out = out_curve.Trim(a1, a2);
                var area_in = in_curve.Trim(a1, a2);

                cutCurves.Add(area_out);
                cutCurves.Add(area_in);

                // sum
                var join = Curve.JoinCurves(cutCurves, 0.001, false);
                // The two radial lines and two arcs are joined with 0.001 tolerance, and the first
                // joined curve becomes a planar brep. Its bounding-box centre becomes the label
                // point.
                var sum = join[0];

                Collection[i].Center = sum.GetBoundingBox(true).Center;
                PieGeometry.AddRange(Brep.CreatePlanarBreps(sum, 0.001).ToList());
            }
        }
        /// <summary>
        /// Puts each series' percentage, with two decimals, at its segment's label point. It also
        /// builds a legend below the ring, with a dot and the tag for each series, two per row.
        /// </summary>
        private void DrawText()
        {
            for (int i = 0; i < Collection.Count; i++)
            {
                double textHeight = 1;

                var series = Collection[i];
                var plane = new Plane(series.Center, Plane.WorldXY.ZAxis);
                var number = new Text3d((series.Ratio * 100).ToString("0.00") + '%', plane, textHeight);
                PieText.Add(number);


                int column = 2;
                // x_gap is the outer diameter split over two columns and truncated to int, e.g.
                // radius 10 gives 20 / 2 = 10.
                int x_gap = (int)(RadiusOut * 2) / column;

                // Series i goes to row i / 2 and column i % 2. With the default radius, series 3
                // is at row 1, column 1, with its dot centred at Center + (1, -15, 1).
                int row = i / column;
                int column_i = i % column;

                // Add small dot
                var smallCircle = new Circle(Center + new Point3d(column_i * x_gap - 9, -row * 3 - 12, 1), 0.5);
                var addCurve = smallCircle.ToNurbsCurve();
                PieDot.AddRange(Brep.CreatePlanarBreps(addCurve, 0.001).ToList());

                // The tag starts 1 unit right of its dot and half a text height lower.
                var tagplane = new Plane(Center + new Point3d(column_i * x_gap - 8, -row * 3 - 12 - textHeight / 2, 1), Plane.WorldXY.ZAxis);
                var tag = new Text3d(series.Tag.ToString(), tagplane, textHeight);
                PieText.Add(tag);
            }
        }
        /// <summary>
        /// A 40 by 40 planar square centred on Center and 1 unit below it, placing it behind the
        /// ring and the legend, which sit at Z + 1.
        /// </summary>
        private void DrawBackground()
        {
            double x = 40;
            double y = 40;
            var new_center = new Point3d(Center.X - (x / 2), Center.Y - (y / 2), Center.Z - 1);
            var rect = new Rectangle3d(new Plane(new_center, Plane.WorldXY.ZAxis), x, y);
            var rec = rect.ToNurbsCurve();
            BackGround.AddRange(Brep.CreatePlanarBreps(rec, 0.001).ToList());
        }
        /// <summary>
        /// The pie conduit is on only while a hidden view of the chart geometry is captured at 800
        /// by 800 pixels; afterwards the conduit is switched off and the view is closed.
        /// </summary>
        private void CalScreenShot()
        {
            var pieChart = PieGeometry;
            var pieDot = PieDot;
            var background = BackGround;
            var pieText = PieText;
            var pcdc = new PieChartDisplayConduit(pieChart, pieDot, background, pieText);
            pcdc.Enabled = true;

            var hidView = MyCommand.HiddenView(pieChart, pieDot, pieText);
            var bitmap = MyCommand.TakeHiddenScreenshot(hidView, 800, 800);

            Bitmap = bitmap;
            pcdc.Enabled = false;
            hidView.Close();
        }
    }
}
