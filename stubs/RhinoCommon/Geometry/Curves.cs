// Stand-in for Rhino's SDK (RhinoCommon), written from the calls this project makes: every curve
// is kept as the polyline of its points (an arc or circle as points along it), and its math is
// computed on those points; offsets and booleans are handed on to Clipper2.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using Rhino.Collections;
using Rhino.DocObjects;

namespace Rhino.Collections
{
    public class Point3dList : List<Rhino.Geometry.Point3d>
    {
        public Point3dList() { }
        public Point3dList(int capacity) : base(capacity) { }
        public Point3dList(IEnumerable<Rhino.Geometry.Point3d> points) : base(points) { }

        public Rhino.Geometry.BoundingBox BoundingBox => new Rhino.Geometry.BoundingBox(this);

        public void Transform(Rhino.Geometry.Transform xform)
        {
            for (int i = 0; i < Count; i++) this[i] = xform * this[i];
        }

        public Rhino.Geometry.Point3d First => this[0];
        public Rhino.Geometry.Point3d Last => this[Count - 1];
    }
}

namespace Rhino.Geometry
{
    public enum CurveOffsetCornerStyle { None = 0, Sharp = 1, Round = 2, Smooth = 3, Chamfer = 4 }
    public enum PointContainment { Unset, Inside, Outside, Coincident }

    public class Polyline : Point3dList
    {
        public Polyline() { }
        public Polyline(int initialCapacity) : base(initialCapacity) { }
        public Polyline(IEnumerable<Point3d> collection) : base(collection) { }

        public bool IsValid => Count >= 2;
        public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) <= RhinoMath.ZeroTolerance;
        public int SegmentCount => Math.Max(0, Count - 1);
        public double Length { get { double l = 0; for (int i = 0; i + 1 < Count; i++) l += this[i].DistanceTo(this[i + 1]); return l; } }

        public Line SegmentAt(int index) { return new Line(this[index], this[index + 1]); }

        /// <summary>The average of the vertices; a closing point is counted once.</summary>
        public Point3d CenterPoint()
        {
            int n = IsClosed ? Count - 1 : Count;
            if (n == 0) return Point3d.Unset;
            Point3d sum = Point3d.Origin;
            for (int i = 0; i < n; i++) sum += this[i];
            return sum / n;
        }

        /// <summary>The point at a parameter: the integer part picks the segment, the rest runs along it.</summary>
        public Point3d PointAt(double t)
        {
            if (Count == 0) return Point3d.Unset;
            if (Count == 1) return this[0];
            int i = Math.Max(0, Math.Min(SegmentCount - 1, (int)Math.Floor(t)));
            return SegmentAt(i).PointAt(t - i);
        }

        public double ClosestParameter(Point3d point)
        {
            double best = 0, d = double.MaxValue;
            for (int i = 0; i < SegmentCount; i++)
            {
                Line s = SegmentAt(i);
                double t = Math.Max(0, Math.Min(1, s.ClosestParameter(point)));
                double di = s.PointAt(t).DistanceTo(point);
                if (di < d) { d = di; best = i + t; }
            }
            return best;
        }

