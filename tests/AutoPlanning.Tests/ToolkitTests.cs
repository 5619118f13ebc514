/*
 * Checks the MyToolkit geometry helpers on small shapes whose results can be worked by hand:
 * hulls, minimum boxes, polygon tests, sunlight directions, the vector text form, city lookup and
 * 3D point-line distances. Square builds a closed five-point square from its lower-left corner.
 * The city test changes the thread culture and sets it back at its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyToolkit;
using Rhino.Geometry;
using Xunit;

namespace AutoPlanning.Tests
{
    public class ToolkitTests
    {
        private static Polyline Square(double size, double x = 0, double y = 0)
        {
            return new Polyline(new[] { new Point3d(x, y, 0), new Point3d(x + size, y, 0), new Point3d(x + size, y + size, 0), new Point3d(x, y + size, 0), new Point3d(x, y, 0) });
        }

        [Fact]
        public void ConvexHullDropsInnerPointsAndCloses()
        {
            var points = new List<Point3d> { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(2, 1, 0), new Point3d(4, 4, 0), new Point3d(0, 4, 0), new Point3d(1, 2, 0) };
            Polyline hull = Geometry_2D.GetConvexHull(points);
            // The four corners plus the repeated first make five points. (2,1) and (1,2) lie
            // inside and are dropped, leaving the 4 by 4 square of area 16.
            Assert.Equal(5, hull.Count);
            Assert.True(hull.IsClosed);
            Assert.DoesNotContain(new Point3d(2, 1, 0), hull);
            Assert.Equal(16, AreaMassProperties.Compute(hull.ToNurbsCurve()).Area, 6);
        }

        [Fact]
        public void MiniBoundingBoxOfARotatedRectangleIsTheRectangle()
        {
            var rect = new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(6, 0, 0), new Point3d(6, 2, 0), new Point3d(0, 2, 0), new Point3d(0, 0, 0) });
            rect.Transform(Transform.Rotation(Math.PI / 6, Vector3d.ZAxis, Point3d.Origin));
            // The turned 6 by 2 rectangle's minimum box is its own outline, area 12. An
            // axis-aligned box would be about 6.2 by 4.7, or 29.3.
            Polyline box = Geometry_2D.MiniBoundingBox(rect);
            Assert.Equal(12, AreaMassProperties.Compute(box.ToNurbsCurve()).Area, 3);

            // A triangle whose shortest box lies along its long edge, turned to 30 degrees.
            var triangle = new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(3, 1, 0), new Point3d(0, 0, 0) });
            triangle.Transform(Transform.Rotation(Math.PI / 6, Vector3d.ZAxis, Point3d.Origin));
            box = Geometry_2D.MiniBoundingBox(triangle);
            // The triangle's area is 5 (base 10, height 1). The box along its long edge is 10 by
            // 1, area 10.
            Assert.Equal(10, AreaMassProperties.Compute(box.ToNurbsCurve()).Area, 3);
            Assert.Equal(5, box.Count);
        }

        [Fact]
        public void SunIsInTheSouthAtNoonAndLowInWinter()
        {
            List<Vector3d> lights = Sunlight.GetLights(2024, "大寒日", "上海市", "上海", out double offsetAngle);
            // Eight effective hours, a direction for each half hour.
            Assert.Equal(16, lights.Count);
            // Shanghai's longitude 121.47 lies 1.47 degrees east of 120, the expected offset.
            Assert.Equal(121.47 - 120.0, offsetAngle, 6);
            // Light falls from the sun: north at noon, west in the morning, east in the afternoon.
            Vector3d noon = lights[7] + lights[8];
            Assert.True(noon.Y > 0 && Math.Abs(noon.X) < 1e-9);
            // The vectors point down from the sun, so the sun's altitude is the arcsine of -Z.
            double altitude = Math.Asin(-lights[7].Z) * 180 / Math.PI;
            Assert.InRange(altitude, 30, 40);
            Assert.True(lights[0].X < 0 && lights[15].X > 0);
        }

        [Fact]
        public void VectorWrittenAsTextReadsBack()
        {
            var vector = new MyVector(1.5, -2.25, 3);
            // The explicit cast from string parses the text ToString writes, and each component
            // must come back exactly.
            MyVector back = (MyVector)vector.ToString();
            Assert.Equal(vector.DeltaX, back.DeltaX);
            Assert.Equal(vector.DeltaY, back.DeltaY);
            Assert.Equal(vector.DeltaZ, back.DeltaZ);
        }

        [Fact]
        public void CityIsFoundWithItsCoordinates()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE the decimal separator is a comma, so this checks that the coordinates
            // parse the same whatever the thread culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            Root root = DataProcess.DeserializeJsonFile();
            // A city looked up under the wrong province is expected to give null.
            Assert.Null(DataProcess.GetCity(root, "上海市", "北京"));
            DataProcess.GetLocation("浙江省", "杭州", out double latitude, out double longitude);
            Assert.Equal(30.27, latitude, 6);
            Assert.Equal(120.16, longitude, 6);
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        }
        [Fact]
        public void PolygonsMeetWhenEdgesCrossOrOneHoldsTheOther()
        {
            // The first pair overlaps at a corner. In the second pair one square holds the other,
            // so no edges cross and containment must decide. The third pair is 3 apart on each
            // axis.
            Assert.True(Intersection_Toolkit.PolygonPolygonIntersect(Square(4), Square(4, 3, 3)));
            Assert.True(Intersection_Toolkit.PolygonPolygonIntersect(Square(10), Square(2, 4, 4)));
            Assert.False(Intersection_Toolkit.PolygonPolygonIntersect(Square(2), Square(2, 5, 5)));
            Assert.True(Intersection_Toolkit.PointInPolygon(new Point3d(1, 1, 0), Square(2)));
            // Parallel horizontal segments one unit apart never meet.
            Assert.False(Intersection_Toolkit.LineLineIntersect(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(1, 1, 0)));
        }

        [Fact]
        public void ConcaveHullRunsThroughTheInputPoints()
        {
            var points = new List<Point3d> { new Point3d(0, 0, 0), new Point3d(6, 0, 0), new Point3d(6, 2, 0), new Point3d(2, 2, 0), new Point3d(2, 6, 0), new Point3d(0, 6, 0) };
            Polyline hull = Geometry_2D.GetConcaveHull(points);
            Assert.True(hull.IsClosed);
            Assert.All(hull, p => Assert.Contains(p, points));
            // Every triangle is within the concavity, so the outline is the convex one.
            Assert.Equal(6, hull.Count);
            // The convex outline drops (2,2), so its area is 28 against the L shape's 20. Abs
            // accepts either winding.
            Assert.Equal(28, Math.Abs(AreaMassProperties.Compute(hull.ToNurbsCurve()).Area), 6);
        }

        [Fact]
        public void PointsAndLinesMeasureInThreeDimensions()
        {
            var line = new MyLine(new MyPoint(0, 0, 0), new MyPoint(4, 0, 0));
            line.To = new MyPoint(0, 0, 6);
            // Setting To makes the segment run from the origin up the Z axis to (0,0,6), so its
            // midpoint is (0,0,3).
            Assert.Equal(3, line.MidPoint.Z);
            Assert.Equal(0, line.MidPoint.X);
            // (4,0,3) lies 4 from the segment beside it. (3,0,10) is past the end, so its distance
            // is to (0,0,6): √(9+16) = 5.
            Assert.Equal(4, new MyPoint(4, 0, 3).ToSegmentDistance(line));
            Assert.Equal(5, new MyPoint(3, 0, 10).ToSegmentDistance(line));
            // The points are 5 apart in Z, so the tolerance check is expected to count Z.
            Assert.False(new MyPoint(1, 1, 0).EqualWithinTolerance(new MyPoint(1, 1, 5), 0.01));
        }
    }
}
