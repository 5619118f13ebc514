/*
 * Exercises the planning types: floor area, bound mirroring and parsing, facade direction,
 * building-count partitions, site axes, height totals, plane JSON, the pie chart and DXF output.
 * Rectangle builds closed outlines, and Profile assembles a fixed building from them with one
 * shaft, one half-area zone and one zero-area zone. Both helpers are internal so that StorageTests
 * can reuse them. Private members are reached by reflection, so renaming them breaks these tests
 * at run time, not at compile time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AutoPlanning.Bound;
using AutoPlanning.Database;
using Newtonsoft.Json;
using Rhino.Geometry;
using ViewModel;
using Xunit;

namespace AutoPlanning.Tests
{
    public class PlanningTests
    {
        internal static Polyline Rectangle(double x0, double y0, double x1, double y1)
        {
            // The first corner is repeated as the last point so the polyline is closed, with five
            // points. The corners run counter-clockwise when x0 < x1 and y0 < y1.
            return new Polyline(new[] { new Point3d(x0, y0, 0), new Point3d(x1, y0, 0), new Point3d(x1, y1, 0), new Point3d(x0, y1, 0), new Point3d(x0, y0, 0) });
        }

        internal static BuildingProfile Profile()
        {
            var profile = new BuildingProfile();
            // The outline is 30 by 12, or 360. The shaft is 2 by 1, the half-area zone 4 by 2 and
            // the zero-area zone 3 by 1. The floor-area and storage tests depend on these sizes.
            profile.SetProfile(Rectangle(0, 0, 30, 12));
            profile.SetAirshaft(new List<Airshaft> { new Airshaft(Rectangle(12, 2, 14, 3), new Vector3d(12, 2, 0)) });
            profile.SetHalfArea(new List<HalfAreaBound> { new HalfAreaBound(Rectangle(0, 0, 4, 2), new Vector3d(0, 0, 0)) });
            profile.SetZeroArea(new List<ZeroAreaBound> { new ZeroAreaBound(Rectangle(20, 0, 23, 1), new Vector3d(20, 0, 0)) });
            return profile;
        }

        [Fact]
        public void FloorAreaLosesTheShaftsAndZonesByTheirFactors()
        {
            // The prototype's constructor goes on to the window's view model, so the area rule is
            // run on its own.
            var prototype = new BuildingPrototype { BuildingProfile = Profile(), UnitsOneFloor = new List<MyUnit>() };
            // The private method takes no arguments and leaves its result in SingleArea, which is
            // compared to six decimal places.
            typeof(BuildingPrototype).GetMethod("CalSingleArea", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(prototype, null);
            // 360 less the whole 2 of the shaft, half of the 8 of the half-area zone and the 3 of
            // the zero-area zone.
            Assert.Equal(351, prototype.SingleArea, 6);
        }

        [Fact]
        public void AirshaftMirrorsAcrossTheBuildingAndKeepsItsArea()
        {
            var shaft = new Airshaft(Rectangle(12, 2, 14, 3), new Vector3d(12, 2, 0));
            // Mirroring about the building's Y axis negates X. The outline at 12..14 moves to
            // -14..-12 and the offset (12,2) becomes (-12,2), while the area stays 2.
            shaft.MirrorInBuilding();
            Assert.Equal(2, shaft.Area, 6);
            Assert.All(shaft.Profile, p => Assert.InRange(p.X, -14, -12));
            Assert.Equal(new Vector3d(-12, 2, 0), shaft.BuildingBaseOffsetVector);
            // The copy constructor is expected to keep the mirrored outline, not the one the shaft
            // was built with.
            Assert.Equal(shaft.Profile.ToArray(), new Airshaft(shaft).Profile.ToArray());

            // An outline that is not closed has no area.
            var open = new Polyline(Rectangle(12, 2, 14, 3).Take(4));
            // Taking four points stops at the fourth corner without repeating the first, so the
            // outline is open and its area is expected to be 0 rather than 2.
            Assert.Equal(0, new Airshaft(open, new Vector3d(12, 2, 0)).Area);
        }

        [Fact]
        public void StoredAirshaftParsesBackWithItsIdAndOutline()
        {
            var shaft = new Airshaft(Rectangle(12, 2, 14, 3), new Vector3d(12, 2, 0));
            // The row holds the stored forms: the id, the outline as indented JSON and the offset
            // as the vector's text.
            var row = new Dictionary<string, object>
            {
                { "guid", shaft.ID },
                { "profile", JsonConvert.SerializeObject(shaft.Profile, Formatting.Indented) },
                { "buildingbase_offset_vector", shaft.BuildingBaseOffsetVector.ToString() },
            };
            // ParseAreaBound is generic, so it is closed over Airshaft before it is invoked.
            var parse = typeof(Reader).GetMethod("ParseAreaBound", BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(typeof(Airshaft));
            var back = (Airshaft)parse.Invoke(new Reader(), new object[] { row });
            Assert.Equal(shaft.ID, back.ID);
            Assert.Equal(shaft.Profile.ToArray(), back.Profile.ToArray());
            // A factor of 1 agrees with the floor-area test, where the whole 2 of the shaft is
            // deducted.
            Assert.Equal(1.0, back.AreaFactor);
        }

        [Fact]
        public void MainFacadeFacesAwayFromTheBuilding()
        {
            // The box round a south facade, its offset taken from the building's origin.
            var box = Rectangle(0, -1, 30, 0);
            // The offset is (0,-1) less (15,6), or (-15,-7), which places the facade south of the
            // building's origin. On the world plane the direction is therefore expected to be -Y.
            var bound = new MainFacadeControlBound(box, box[0] - new Point3d(15, 6, 0));
            Vector3d direction = bound.GetOffsetDirection(Plane.WorldXY);
            Assert.Equal(-1, direction.Y, 9);
            // This plane's X axis is world Y and its Y axis is world -X. The local -Y that faced
            // south therefore maps to world +X.
            Vector3d turned = bound.GetOffsetDirection(new Plane(Point3d.Origin, Vector3d.YAxis, -Vector3d.XAxis));
            Assert.Equal(1, turned.X, 9);
        }

        [Fact]
        public void BuildingCountsSplitIntoUniquePartitions()
        {
            var a = new PreBuildingType("A", new List<int> { 4 }, new List<double> { 100 }, 10, 10);
            var b = new PreBuildingType("B", new List<int> { 4 }, new List<double> { 100 }, 10, 10);
            var calculator = new PreCalculator(new List<double> { 100 }, new List<double> { 1 }, new List<PreBuildingType> { a, b });
            calculator.ResiArea = 4 * 400 * 10;
            calculator.SetCombination(new List<PreBuildingType> { a, b });
            calculator.CalBNumRange();
            // Partitions are built from the range CalBNumRange finds, so the three calls run in
            // this order.
            calculator.CalBNumPartition();
            // Four buildings of two types: 1+3, 3+1 and 2+2, the last once although two
            // permutations give it.
            Assert.Equal(3, calculator.BNumPartitionSet.Count);
            // xUnit compares lists by their elements, so {2,2} and {3,1} are found as values.
            // {1,3} is the third entry.
            Assert.Contains(new List<int> { 2, 2 }, calculator.BNumPartitionSet);
            Assert.Contains(new List<int> { 3, 1 }, calculator.BNumPartitionSet);
        }

        [Fact]
        public void SiteAxesFollowTheSideNearerEastWest()
        {
            var site = Rectangle(0, 0, 40, 10);
            // Turned 30 degrees, the 40 by 10 site's long side is still nearer east-west. The long
            // axis follows it and the short axis points to the north side.
            site.Transform(Transform.Rotation(Math.PI / 6, Vector3d.ZAxis, Point3d.Origin));
            Solver.CurveAxisDirection(site.ToNurbsCurve(), out Vector3d shortAxis, out Vector3d longAxis);
            Assert.True(Math.Abs(Vector3d.VectorAngle(longAxis, new Vector3d(Math.Cos(Math.PI / 6), Math.Sin(Math.PI / 6), 0))) < 0.2);
            Assert.True(shortAxis.Y > 0 && Math.Abs(shortAxis * longAxis) < 0.2);
            Assert.Equal(new List<int> { 0, 0, 0 }, Solver.PickAngleRange(9));

            // Turned to 60 degrees, the short side is the one nearer world X.
            site.Transform(Transform.Rotation(Math.PI / 6, Vector3d.ZAxis, Point3d.Origin));
            // At 60 degrees the short side is nearer world X, so the long axis is expected along
            // (cos 30°, -sin 30°).
            Solver.CurveAxisDirection(site.ToNurbsCurve(), out shortAxis, out longAxis);
            Assert.True(Math.Abs(Vector3d.VectorAngle(longAxis, new Vector3d(Math.Cos(Math.PI / 6), -Math.Sin(Math.PI / 6), 0))) < 0.2);

            // A U-shaped site open to the north: its centroid lies in the notch, where rays north miss.
            var u = new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(30, 0, 0), new Point3d(30, 30, 0), new Point3d(20, 30, 0), new Point3d(20, 10, 0), new Point3d(10, 10, 0), new Point3d(10, 30, 0), new Point3d(0, 30, 0), new Point3d(0, 0, 0) });
            // Before the move the U's centroid is near (15, 13.6), inside the notch between x = 10
            // and x = 20. The move to (1015, 1013.6) keeps the check from relying on the origin.
            u.Transform(Transform.Translation(new Vector3d(1000, 1000, 0)));
            Solver.CurveAxisDirection(u.ToNurbsCurve(), out shortAxis, out longAxis);
            Assert.Equal(1, longAxis.X, 6);
            Assert.Equal(1, shortAxis.Y, 6);
        }

        [Fact]
        public void CancelledPicksLeaveTheSiteAsItWas()
        {
            // With nothing selected, each pick is expected to end without input and leave the
            // site's red line unset.
            Rhino.RhinoDoc.ActiveDoc.Objects.UnselectAll();
            MyCommand.GetRedLine();
            MyCommand.GetMultiSetback();
            MyCommand.GetHighriseSetback();
            MyCommand.GetViewCurve();
            Assert.Null(MySiteManager.Instance.MysiteObj.SiteRedline);
        }

        [Fact]
        public void HeightCountsTheRoofOnceAndAviationWhenSet()
        {
            var height = new Height(10, 4.5, 3);
            Assert.Equal(31.9, height.totalHeight, 6);
            height.isAviation = true;
            height.siteHeight = 2;
            // With aviation set, the site height 2 and a further 5 + 10 are added to the 31.9,
            // giving 48.9 in all.
            Assert.Equal(31.9 + 2 + 5 + 10, height.totalHeight, 6);
        }

        [Fact]
        public void PlaneWrittenAsJsonReadsBack()
        {
            // PlaneConverter is not public, so it is created through Activator with nonPublic
            // true. The same instance is used for writing and reading.
            var converter = (JsonConverter)Activator.CreateInstance(typeof(Reader).Assembly.GetType("AutoPlanning.JConverter.PlaneConverter"), true);
            var plane = new Plane(new Point3d(1, 2, 3), Vector3d.YAxis, -Vector3d.XAxis);
            Plane back = JsonConvert.DeserializeObject<Plane>(JsonConvert.SerializeObject(plane, converter), converter);
            Assert.Equal(plane.Origin, back.Origin);
            Assert.Equal(plane.XAxis, back.XAxis);
            Assert.Equal(plane.YAxis, back.YAxis);
        }

        [Fact]
        public void PieChartHoleIsItsFractionOfThePie()
        {
            Assembly planning = typeof(Reader).Assembly;
            Type dataType = planning.GetType("AutoPlanning.PieChart.PieData");
            // PieData is not public, so a List of it is built through reflection for the chart's
            // constructor.
            var datas = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(dataType));
            for (int i = 0; i < 5; i++)
                datas.Add(Activator.CreateInstance(dataType, "户型" + i, 10));
            // The chart's constructor is looked up with non-public binding flags as well.
            object chart = Activator.CreateInstance(planning.GetType("AutoPlanning.PieChart.PieChartBitmap"), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { datas }, null);
            var bitmap = (System.Drawing.Bitmap)chart.GetType().GetProperty("Bitmap").GetValue(chart);
            // The hole is 0.3 of the 280 px pie, so halfway out from the centre is still pie.
            Assert.Equal(System.Drawing.Color.White.ToArgb(), bitmap.GetPixel(150, 150).ToArgb());
            // The pie's radius is 140 px, so 70 px to the right of the centre at (150,150) is
            // expected to be slice colour, not white.
            Assert.NotEqual(System.Drawing.Color.White.ToArgb(), bitmap.GetPixel(150 + 70, 150).ToArgb());
        }
        [Fact]
        public void OutlinesAreWrittenAsClosedPolylinesOfADxfFile()
        {
            var baker = new DxfBaker(polylines: new List<Polyline> { Rectangle(0, 0, 30, 12) }) { Document = new netDxf.DxfDocument() };
            // WritePolyline is private and takes the document and the polyline list. The file is
            // then saved to a temporary path and read back as trimmed lines.
            typeof(DxfBaker).GetMethod("WritePolyline", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(baker, new object[] { baker.Document, baker.Polylines });
            string file = System.IO.Path.GetTempFileName();
            baker.Document.Save(file);
            string[] lines = System.IO.File.ReadAllLines(file).Select(l => l.Trim()).ToArray();
            // The first entity after the ENTITIES marker is expected to be a POLYLINE: group code
            // 0 followed by its type.
            Assert.Equal(new[] { "0", "POLYLINE" }, lines.SkipWhile(l => l != "ENTITIES").Skip(1).Take(2));
            // Five VERTEX records match the rectangle's five points, the repeated closing corner
            // included.
            Assert.Equal(5, lines.Count(l => l == "VERTEX"));
            Assert.Equal("EOF", lines.Last());
            // The width 30 is expected to appear as a coordinate value somewhere in the file.
            Assert.Contains("30", lines);
        }
    }
}