        public Point3d ClosestPoint(Point3d point) { return PointAt(ClosestParameter(point)); }
        public Polyline Duplicate() { return new Polyline(this); }
        public NurbsCurve ToNurbsCurve() { return new NurbsCurve(this); }
        public PolylineCurve ToPolylineCurve() { return new PolylineCurve(this); }
        public new bool Transform(Transform xform) { base.Transform(xform); return true; }

    }

    public class GeometryBase
    {
        public virtual BoundingBox GetBoundingBox(bool accurate) { return BoundingBox.Empty; }
        public virtual BoundingBox GetBoundingBox(Plane plane) { return GetBoundingBox(Geometry.Transform.ChangeBasis(Plane.WorldXY, plane)); }
        public virtual BoundingBox GetBoundingBox(Transform xform) { var g = Duplicate(); g.Transform(xform); return g.GetBoundingBox(true); }
        public virtual bool Transform(Transform xform) { return false; }
        public bool Translate(Vector3d translationVector) { return Transform(Geometry.Transform.Translation(translationVector)); }
        public bool Translate(double x, double y, double z) { return Translate(new Vector3d(x, y, z)); }
        public bool Rotate(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter) { return Transform(Geometry.Transform.Rotation(angleRadians, rotationAxis, rotationCenter)); }
        public virtual GeometryBase Duplicate() { return (GeometryBase)MemberwiseClone(); }
        public virtual bool IsValid => true;
        public ObjectType ObjectType
        {
            get
            {
                switch (this)
                {
                    case Curve _: return ObjectType.Curve;
                    case Brep _: return ObjectType.Brep;
                    case Mesh _: return ObjectType.Mesh;
                    case Extrusion _: return ObjectType.Extrusion;
                    case Surface _: return ObjectType.Surface;
                    case Point _: return ObjectType.Point;
                    case TextDot _: return ObjectType.TextDot;
                    case AnnotationBase _: return ObjectType.Annotation;
                    default: return ObjectType.None;
                }
            }
        }

        public BoundingBox GetBoundingBox(Plane plane, out Box worldBox)
        {
            BoundingBox local = GetBoundingBox(plane);
            worldBox = new Box(plane, new Interval(local.Min.X, local.Max.X), new Interval(local.Min.Y, local.Max.Y), new Interval(local.Min.Z, local.Max.Z));
            return local;
        }
    }

    public class Curve : GeometryBase
    {
        protected List<Point3d> points;

        protected Curve() { points = new List<Point3d>(); }
        protected Curve(IEnumerable<Point3d> pts) { points = pts.ToList(); }
        protected Curve(Curve other) { points = new List<Point3d>(other.points); }

        protected Polyline AsPolyline => new Polyline(points);

        /// <summary>Parameters run over the vertices: 0 at the start, 1 at the second point, and so on.</summary>
        public Interval Domain { get => new Interval(0, Math.Max(0, points.Count - 1)); set { } }
        public Point3d PointAtStart => points.Count > 0 ? points[0] : Point3d.Unset;
        public Point3d PointAtEnd => points.Count > 0 ? points[points.Count - 1] : Point3d.Unset;
        public override bool IsValid => points.Count >= 2;
        public bool IsClosed => AsPolyline.IsClosed;

        public bool IsPlanar() { return IsPlanar(RhinoMath.ZeroTolerance); }
        public bool IsPlanar(double tolerance) { return TryGetPlane(out Plane _, tolerance); }

        public bool TryGetPlane(out Plane plane) { return TryGetPlane(out plane, 1e-6); }

        public bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = Plane.WorldXY;
            if (points.Count < 2) return false;
            Point3d o = points[0];
            Vector3d normal = Vector3d.Zero;
            // Newell's normal of the outline; a straight curve lies in any plane through it.
            for (int i = 0; i < points.Count; i++)
            {
                Point3d a = points[i], b = points[(i + 1) % points.Count];
                normal += new Vector3d((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            }
            if (normal.Length < RhinoMath.ZeroTolerance) normal = Vector3d.ZAxis;
            plane = new Plane(o, normal);
            var p = plane;
            return points.All(q => Math.Abs(p.DistanceTo(q)) <= Math.Max(tolerance, 1e-6));
        }

        public double GetLength() { return AsPolyline.Length; }
        public Point3d PointAt(double t) { return AsPolyline.PointAt(t); }

        public Vector3d TangentAt(double t)
        {
            if (points.Count < 2) return Vector3d.Zero;
            int i = Math.Max(0, Math.Min(points.Count - 2, (int)Math.Floor(t)));
            Vector3d d = points[i + 1] - points[i];
            d.Unitize();
            return d;
        }

        public Point3d PointAtNormalizedLength(double length) { return PointAtLength(length * GetLength()); }

        public Point3d PointAtLength(double length) { return PointAt(ParameterAtLength(length)); }

        public double ParameterAtLength(double length)
        {
            double walked = 0;
            for (int i = 0; i + 1 < points.Count; i++)
            {
                double l = points[i].DistanceTo(points[i + 1]);
                if (walked + l >= length) return i + (l == 0 ? 0 : (length - walked) / l);
                walked += l;
            }
            return Math.Max(0, points.Count - 1);
        }

        public bool ClosestPoint(Point3d testPoint, out double t) { t = AsPolyline.ClosestParameter(testPoint); return points.Count > 0; }

        public bool ClosestPoints(Curve otherCurve, out Point3d pointOnThisCurve, out Point3d pointOnOtherCurve)
        {
            pointOnThisCurve = pointOnOtherCurve = Point3d.Unset;
            double best = double.MaxValue;
            foreach (var (a, b) in new[] { (this, otherCurve), (otherCurve, this) })
                foreach (Point3d p in a.points)
                {
                    b.ClosestPoint(p, out double t);
                    Point3d q = b.PointAt(t);
                    if (p.DistanceTo(q) < best)
                    {
                        best = p.DistanceTo(q);
                        pointOnThisCurve = a == this ? p : q;
                        pointOnOtherCurve = a == this ? q : p;
                    }
                }
            var x = Intersect.Intersection.CurveCurve(this, otherCurve, 1e-9, 1e-9);
            if (x.Count > 0) { pointOnThisCurve = x[0].PointA; pointOnOtherCurve = x[0].PointB; }
            return best < double.MaxValue;
        }

        /// <summary>The parameters of count segments of equal length; the end too on an open curve when asked.</summary>
        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            if (segmentCount < 1 || points.Count < 2) return null;
            double length = GetLength();
            var ts = new List<double>();
            int last = IsClosed ? segmentCount - 1 : segmentCount;
            for (int i = 0; i <= last; i++)
            {
                if (!includeEnds && (i == 0 || i == segmentCount)) continue;
                ts.Add(ParameterAtLength(length * i / segmentCount));
            }
            return ts.ToArray();
        }

        public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
        {
            ClosestPoint(testPoint, out t);
            return maximumDistance <= 0 || PointAt(t).DistanceTo(testPoint) <= maximumDistance;
        }

        public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
        {
            double[] ts = DivideByCount(segmentCount, includeEnds);
            points = ts?.Select(PointAt).ToArray();
            return ts;
        }

        public bool TryGetPolyline(out Polyline polyline) { polyline = AsPolyline; return points.Count >= 2; }

        /// <summary>
        /// The tolerance, angle and length arguments are ignored in this stub, which returns the
        /// curve's own points unchanged; RhinoCommon uses them to build its polyline approximation
        /// of the curve.
        /// </summary>
        public PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength) { return new PolylineCurve(points); }

        public NurbsCurve ToNurbsCurve() { return new NurbsCurve(points); }
        public Curve DuplicateCurve() { return (Curve)Duplicate(); }
        public override GeometryBase Duplicate() { var c = (Curve)MemberwiseClone(); c.points = new List<Point3d>(points); return c; }

        /// <summary>Keeps the curve's points: a polyline is its own rebuild.</summary>
        public NurbsCurve Rebuild(int pointCount, int degree, bool preserveTangents) { return new NurbsCurve(points); }

        public bool Reverse() { points.Reverse(); return true; }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < points.Count; i++) points[i] = xform * points[i];
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) { return new BoundingBox(points); }

        internal static double SignedArea(IList<Point3d> pts, Vector3d up)
        {
            Vector3d n = Vector3d.Zero;
            for (int i = 0; i + 1 < pts.Count; i++) n += Vector3d.CrossProduct((Vector3d)pts[i], (Vector3d)pts[i + 1]);
            if (pts.Count > 0) n += Vector3d.CrossProduct((Vector3d)pts[pts.Count - 1], (Vector3d)pts[0]);
            return n * up / 2;
        }

        /// <summary>Whether a closed curve holds the point, tested on the plane (world XY by default).</summary>
        public PointContainment Contains(Point3d testPoint) { return Contains(testPoint, Plane.WorldXY, RhinoMath.ZeroTolerance); }
        public PointContainment Contains(Point3d testPoint, Plane plane) { return Contains(testPoint, plane, RhinoMath.ZeroTolerance); }

        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed) return PointContainment.Unset;
            var local = Local(points, plane);
            plane.RemapToPlaneSpace(testPoint, out Point3d p);
            for (int i = 0; i + 1 < local.Count; i++)
                if (new Line(local[i], local[i + 1]).DistanceTo(new Point3d(p.X, p.Y, local[i].Z), true) <= Math.Max(tolerance, 1e-9)) return PointContainment.Coincident;
            bool inside = false;
            for (int i = 0, j = local.Count - 1; i < local.Count; j = i++)
            {
                if ((local[i].Y > p.Y) != (local[j].Y > p.Y) && p.X < (local[j].X - local[i].X) * (p.Y - local[i].Y) / (local[j].Y - local[i].Y) + local[i].X)
                    inside = !inside;
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }

        private static List<Point3d> Local(IEnumerable<Point3d> pts, Plane plane)
        {
            return pts.Select(q => { plane.RemapToPlaneSpace(q, out Point3d r); return r; }).ToList();
        }

        public static Curve ProjectToPlane(Curve curve, Plane plane)
        {
            var c = curve.DuplicateCurve();
            for (int i = 0; i < c.points.Count; i++) c.points[i] = plane.ClosestPoint(c.points[i]);
            return c;
        }

        /// <summary>Chains curves whose ends meet within the tolerance into longer curves.</summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) { return JoinCurves(inputCurves, 1e-6, false); }
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance) { return JoinCurves(inputCurves, joinTolerance, false); }

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance, bool preserveDirection)
        {
            double tol = Math.Max(joinTolerance, 1e-9);
            var pieces = inputCurves.Where(c => c != null && c.points.Count >= 2).Select(c => new List<Point3d>(c.points)).ToList();
            var result = new List<Curve>();
            while (pieces.Count > 0)
            {
                var chain = pieces[0];
                pieces.RemoveAt(0);
                bool grown = true;
                while (grown && chain[0].DistanceTo(chain[chain.Count - 1]) > tol)
                {
                    grown = false;
                    for (int i = 0; i < pieces.Count; i++)
                    {
                        var p = pieces[i];
                        if (chain[chain.Count - 1].DistanceTo(p[0]) <= tol) chain.AddRange(p.Skip(1));
                        else if (!preserveDirection && chain[chain.Count - 1].DistanceTo(p[p.Count - 1]) <= tol) chain.AddRange(Enumerable.Reverse(p).Skip(1));
                        else if (chain[0].DistanceTo(p[p.Count - 1]) <= tol) chain.InsertRange(0, p.Take(p.Count - 1));
                        else if (!preserveDirection && chain[0].DistanceTo(p[0]) <= tol) chain.InsertRange(0, Enumerable.Reverse(p).Take(p.Count - 1));
                        else continue;
                        pieces.RemoveAt(i);
                        grown = true;
                        break;
                    }
                }
                if (chain.Count > 2 && chain[0].DistanceTo(chain[chain.Count - 1]) <= tol) chain[chain.Count - 1] = chain[0];
                result.Add(new PolylineCurve(chain));
            }
            return result.ToArray();
        }


        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            return Offset(plane.Origin + plane.XAxis, plane.ZAxis, distance, tolerance, cornerStyle);
        }

        /// <summary>
        /// Offsets on the plane of the normal: a closed curve grows for a positive distance and
        /// shrinks for a negative one; an open one moves to the left of its travel.
        /// </summary>
        public Curve[] Offset(Point3d directionPoint, Vector3d normal, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            var plane = new Plane(points.Count > 0 ? points[0] : Point3d.Origin, normal);
            var local = Local(points, plane);
            if (IsClosed)
            {
                var inflated = Clipper2Geometry.Inflate(new[] { local }, distance, cornerStyle, true);
                return Clipper2Geometry.ToCurves(inflated, plane);
            }
            // An open polyline: each segment moved to its left, neighbours met at their crossing.
            var moved = new List<Line>();
            for (int i = 0; i + 1 < local.Count; i++)
            {
                Vector3d d = local[i + 1] - local[i];
                Vector3d left = new Vector3d(-d.Y, d.X, 0);
                if (!left.Unitize()) continue;
                moved.Add(new Line(local[i] + left * distance, local[i + 1] + left * distance));
            }
            if (moved.Count == 0) return new Curve[0];
            var pts = new List<Point3d> { moved[0].From };
            for (int i = 0; i + 1 < moved.Count; i++)
            {
                pts.Add(Intersect.Intersection.LineLine(moved[i], moved[i + 1], out double a, out double _) ? moved[i].PointAt(a) : moved[i].To);
            }
            pts.Add(moved[moved.Count - 1].To);
            var back = Geometry.Transform.ChangeBasis(plane, Plane.WorldXY);
            return new Curve[] { new PolylineCurve(pts.Select(p => back * p)) };
        }

        /// <summary>
        /// The tolerance is ignored in this stub, since the union runs through the Clipper2 helper
        /// without it; RhinoCommon uses the tolerance in its union.
        /// </summary>
        public static Curve[] CreateBooleanUnion(IEnumerable<Curve> curves, double tolerance)
        {
            return Clipper2Geometry.Boolean(curves, null, ClipType.Union);
        }

        public static Curve[] CreateBooleanUnion(IEnumerable<Curve> curves) { return CreateBooleanUnion(curves, 1e-6); }


        /// <summary>The pieces between the parameters, in order; a closed curve wraps round its seam.</summary>
        public Curve[] Split(IEnumerable<double> t)
        {
            var ts = t.Where(x => x > Domain.Min && x < Domain.Max).Distinct().OrderBy(x => x).ToList();
            var result = new List<Curve>();
            if (ts.Count == 0) return new Curve[] { DuplicateCurve() };
            var bounds = new List<double> { Domain.Min };
            bounds.AddRange(ts);
            bounds.Add(Domain.Max);
            for (int i = 0; i + 1 < bounds.Count; i++) result.Add(Trim(bounds[i], bounds[i + 1]));
            if (IsClosed && result.Count > 1)
            {
                var joined = new List<Point3d>(result[result.Count - 1].points);
                joined.AddRange(result[0].points.Skip(1));
                result[0] = new PolylineCurve(joined);
                result.RemoveAt(result.Count - 1);
            }
            return result.ToArray();
        }

        public Curve Trim(double t0, double t1)
        {
            var pts = new List<Point3d> { PointAt(t0) };
            for (int i = (int)Math.Floor(t0) + 1; i < t1 && i < points.Count; i++) pts.Add(points[i]);
            pts.Add(PointAt(t1));
            return new PolylineCurve(pts);
        }

        public Point3d[] GetPoints() { return points.ToArray(); }
    }


    public class PolylineCurve : Curve
    {
        public PolylineCurve() { }
        public PolylineCurve(IEnumerable<Point3d> points) : base(points) { }
        public PolylineCurve(PolylineCurve other) : base(other) { }
        public int PointCount => points.Count;
        public Point3d Point(int index) { return points[index]; }
        public Polyline ToPolyline() { return AsPolyline; }
    }

    public class NurbsCurve : Curve
    {
        public NurbsCurve() { }
        public NurbsCurve(IEnumerable<Point3d> points) : base(points) { }
        public NurbsCurve(NurbsCurve other) : base(other) { }
    }

    public class LineCurve : Curve
    {
        public LineCurve(Line line) : base(new[] { line.From, line.To }) { }
        public LineCurve(Point3d from, Point3d to) : base(new[] { from, to }) { }
        public Line Line => new Line(PointAtStart, PointAtEnd);
    }

    public class AreaMassProperties
    {
        public double Area { get; private set; }
        public Point3d Centroid { get; private set; }

        /// <summary>Area and centroid of a closed planar curve; null when the curve is open.</summary>
        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed || !closedPlanarCurve.TryGetPlane(out Plane plane)) return null;
            return Compute(closedPlanarCurve.GetPoints(), plane);
        }

        /// <summary>
        /// The planar tolerance is ignored in this stub, which falls back to the planarity test of
        /// the one-argument overload; RhinoCommon uses the given tolerance when checking that the
        /// curve is planar.
        /// </summary>
        public static AreaMassProperties Compute(Curve closedPlanarCurve, double planarTolerance) { return Compute(closedPlanarCurve); }

        public static AreaMassProperties Compute(IEnumerable<Curve> curves)
        {
            var parts = curves.Select(c => Compute(c)).Where(p => p != null).ToList();
            return Sum(parts);
        }

        public static AreaMassProperties Compute(Brep brep)
        {
            return Sum(brep.Faces.Select(f => Compute(f.OuterLoop.To3dCurve())).Where(p => p != null).ToList());
        }

        public static AreaMassProperties Compute(Surface surface) { return surface is BrepFace f ? Compute(f.OuterLoop.To3dCurve()) : null; }

        public static AreaMassProperties Compute(Mesh mesh)
        {
            return Sum(mesh.TriangleOutlines().Select(t => Compute(new PolylineCurve(t))).Where(p => p != null).ToList());
        }

        private static AreaMassProperties Sum(List<AreaMassProperties> parts)
        {
            if (parts.Count == 0) return null;
            double area = parts.Sum(p => p.Area);
            Point3d c = Point3d.Origin;
            foreach (var p in parts) c += p.Centroid * (area == 0 ? 1.0 / parts.Count : p.Area / area);
            return new AreaMassProperties { Area = area, Centroid = c };
        }

        private static AreaMassProperties Compute(IList<Point3d> pts, Plane plane)
        {
            var local = pts.Select(q => { plane.RemapToPlaneSpace(q, out Point3d r); return r; }).ToList();
            double a = 0, cx = 0, cy = 0;
            for (int i = 0; i + 1 < local.Count; i++)
            {
                double cross = local[i].X * local[i + 1].Y - local[i + 1].X * local[i].Y;
                a += cross;
                cx += (local[i].X + local[i + 1].X) * cross;
                cy += (local[i].Y + local[i + 1].Y) * cross;
            }
            a /= 2;
            Point3d centroid = a == 0 ? new Polyline(pts).CenterPoint() : plane.PointAt(cx / (6 * a), cy / (6 * a));
            return new AreaMassProperties { Area = Math.Abs(a), Centroid = centroid };
        }
    }

    /// <summary>Offsets and booleans of planar outlines, handed on to Clipper2.</summary>
    internal static class Clipper2Geometry
    {
        private const int Precision = 6;

        internal static PathsD ToPaths(IEnumerable<IList<Point3d>> outlines)
        {
            var paths = new PathsD();
            foreach (var o in outlines)
            {
                var path = new PathD(o.Select(p => new PointD(p.X, p.Y)));
                if (path.Count > 1 && path[0].x == path[path.Count - 1].x && path[0].y == path[path.Count - 1].y) path.RemoveAt(path.Count - 1);
                // Every outline counter-clockwise, so that overlapping ones add up under NonZero.
                if (Clipper.Area(path) < 0) path.Reverse();
                paths.Add(path);
            }
            return paths;
        }

        internal static Curve[] ToCurves(PathsD paths, Plane plane)
        {
            var back = Transform.ChangeBasis(plane, Plane.WorldXY);
            return paths.Where(p => p.Count > 2).Select(p =>
            {
                var pts = p.Select(q => back * new Point3d(q.x, q.y, 0)).ToList();
                pts.Add(pts[0]);
                return (Curve)new PolylineCurve(pts);
            }).ToArray();
        }

        internal static PathsD Inflate(IEnumerable<IList<Point3d>> outlines, double delta, CurveOffsetCornerStyle style, bool closed)
        {
            JoinType join = style == CurveOffsetCornerStyle.Round || style == CurveOffsetCornerStyle.Smooth ? JoinType.Round : style == CurveOffsetCornerStyle.Chamfer ? JoinType.Square : JoinType.Miter;
            return Clipper.InflatePaths(ToPaths(outlines), delta, join, closed ? EndType.Polygon : EndType.Butt, 100.0, Precision);
        }

        /// <summary>Booleans on world XY, each result back at the height of the first outline.</summary>
        internal static Curve[] Boolean(IEnumerable<Curve> subjects, IEnumerable<Curve> clips, ClipType op)
        {
            var subjectList = subjects.Where(c => c != null && c.IsClosed).ToList();
            if (subjectList.Count == 0) return new Curve[0];
            double z = subjectList[0].PointAtStart.Z;
            var subject = ToPaths(subjectList.Select(c => (IList<Point3d>)c.GetPoints()));
            var clip = clips == null ? null : ToPaths(clips.Where(c => c != null && c.IsClosed).Select(c => (IList<Point3d>)c.GetPoints()));
            PathsD result;
            switch (op)
            {
                case ClipType.Difference: result = Clipper.Difference(subject, clip, FillRule.NonZero, Precision); break;
                case ClipType.Intersection: result = Clipper.Intersect(subject, clip, FillRule.NonZero, Precision); break;
                default: result = Clipper.Union(subject, clip, FillRule.NonZero, Precision); break;
            }
            var plane = Plane.WorldXY;
            plane.Origin = new Point3d(0, 0, z);
            return ToCurves(result, plane);
        }
    }
}
