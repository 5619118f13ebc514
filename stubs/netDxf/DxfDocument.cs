// Replacement for the netDxf library, which no registry serves: the document, its entity list
// and 2D polylines that DxfBaker calls, written as an AutoCAD R12 ASCII DXF file.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Objects;

namespace netDxf
{
    /// <summary>
    /// Writes only the 2D polylines added to Entities as an R12 ASCII DXF file: each one is put on
    /// layer 0 at zero elevation, Version is fixed at AutoCad12, and Save returns true whenever no
    /// exception is thrown; netDxf also writes its other entity kinds and their layers.
    /// </summary>
    public class DxfDocument
    {
        public DrawingEntities Entities { get; } = new DrawingEntities();

        public DxfVersion Version => DxfVersion.AutoCad12;

        /// <summary>Writes the header and every entity; the file opens in any program that reads DXF.</summary>
        public bool Save(string file)
        {
            using (var w = new StreamWriter(file))
            {
                Pair(w, 0, "SECTION"); Pair(w, 2, "HEADER");
                Pair(w, 9, "$ACADVER"); Pair(w, 1, "AC1009");
                Pair(w, 0, "ENDSEC");
                Pair(w, 0, "SECTION"); Pair(w, 2, "ENTITIES");
                foreach (var polyline in Entities.Polylines2D)
                {
                    Pair(w, 0, "POLYLINE"); Pair(w, 8, "0"); Pair(w, 66, "1");
                    Pair(w, 10, "0.0"); Pair(w, 20, "0.0"); Pair(w, 30, "0.0");
                    Pair(w, 70, polyline.IsClosed ? "1" : "0");
                    foreach (var v in polyline.Vertexes)
                    {
                        Pair(w, 0, "VERTEX"); Pair(w, 8, "0");
                        Pair(w, 10, v.Position.X.ToString("R", CultureInfo.InvariantCulture));
                        Pair(w, 20, v.Position.Y.ToString("R", CultureInfo.InvariantCulture));
                        Pair(w, 30, "0.0");
                    }
                    Pair(w, 0, "SEQEND"); Pair(w, 8, "0");
                }
                Pair(w, 0, "ENDSEC");
                Pair(w, 0, "EOF");
            }
            return true;
        }

        private static void Pair(TextWriter w, int code, string value)
        {
            w.WriteLine(code.ToString(CultureInfo.InvariantCulture).PadLeft(3));
            w.WriteLine(value);
        }
    }

    public struct Vector2
    {
        public Vector2(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }
}

namespace netDxf.Header
{
    public enum DxfVersion { AutoCad12 }
}

namespace netDxf.Objects
{
    public class DrawingEntities
    {
        internal readonly List<Polyline2D> Polylines2D = new List<Polyline2D>();

        public void Add(Polyline2D entity) { Polylines2D.Add(entity); }
    }
}

namespace netDxf.Entities
{
    public class Polyline2DVertex
    {
        public Polyline2DVertex(double x, double y) { Position = new Vector2(x, y); }
        public Vector2 Position { get; }
    }

    public class Polyline2D
    {
        public Polyline2D(IEnumerable<Polyline2DVertex> vertexes, bool isClosed)
        {
            Vertexes = new List<Polyline2DVertex>(vertexes);
            IsClosed = isClosed;
        }

        public List<Polyline2DVertex> Vertexes { get; }
        public bool IsClosed { get; }
    }
}
