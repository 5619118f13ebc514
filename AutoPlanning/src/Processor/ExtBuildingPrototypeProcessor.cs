/*
 * Holds an external data string and building parts read from it: units, airshafts and an outer
 * outline as a Rhino polyline. InitTestData builds sample point lists in the XY plane at z = 0 for
 * a stepped outer outline, an airshaft, three unit rectangles and a building footprint, and these
 * stay local to that method. The three classes after it have no members beyond empty constructors.
 */
using AutoPlanning.Bound;
using Rhino.Geometry;
using System.Collections.Generic;
using ViewModel;

namespace AutoPlanning.Processor
{
    // Builds external building prototype, from the external rhinoscript's input.
    internal class ExtBuildingPrototypeProcessor
    {
        public string ExternalData { get; set; }
        /// <summary>
        /// The setters are private, so only this class can assign these parts; nothing in it does,
        /// so they read as null after construction.
        /// </summary>
        public List<MyUnit> Units { get; private set; }
        public List<Airshaft> Airshafts { get; private set; }
        public Rhino.Geometry.Polyline OutProfile { get; private set; }

        // Test data
        public string TestData { get; private set; }

        public ExtBuildingPrototypeProcessor() { }
        private void DataProcess()
        {
        }

        private void InitTestData()
        { 
        
            // Init external profile.
            Point3d origin1 = new Point3d(0, 4, 0);
            Point3d point2 = new Point3d(8, 4, 0);
            Point3d point3 = new Point3d(8, 6, 0);
            Point3d point4 = new Point3d(16, 6, 0);
            Point3d point5 = new Point3d(16, -5, 0);
            Point3d point6 = new Point3d(0, -5, 0);

            List<Point3d> unit1 = new List<Point3d>() { origin1, point2, point3, point4, point5, point6 };

            // Init airshaft - method 1.
            Point3d pointA = new Point3d(12, 2, 0);
            Point3d pointB = new Point3d(14, 2, 0);
            Point3d pointC = new Point3d(14, 3, 0);
            Point3d pointD = new Point3d(12, 3, 0);

            List<Point3d> Airshaft1 = new List<Point3d>() { pointA, pointB, pointC, pointD };

            // Init unit1
            Point3d pointE = Point3d.Origin;
            Point3d pointF = new Point3d(10, 0, 0);
            Point3d pointG = new Point3d(10, -5, 0);
            Point3d pointH = new Point3d(0, -5, 0);
            List<Point3d> unit11 = new List<Point3d>() { pointE, pointF, pointG, pointH };

            // add building footprints from layer init

            Point3d point1building = new Point3d(10, -5, 0);
            Point3d point2building = new Point3d(16, -5, 0);
            Point3d point3building = new Point3d(16, 0, 0);
            Point3d point4building = new Point3d(10, 0, 0);

            List<Point3d> building = new List<Point3d>() { point1building, point2building, point3building, point4building };

            // Init unit2
            Point3d pointI = new Point3d(0, -4, 0);
            Point3d pointJ = new Point3d(10, -4, 0);
            Point3d pointK = new Point3d(10, 0, 0);
            Point3d pointL = Point3d.Origin;
            List<Point3d> unit12 = new List<Point3d>() { pointI, pointJ, pointK, pointL };

            // Init unit3
            Point3d pointM = new Point3d(0, -5, 0);
            Point3d pointN = new Point3d(10, -5, 0);
            Point3d pointO = new Point3d(10, -4, 0);
            Point3d pointP = new Point3d(0, -4, 0);
            List<Point3d> unit13 = new List<Point3d>() { pointM, pointN, pointO, pointP };

            // add ext profile layer init

            Point3d pointXF = new Point3d(10, -5, 0);
            Point3d pointXG = new Point3d(16, -5, 0);
            Point3d pointXH = new Point3d(16, 0, 0);
            Point3d pointXE = new Point3d(10, 0, 0);

            List<Point3d> extprofileToLayer = new List<Point3d>() { pointXF, pointXG, pointXH, pointXE };

        }

    }

    public class RootObject
    {

    }

    public class BuildingData
    { 
        public BuildingData() 
        {
        }
    }

    public class UnitData
    {
        public UnitData() { }
    }
}
