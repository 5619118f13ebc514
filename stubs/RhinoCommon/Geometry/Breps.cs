// Stand-in for Rhino's SDK (RhinoCommon), written from the calls this project makes: breps are
// planar faces (closed outlines and their extrusions), meshes are triangles of those faces.
// Splitting a brep by another and brep-brep intersections stay plain: they find nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public enum BrepSolidOrientation { None = 0, Outward = 1, Inward = -1, Unknown = 2 }
    public enum LoftType { Normal = 0, Loose = 1, Tight = 2, Straight = 3 }

    public class Surface : GeometryBase
    {
        /// <summary>The straight extrusion of a curve along a vector.</summary>
        public static Surface CreateExtrusion(Curve profile, Vector3d direction)
        {
            return profile == null ? null : new Extrusion(profile, direction);
        }

        public virtual Interval Domain(int direction) { return new Interval(0, 1); }
        public virtual Point3d PointAt(double u, double v) { return Point3d.Unset; }
        public virtual Brep ToBrep() { return null; }
        public virtual bool TryGetPlane(out Plane plane) { plane = Plane.WorldXY; return false; }
    }

    public class Extrusion : Surface
    {
        private readonly Curve profile;
        private readonly Vector3d direction;

        internal Extrusion(Curve profile, Vector3d direction) { this.profile = profile.DuplicateCurve(); this.direction = direction; }

        public override Brep ToBrep()
        {
            Point3d[] pts = profile.GetPoints();
            var brep = new Brep();
            for (int i = 0; i + 1 < pts.Length; i++)
            {
                if (pts[i].DistanceTo(pts[i + 1]) <= RhinoMath.ZeroTolerance) continue;
                brep.AddFace(new[] { pts[i], pts[i + 1], pts[i + 1] + direction, pts[i] + direction, pts[i] });
            }
            return brep;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var d = direction;
            return new BoundingBox(profile.GetPoints().Concat(profile.GetPoints().Select(p => p + d)));
        }

        public override Interval Domain(int dir) { return dir == 0 ? profile.Domain : new Interval(0, direction.Length); }

        public override Point3d PointAt(double u, double v)
        {
            Vector3d d = direction; d.Unitize();
            return profile.PointAt(u) + d * v;
        }

        public override bool Transform(Transform xform) { return false; }
    }

    /// <summary>A rectangle on a plane, over the plane's X and Y intervals.</summary>
    public class PlaneSurface : Surface
    {
        public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents) { Plane = plane; X = xExtents; Y = yExtents; }
        public Plane Plane { get; private set; }
        public Interval X { get; }
        public Interval Y { get; }

        public override Interval Domain(int direction) { return direction == 0 ? X : Y; }
        public override Point3d PointAt(double u, double v) { return Plane.PointAt(u, v); }
        public override bool TryGetPlane(out Plane plane) { plane = Plane; return true; }
        public override BoundingBox GetBoundingBox(bool accurate) { return new BoundingBox(Corners()); }
        public override Brep ToBrep() { var b = new Brep(); b.AddFace(Corners().Concat(new[] { PointAt(X.T0, Y.T0) })); return b; }
        public override bool Transform(Transform xform) { var p = Plane; p.Transform(xform); Plane = p; return true; }
        private Point3d[] Corners() { return new[] { PointAt(X.T0, Y.T0), PointAt(X.T1, Y.T0), PointAt(X.T1, Y.T1), PointAt(X.T0, Y.T1) }; }
    }

    public class BrepLoop
    {
        private readonly BrepFace face;
        internal BrepLoop(BrepFace face) { this.face = face; }
        public Curve To3dCurve() { return new PolylineCurve(face.Outline); }
    }

    public class BrepFace : Surface
    {
        internal List<Point3d> Outline;
        internal Brep Owner;

        internal BrepFace(IEnumerable<Point3d> outline, Brep owner) { Outline = outline.ToList(); Owner = owner; }

        public BrepLoop OuterLoop => new BrepLoop(this);
        public bool OrientationIsReversed { get; internal set; }

        public override bool TryGetPlane(out Plane plane) { return new PolylineCurve(Outline).TryGetPlane(out plane); }
        public override BoundingBox GetBoundingBox(bool accurate) { return new BoundingBox(Outline); }
        public override Interval Domain(int direction) { return new Interval(0, 1); }

        public Brep DuplicateFace(bool duplicateMeshes) { var b = new Brep(); b.AddFace(Outline); return b; }
        public override Brep ToBrep() { return DuplicateFace(false); }

        /// <summary>The solid swept by this face along a straight path, capped at both ends when asked.</summary>
        public Brep CreateExtrusion(Curve pathCurve, bool cap)
        {
            Vector3d direction = pathCurve.PointAtEnd - pathCurve.PointAtStart;
            Brep b = Surface.CreateExtrusion(new PolylineCurve(Outline), direction).ToBrep();
            return cap ? b.CapPlanarHoles(RhinoMath.ZeroTolerance) : b;
        }
    }

    public class BrepEdge : Curve
    {
        internal BrepEdge(Point3d from, Point3d to) : base(new[] { from, to }) { }
    }

    public class Brep : GeometryBase
    {
        internal List<BrepFace> faceList = new List<BrepFace>();

        public BrepFaceList Faces => new BrepFaceList(faceList);
        public BrepEdgeList Edges => new BrepEdgeList(EdgeSegments(false));
        public bool IsSolid => faceList.Count > 0 && EdgeSegments(true).Count == 0;
        public BrepSolidOrientation SolidOrientation => !IsSolid ? BrepSolidOrientation.None : SignedVolume() >= 0 ? BrepSolidOrientation.Outward : BrepSolidOrientation.Inward;
        public override bool IsValid => faceList.Count > 0;

        internal void AddFace(IEnumerable<Point3d> closedOutline)
        {
            var pts = closedOutline.ToList();
            if (pts.Count > 0 && pts[0] != pts[pts.Count - 1]) pts.Add(pts[0]);
            faceList.Add(new BrepFace(pts, this));
        }

        /// <summary>Each face's edges; with nakedOnly, only those that no other face shares.</summary>
        private List<BrepEdge> EdgeSegments(bool nakedOnly)
        {
            var counts = new Dictionary<string, int>();
            var edges = new List<(string key, Point3d a, Point3d b)>();
            foreach (var f in faceList)
                for (int i = 0; i + 1 < f.Outline.Count; i++)
                {
                    Point3d a = f.Outline[i], b = f.Outline[i + 1];
                    if (a.DistanceTo(b) <= RhinoMath.ZeroTolerance) continue;
                    string ka = Key(a), kb = Key(b);
                    string key = string.CompareOrdinal(ka, kb) < 0 ? ka + "|" + kb : kb + "|" + ka;
                    counts[key] = counts.TryGetValue(key, out int c) ? c + 1 : 1;
                    edges.Add((key, a, b));
                }
            var seen = new HashSet<string>();
            return edges.Where(e => (!nakedOnly || counts[e.key] == 1) && seen.Add(e.key)).Select(e => new BrepEdge(e.a, e.b)).ToList();
        }

        private static string Key(Point3d p) { return Math.Round(p.X, 6) + "," + Math.Round(p.Y, 6) + "," + Math.Round(p.Z, 6); }

        private double SignedVolume()
        {
            double v = 0;
            foreach (var f in faceList)
                for (int i = 1; i + 2 < f.Outline.Count; i++)
                    v += (Vector3d)f.Outline[0] * Vector3d.CrossProduct((Vector3d)f.Outline[i], (Vector3d)f.Outline[i + 1]) / 6;
            return v;
        }

        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) { return CreatePlanarBreps(new[] { inputLoop }, tolerance); }
        public static Brep[] CreatePlanarBreps(Curve inputLoop) { return CreatePlanarBreps(inputLoop, RhinoMath.ZeroTolerance); }
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops) { return CreatePlanarBreps(inputLoops, RhinoMath.ZeroTolerance); }

        /// <summary>One planar face for each closed planar curve; null when there is none.</summary>
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            var result = new List<Brep>();
            foreach (var c in inputLoops)
            {
                if (c == null || !c.IsClosed || !c.IsPlanar(Math.Max(tolerance, 1e-6))) continue;
                var b = new Brep();
                b.AddFace(c.GetPoints());
                result.Add(b);
            }
            return result.Count == 0 ? null : result.ToArray();
        }

        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance)
        {
            var b = new Brep();
            b.AddFace(new[] { corner1, corner2, corner3, corner4, corner1 });
            return b;
        }

        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, double tolerance)
        {
            var b = new Brep();
            b.AddFace(new[] { corner1, corner2, corner3, corner1 });
            return b;
        }

        public static Brep CreateFromBox(BoundingBox box) { return new Box(box).ToBrep(); }

        internal static Brep CreateFromPolylineExtrusion(Polyline outline, Vector3d direction)
        {
            return Surface.CreateExtrusion(outline.ToPolylineCurve(), direction).ToBrep().CapPlanarHoles(RhinoMath.ZeroTolerance);
        }

        /// <summary>Ruled faces between consecutive curves of the same point count.</summary>
        public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed)
        {
            var list = curves.ToList();
            var b = new Brep();
            for (int k = 0; k + 1 < list.Count; k++)
            {
                Point3d[] a = list[k].GetPoints(), c = list[k + 1].GetPoints();
                if (a.Length != c.Length) continue;
                for (int i = 0; i + 1 < a.Length; i++) b.AddFace(new[] { a[i], a[i + 1], c[i + 1], c[i], a[i] });
            }
            return b.faceList.Count == 0 ? new Brep[0] : new[] { b };
        }

        /// <summary>Closes each naked planar loop with a face.</summary>
        public Brep CapPlanarHoles(double tolerance)
        {
            var loops = Curve.JoinCurves(EdgeSegments(true), 1e-6, false).Where(c => c.IsClosed && c.IsPlanar(1e-6)).ToList();
            if (loops.Count == 0) return null;
            var b = DuplicateBrep();
            foreach (var l in loops) b.AddFace(l.GetPoints());
            return b;
        }

        /// <summary>Splitting by another brep is not done by this stand-in: no pieces.</summary>
        public Brep[] Split(Brep cutter, double intersectionTolerance) { return new Brep[0]; }
        public Brep[] Split(IEnumerable<Brep> cutters, double intersectionTolerance) { return new Brep[0]; }

        public Brep DuplicateBrep()
        {
            var b = new Brep();
            foreach (var f in faceList) b.faceList.Add(new BrepFace(f.Outline, b) { OrientationIsReversed = f.OrientationIsReversed });
            return b;
        }

        public override GeometryBase Duplicate() { return DuplicateBrep(); }

        public void Flip()
        {
            foreach (var f in faceList) { f.Outline.Reverse(); f.OrientationIsReversed = !f.OrientationIsReversed; }
        }

        public override bool Transform(Transform xform)
        {
            foreach (var f in faceList)
                for (int i = 0; i < f.Outline.Count; i++) f.Outline[i] = xform * f.Outline[i];
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) { return new BoundingBox(faceList.SelectMany(f => f.Outline)); }


    }

    public struct MeshFace
    {
        public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int D { get; set; }
        public bool IsQuad => C != D;
    }

    public class MeshingParameters
    {
        public static MeshingParameters Default => new MeshingParameters();
    }

    public class QuadRemeshParameters
    {
        public int TargetQuadCount { get; set; }
    }

    public class Mesh : GeometryBase
    {
        internal List<Point3f> vertexList = new List<Point3f>();
        internal List<MeshFace> faceList = new List<MeshFace>();
        internal List<Color> colorList = new List<Color>();

        public MeshVertexList Vertices => new MeshVertexList(this);
        public MeshFaceList Faces => new MeshFaceList(this);
        public MeshVertexColorList VertexColors => new MeshVertexColorList(this);
        public override bool IsValid => faceList.Count > 0;

        /// <summary>Triangles of each face of the brep.</summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            if (brep == null) return new Mesh[0];
            return brep.faceList.Select(f => FromOutline(f.Outline)).Where(m => m.faceList.Count > 0).ToArray();
        }

        public static Mesh CreateFromPlanarBoundary(Curve boundary, MeshingParameters parameters, double tolerance)
        {
            if (boundary == null || !boundary.IsClosed) return null;
            var m = FromOutline(boundary.GetPoints());
            return m.faceList.Count == 0 ? null : m;
        }

        public static Mesh CreateFromPlanarBoundary(Curve boundary, MeshingParameters parameters) { return CreateFromPlanarBoundary(boundary, parameters, RhinoMath.ZeroTolerance); }

        /// <summary>Ear clipping of a closed planar outline.</summary>
        internal static Mesh FromOutline(IList<Point3d> outline)
        {
            var mesh = new Mesh();
            var pts = outline.ToList();
            if (pts.Count > 1 && pts[0] == pts[pts.Count - 1]) pts.RemoveAt(pts.Count - 1);
            if (pts.Count < 3) return mesh;
            new PolylineCurve(outline).TryGetPlane(out Plane plane);
            var local = pts.Select(p => { plane.RemapToPlaneSpace(p, out Point3d q); return q; }).ToList();
            foreach (var p in pts) mesh.vertexList.Add(new Point3f((float)p.X, (float)p.Y, (float)p.Z));
            var idx = Enumerable.Range(0, pts.Count).ToList();
            if (Curve.SignedArea(local, Vector3d.ZAxis) < 0) idx.Reverse();
            int guard = 0;
            while (idx.Count > 3 && guard++ < 10000)
            {
                bool clipped = false;
                for (int i = 0; i < idx.Count; i++)
                {
                    int a = idx[(i + idx.Count - 1) % idx.Count], b = idx[i], c = idx[(i + 1) % idx.Count];
                    if (Cross(local[a], local[b], local[c]) <= 0) continue;
                    if (idx.Any(k => k != a && k != b && k != c && InTriangle(local[k], local[a], local[b], local[c]))) continue;
                    mesh.faceList.Add(new MeshFace(a, b, c));
                    idx.RemoveAt(i);
                    clipped = true;
                    break;
                }
                if (!clipped) break;
            }
            if (idx.Count == 3) mesh.faceList.Add(new MeshFace(idx[0], idx[1], idx[2]));
            return mesh;
        }

        private static double Cross(Point3d o, Point3d a, Point3d b) { return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X); }
        private static bool InTriangle(Point3d p, Point3d a, Point3d b, Point3d c) { return Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0; }

        internal IEnumerable<Point3d[]> TriangleOutlines()
        {
            foreach (var f in faceList)
            {
                var v = new[] { f.A, f.B, f.C }.Concat(f.IsQuad ? new[] { f.D } : new int[0]).Select(i => (Point3d)vertexList[i]).ToList();
                v.Add(v[0]);
                yield return v.ToArray();
            }
        }

        public void Append(IEnumerable<Mesh> meshes) { foreach (var m in meshes) Append(m); }

        public void Append(Mesh other)
        {
            int offset = vertexList.Count;
            vertexList.AddRange(other.vertexList);
            colorList.AddRange(other.colorList);
            faceList.AddRange(other.faceList.Select(f => new MeshFace(f.A + offset, f.B + offset, f.C + offset, f.D + offset)));
        }


        public Mesh DuplicateMesh()
        {
            var m = new Mesh();
            m.vertexList.AddRange(vertexList);
            m.faceList.AddRange(faceList);
            m.colorList.AddRange(colorList);
            return m;
        }

        public override GeometryBase Duplicate() { return DuplicateMesh(); }

        /// <summary>The outlines of the edges that only one face has.</summary>
        public Polyline[] GetNakedEdges()
        {
            var counts = new Dictionary<(int, int), int>();
            var directed = new List<(int, int)>();
            foreach (var f in faceList)
            {
                var v = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
                for (int i = 0; i < v.Length; i++)
                {
                    int a = v[i], b = v[(i + 1) % v.Length];
                    var key = (Math.Min(a, b), Math.Max(a, b));
                    counts[key] = counts.TryGetValue(key, out int c) ? c + 1 : 1;
                    directed.Add((a, b));
                }
            }
            var naked = directed.Where(e => counts[(Math.Min(e.Item1, e.Item2), Math.Max(e.Item1, e.Item2))] == 1)
                .Select(e => (Curve)new PolylineCurve(new[] { (Point3d)vertexList[e.Item1], (Point3d)vertexList[e.Item2] }));
            return Curve.JoinCurves(naked, 1e-6, true).Select(c => new Polyline(c.GetPoints())).ToArray();
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < vertexList.Count; i++)
            {
                Point3d p = xform * (Point3d)vertexList[i];
                vertexList[i] = new Point3f((float)p.X, (float)p.Y, (float)p.Z);
            }
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) { return new BoundingBox(vertexList.Select(v => (Point3d)v)); }

        /// <summary>Remeshing is not done by this stand-in: the mesh as it is.</summary>
        public Mesh QuadRemesh(QuadRemeshParameters parameters) { return DuplicateMesh(); }
    }
}

