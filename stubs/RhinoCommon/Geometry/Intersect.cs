// Stand-in for Rhino's SDK (RhinoCommon), written from the calls this project makes:
// intersections of polyline curves, lines, planes and the planar faces of breps.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public class IntersectionEvent
    {
        public bool IsPoint { get; internal set; } = true;
        public bool IsOverlap => !IsPoint;
        public Point3d PointA { get; internal set; }
        public Point3d PointB { get; internal set; }
        public double ParameterA { get; internal set; }
        public Interval OverlapA { get; internal set; }
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> events;
        internal CurveIntersections(List<IntersectionEvent> events) { this.events = events; }
        public int Count => events.Count;
        public IntersectionEvent this[int index] => events[index];
        public IEnumerator<IntersectionEvent> GetEnumerator() { return events.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public static class Intersection
    {
        /// <summary>Where the segments of two curves cross or overlap, in plan and in height alike.</summary>
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            double tol = Math.Max(tolerance, 1e-9);
            var events = new List<IntersectionEvent>();
            // Each curve is taken as straight segments between the points GetPoints returns, so
            // spans between those points are not followed as curves. RhinoCommon intersects the
            // true curves.
            Point3d[] a = curveA.GetPoints(), b = curveB.GetPoints();
            for (int i = 0; i + 1 < a.Length; i++)
                for (int j = 0; j + 1 < b.Length; j++)
                {
                    var la = new Line(a[i], a[i + 1]);
                    var lb = new Line(b[j], b[j + 1]);
                    if (la.Length <= RhinoMath.ZeroTolerance || lb.Length <= RhinoMath.ZeroTolerance) continue;
                    if (Vector3d.CrossProduct(la.UnitTangent, lb.UnitTangent).Length < 1e-9)
                    {
                        // Collinear segments within the tolerance overlap over their shared span.
                        if (lb.DistanceTo(la.From, false) > tol) continue;
                        double s0 = la.ClosestParameter(lb.From), s1 = la.ClosestParameter(lb.To);
                        double lo = Math.Max(0, Math.Min(s0, s1)), hi = Math.Min(1, Math.Max(s0, s1));
                        if (hi < lo - tol / la.Length) continue;
                        if ((hi - lo) * la.Length <= tol)
                        {
                            Point3d p = la.PointAt(lo);
                            events.Add(new IntersectionEvent { PointA = p, PointB = p, ParameterA = i + lo });
                            continue;
                        }
                        events.Add(new IntersectionEvent
                        {
                            IsPoint = false,
                            PointA = la.PointAt(lo), PointB = la.PointAt(lo),
                            ParameterA = i + lo, OverlapA = new Interval(i + lo, i + hi),
                        });
                        continue;
                    }
                    if (!ClosestSegmentParameters(la, lb, out double ta, out double tb)) continue;
                    Point3d pa = la.PointAt(ta), pb = lb.PointAt(tb);
                    if (pa.DistanceTo(pb) > tol) continue;
                    events.Add(new IntersectionEvent { PointA = pa, PointB = pb, ParameterA = i + ta });
                }
            // A crossing at a shared vertex of two segments is one event.
            var unique = new List<IntersectionEvent>();
            foreach (var e in events.OrderBy(e => e.ParameterA))
                if (!e.IsPoint || !unique.Any(u => u.IsPoint && u.PointA.DistanceTo(e.PointA) <= tol)) unique.Add(e);
            return new CurveIntersections(unique);
        }

        private static bool ClosestSegmentParameters(Line a, Line b, out double ta, out double tb)
        {
            if (!LineLine(a, b, out ta, out tb)) return false;
            double eps = 1e-9;
            if (ta < -eps || ta > 1 + eps || tb < -eps || tb > 1 + eps) return false;
            ta = Math.Max(0, Math.Min(1, ta)); tb = Math.Max(0, Math.Min(1, tb));
            return true;
        }

        /// <summary>The parameters where two infinite lines come closest; false when parallel.</summary>
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b)
        {
            Vector3d u = lineA.Direction, v = lineB.Direction, w = lineA.From - lineB.From;
            double uu = u * u, uv = u * v, vv = v * v, uw = u * w, vw = v * w;
            double d = uu * vv - uv * uv;
            a = b = 0;
            if (Math.Abs(d) < 1e-18) return false;
            a = (uv * vw - vv * uw) / d;
            b = (uu * vw - uv * uw) / d;
            return true;
        }

        /// <summary>The parameter on the infinite line where it meets the plane.</summary>
        public static bool LinePlane(Line line, Plane plane, out double lineParameter)
        {
            double denominator = line.Direction * plane.ZAxis;
            lineParameter = 0;
            if (Math.Abs(denominator) < 1e-15) return false;
            lineParameter = ((plane.Origin - line.From) * plane.ZAxis) / denominator;
            return true;
        }

        /// <summary>Where the curve's segments cross the plane; null when nowhere.</summary>
        public static CurveIntersections CurvePlane(Curve curve, Plane plane, double tolerance)
        {
            var events = new List<IntersectionEvent>();
            Point3d[] p = curve.GetPoints();
            for (int i = 0; i + 1 < p.Length; i++)
            {
                double d0 = plane.DistanceTo(p[i]), d1 = plane.DistanceTo(p[i + 1]);
                if (Math.Abs(d0) <= tolerance && Math.Abs(d1) <= tolerance)
                {
                    events.Add(new IntersectionEvent { IsPoint = false, PointA = p[i], PointB = p[i], ParameterA = i, OverlapA = new Interval(i, i + 1) });
                    continue;
                }
                if ((d0 > tolerance && d1 > tolerance) || (d0 < -tolerance && d1 < -tolerance)) continue;
                double t = d0 == d1 ? 0 : d0 / (d0 - d1);
                Point3d x = new Line(p[i], p[i + 1]).PointAt(t);
                if (!events.Any(e => e.PointA.DistanceTo(x) <= tolerance))
                    events.Add(new IntersectionEvent { PointA = x, PointB = x, ParameterA = i + t });
            }
            return events.Count == 0 ? null : new CurveIntersections(events);
        }

        /// <summary>Where the curve crosses the brep's faces; overlaps are not looked for.</summary>
        public static bool CurveBrep(Curve curve, Brep brep, double tolerance, out Curve[] overlapCurves, out Point3d[] intersectionPoints)
        {
            // Overlap curves always come back empty, and only faces that TryGetPlane accepts are
            // tested. RhinoCommon also reports overlaps and intersects curved faces.
            overlapCurves = new Curve[0];
            var hits = new List<Point3d>();
            Point3d[] p = curve.GetPoints();
            foreach (var face in brep.faceList)
            {
                if (!face.TryGetPlane(out Plane plane)) continue;
                var outline = new PolylineCurve(face.Outline);
                for (int i = 0; i + 1 < p.Length; i++)
                {
                    var line = new Line(p[i], p[i + 1]);
                    if (!LinePlane(line, plane, out double t) || t < -1e-9 || t > 1 + 1e-9) continue;
                    Point3d x = line.PointAt(t);
                    if (outline.Contains(x, plane, tolerance) != PointContainment.Outside && !hits.Any(h => h.DistanceTo(x) <= tolerance)) hits.Add(x);
                }
            }
            intersectionPoints = hits.ToArray();
            return true;
        }

        /// <summary>Brep-brep intersections are not found by this stand-in.</summary>
        public static bool BrepBrep(Brep brepA, Brep brepB, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
        {
            intersectionCurves = new Curve[0];
            intersectionPoints = new Point3d[0];
            // Success is reported with empty results, where RhinoCommon would compute the
            // intersection curves and points.
            return true;
        }

        internal static List<(double t, Point3d point)> RayFaceHits(Ray3d ray, Brep brep)
        {
            var hits = new List<(double, Point3d)>();
            foreach (var face in brep.faceList)
            {
                if (!face.TryGetPlane(out Plane plane)) continue;
                var line = new Line(ray.Position, ray.Position + ray.Direction);
                if (!LinePlane(line, plane, out double t) || t <= 1e-9) continue;
                Point3d x = line.PointAt(t);
                if (new PolylineCurve(face.Outline).Contains(x, plane, 1e-9) != PointContainment.Outside) hits.Add((t, x));
            }
            return hits;
        }

        /// <summary>
        /// The first face the ray hits, among the planar faces of the breps; an empty array when
        /// it hits none. Reflections are not followed.
        /// </summary>
        public static Point3d[] RayShoot(Ray3d ray, IEnumerable<GeometryBase> geometry, int maxReflections)
        {
            // Only Brep items are tested, so surfaces in the list are skipped here. RhinoCommon's
            // RayShoot also hits surfaces.
            var hits = geometry.OfType<Brep>().SelectMany(b => RayFaceHits(ray, b)).OrderBy(h => h.t).ToList();
            return hits.Count == 0 ? new Point3d[0] : new[] { hits[0].point };
        }
    }
}