namespace Rhino.Geometry.Collections
{
    public class BrepFaceList : IEnumerable<BrepFace>
    {
        private readonly List<BrepFace> faces;
        internal BrepFaceList(List<BrepFace> faces) { this.faces = faces; }
        public int Count => faces.Count;
        public BrepFace this[int index] => faces[index];
        /// <summary>Planar faces have no kinks: nothing to split.</summary>
        public bool SplitKinkyFaces(double kinkTolerance, bool compact) { return true; }
        public IEnumerator<BrepFace> GetEnumerator() { return faces.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        private readonly List<BrepEdge> edges;
        internal BrepEdgeList(List<BrepEdge> edges) { this.edges = edges; }
        public int Count => edges.Count;
        public BrepEdge this[int index] => edges[index];
        public IEnumerator<BrepEdge> GetEnumerator() { return edges.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class MeshVertexList : IEnumerable<Point3f>
    {
        private readonly Mesh mesh;
        internal MeshVertexList(Mesh mesh) { this.mesh = mesh; }
        public int Count => mesh.vertexList.Count;
        public Point3f this[int index] { get => mesh.vertexList[index]; set => mesh.vertexList[index] = value; }
        public int Add(Point3d vertex) { mesh.vertexList.Add(new Point3f((float)vertex.X, (float)vertex.Y, (float)vertex.Z)); return Count - 1; }
        public IEnumerator<Point3f> GetEnumerator() { return mesh.vertexList.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class MeshFaceList : IEnumerable<MeshFace>
    {
        private readonly Mesh mesh;
        internal MeshFaceList(Mesh mesh) { this.mesh = mesh; }
        public int Count => mesh.faceList.Count;
        public MeshFace this[int index] => mesh.faceList[index];
        public MeshFace GetFace(int index) { return mesh.faceList[index]; }

        public Point3d GetFaceCenter(int index)
        {
            MeshFace f = mesh.faceList[index];
            var v = (f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C }).Select(i => (Point3d)mesh.vertexList[i]).ToList();
            Point3d sum = Point3d.Origin;
            foreach (var p in v) sum += p;
            return sum / v.Count;
        }
        public int AddFace(int a, int b, int c) { mesh.faceList.Add(new MeshFace(a, b, c)); return Count - 1; }
        public int AddFace(int a, int b, int c, int d) { mesh.faceList.Add(new MeshFace(a, b, c, d)); return Count - 1; }
        public int AddFace(MeshFace face) { mesh.faceList.Add(face); return Count - 1; }
        public IEnumerator<MeshFace> GetEnumerator() { return mesh.faceList.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class MeshVertexColorList : IEnumerable<Color>
    {
        private readonly Mesh mesh;
        internal MeshVertexColorList(Mesh mesh) { this.mesh = mesh; }
        public int Count => mesh.colorList.Count;
        public Color this[int index] { get => mesh.colorList[index]; set => mesh.colorList[index] = value; }
        public int Add(Color color) { mesh.colorList.Add(color); return Count - 1; }
        public int Add(int red, int green, int blue) { return Add(Color.FromArgb(red, green, blue)); }
        public void Clear() { mesh.colorList.Clear(); }

        public bool CreateMonotoneMesh(Color baseColor)
        {
            mesh.colorList.Clear();
            mesh.colorList.AddRange(Enumerable.Repeat(baseColor, mesh.vertexList.Count));
            return true;
        }

        public IEnumerator<Color> GetEnumerator() { return mesh.colorList.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

}
