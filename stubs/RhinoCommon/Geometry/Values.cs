// Stand-in for Rhino's SDK (RhinoCommon), written from the calls this project makes: the small
// value types and their math.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino
{
    public static class RhinoMath
    {
        /// <summary>
        /// Smaller than RhinoCommon's ZeroTolerance, which is 2^-32 (about 2.3e-10). Lengths
        /// between the two values count as non-zero here but as zero in Rhino.
        /// </summary>
        public const double ZeroTolerance = 1e-12;
        public const double UnsetValue = -1.23432101234321e+308;
        public const int UnsetIntIndex = -2147483647;
    }
}

namespace Rhino.Geometry
{
    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Point3d point) : this(point.X, point.Y, point.Z) { }
        public Point3d(Vector3d vector) : this(vector.X, vector.Y, vector.Z) { }
        public Point3d(Point3f point) : this(point.X, point.Y, point.Z) { }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        /// <summary>
        /// Only X is compared with UnsetValue, and infinite coordinates pass. RhinoCommon checks
        /// each coordinate against unset and non-finite values.
        /// </summary>
        public bool IsValid => X != RhinoMath.UnsetValue && !double.IsNaN(X) && !double.IsNaN(Y) && !double.IsNaN(Z);

        public double DistanceTo(Point3d other) { return (this - other).Length; }
        public double DistanceToSquared(Point3d other) { return (this - other).SquareLength; }
        public void Transform(Transform xform) { this = xform * this; }

        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }
        public static Point3d operator +(Vector3d v, Point3d p) { return p + v; }
        public static Point3d operator +(Point3d a, Point3d b) { return new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Point3d operator -(Point3d p, Vector3d v) { return new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z); }
        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Point3d operator -(Point3d p) { return new Point3d(-p.X, -p.Y, -p.Z); }
        public static Point3d operator *(Point3d p, double t) { return new Point3d(p.X * t, p.Y * t, p.Z * t); }
        public static Point3d operator *(double t, Point3d p) { return p * t; }
        public static Point3d operator /(Point3d p, double t) { return new Point3d(p.X / t, p.Y / t, p.Z / t); }
        public static bool operator ==(Point3d a, Point3d b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Point3d a, Point3d b) { return !(a == b); }
        public static implicit operator Point3d(Point3f p) { return new Point3d(p); }
        public static explicit operator Vector3d(Point3d p) { return new Vector3d(p.X, p.Y, p.Z); }

        public bool Equals(Point3d other) { return this == other; }
        public override bool Equals(object obj) { return obj is Point3d p && this == p; }
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z); }
    }

    public struct Point3f
    {
        public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z); }
    }

    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Vector3d : IEquatable<Vector3d>
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(Vector3d vector) : this(vector.X, vector.Y, vector.Z) { }
        public Vector3d(Point3d point) : this(point.X, point.Y, point.Z) { }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public double Length => Math.Sqrt(SquareLength);
        public double SquareLength => X * X + Y * Y + Z * Z;
        /// <summary>
        /// As with Point3d.IsValid, only X is compared with UnsetValue and infinities pass, unlike
        /// RhinoCommon, which checks every coordinate.
        /// </summary>
        public bool IsValid => X != RhinoMath.UnsetValue && !double.IsNaN(X) && !double.IsNaN(Y) && !double.IsNaN(Z);

        public bool Unitize()
        {
            double length = Length;
            if (length <= RhinoMath.ZeroTolerance || !IsValid) return false;
            X /= length; Y /= length; Z /= length;
            return true;
        }

        public void Reverse() { X = -X; Y = -Y; Z = -Z; }

        public void Transform(Transform xform)
        {
            Point3d p = xform * new Point3d(X, Y, Z);
            Point3d o = xform * Point3d.Origin;
            this = p - o;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) { return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }
        public static double Multiply(Vector3d a, Vector3d b) { return a * b; }

        /// <summary>The angle between two vectors, from 0 to pi.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            double l = a.Length * b.Length;
            if (l <= 0) return RhinoMath.UnsetValue;
            return Math.Acos(Math.Max(-1, Math.Min(1, (a * b) / l)));
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3d operator -(Vector3d v) { return new Vector3d(-v.X, -v.Y, -v.Z); }
        public static Vector3d operator *(Vector3d v, double t) { return new Vector3d(v.X * t, v.Y * t, v.Z * t); }
        public static Vector3d operator *(double t, Vector3d v) { return v * t; }
        public static double operator *(Vector3d a, Vector3d b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        public static Vector3d operator /(Vector3d v, double t) { return new Vector3d(v.X / t, v.Y / t, v.Z / t); }
        public static bool operator ==(Vector3d a, Vector3d b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3d a, Vector3d b) { return !(a == b); }
        public static explicit operator Point3d(Vector3d v) { return new Point3d(v.X, v.Y, v.Z); }

        public bool Equals(Vector3d other) { return this == other; }
        public override bool Equals(object obj) { return obj is Vector3d v && this == v; }
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z); }
    }

    public struct Interval
    {
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        public double T0 { get; set; }
        public double T1 { get; set; }
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Length => T1 - T0;
        public double Mid => (T0 + T1) / 2;
        public double ParameterAt(double normalized) { return T0 + normalized * (T1 - T0); }
    }

    public struct Plane
    {
        private Vector3d xAxis, yAxis, zAxis;

        public Plane(Point3d origin, Vector3d normal)
        {
            Vector3d z = normal; z.Unitize();
            // Any X square to the normal: world X projected, or world Y when the normal is X.
            Vector3d x = Math.Abs(z.X) < 0.9 ? Vector3d.XAxis - (Vector3d.XAxis * z) * z : Vector3d.YAxis - (Vector3d.YAxis * z) * z;
            x.Unitize();
            Origin = origin; xAxis = x; zAxis = z; yAxis = Vector3d.CrossProduct(z, x);
        }

        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Vector3d x = xDirection; x.Unitize();
            Vector3d z = Vector3d.CrossProduct(xDirection, yDirection); z.Unitize();
            Origin = origin; xAxis = x; zAxis = z; yAxis = Vector3d.CrossProduct(z, x);
        }

        public Plane(Plane plane) { this = plane; }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get => xAxis; set => xAxis = value; }
        public Vector3d YAxis { get => yAxis; set => yAxis = value; }
        public Vector3d ZAxis { get => zAxis; set => zAxis = value; }
        public Vector3d Normal => zAxis;
        public double OriginY { get => Origin.Y; set => Origin = new Point3d(Origin.X, value, Origin.Z); }
        /// <summary>
        /// Only the origin and the lengths of the X and Y axes are checked. RhinoCommon also
        /// requires the frame to be orthonormal and right-handed.
        /// </summary>
        public bool IsValid => Origin.IsValid && xAxis.Length > 0.5 && yAxis.Length > 0.5;

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public static Plane Unset => new Plane { Origin = Point3d.Unset, xAxis = Vector3d.Unset, yAxis = Vector3d.Unset, zAxis = Vector3d.Unset };

        public Point3d PointAt(double u, double v) { return Origin + u * xAxis + v * yAxis; }
        public Point3d PointAt(double u, double v, double w) { return Origin + u * xAxis + v * yAxis + w * zAxis; }

        public bool ClosestParameter(Point3d point, out double s, out double t)
        {
            Vector3d d = point - Origin;
            s = d * xAxis; t = d * yAxis;
            return true;
        }

        public Point3d ClosestPoint(Point3d point) { ClosestParameter(point, out double s, out double t); return PointAt(s, t); }
        public double DistanceTo(Point3d point) { return (point - Origin) * zAxis; }

        public bool Translate(Vector3d delta) { Origin += delta; return true; }
        public bool Rotate(double angle, Vector3d axis) { return Rotate(angle, axis, Origin); }
        public bool Rotate(double angle, Vector3d axis, Point3d centerOfRotation) { return Transform(Geometry.Transform.Rotation(angle, axis, centerOfRotation)); }

        public bool Transform(Transform xform)
        {
            Point3d o = xform * Origin;
            Vector3d x = (xform * (Origin + xAxis)) - o, y = (xform * (Origin + yAxis)) - o;
            this = new Plane(o, x, y);
            return true;
        }

        /// <summary>The point's coordinates on the plane (X, Y) and its height over it (Z).</summary>
        public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
        {
            Vector3d d = ptSample - Origin;
            ptPlane = new Point3d(d * xAxis, d * yAxis, d * zAxis);
            return true;
        }

        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "Origin={0} XAxis={1} YAxis={2}", Origin, xAxis, yAxis); }
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Line(double x0, double y0, double z0, double x1, double y1, double z1) : this(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)) { }
        public Line(Point3d start, Vector3d direction, double length)
        {
            Vector3d d = direction; d.Unitize();
            From = start; To = start + d * length;
        }

        public Point3d From { get; set; }
        public Point3d To { get; set; }
        public double FromX { get => From.X; set => From = new Point3d(value, From.Y, From.Z); }
        public double FromY { get => From.Y; set => From = new Point3d(From.X, value, From.Z); }
        public double FromZ { get => From.Z; set => From = new Point3d(From.X, From.Y, value); }
        public double ToX { get => To.X; set => To = new Point3d(value, To.Y, To.Z); }
        public double ToY { get => To.Y; set => To = new Point3d(To.X, value, To.Z); }
        public double ToZ { get => To.Z; set => To = new Point3d(To.X, To.Y, value); }
        public double Length => From.DistanceTo(To);
        public Vector3d Direction => To - From;
        public Vector3d UnitTangent { get { Vector3d d = Direction; d.Unitize(); return d; } }
        public bool IsValid => From.IsValid && To.IsValid && From != To;
        public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);

        public Point3d PointAt(double t) { return From + (To - From) * t; }

        public double ClosestParameter(Point3d point)
        {
            Vector3d d = Direction;
            double l2 = d.SquareLength;
            return l2 == 0 ? 0 : ((point - From) * d) / l2;
        }

        public Point3d ClosestPoint(Point3d point, bool limitToFiniteSegment)
        {
            double t = ClosestParameter(point);
            if (limitToFiniteSegment) t = Math.Max(0, Math.Min(1, t));
            return PointAt(t);
        }

        public double DistanceTo(Point3d point, bool limitToFiniteSegment) { return ClosestPoint(point, limitToFiniteSegment).DistanceTo(point); }

        /// <summary>Lengthens the line by the given distances at its start and its end.</summary>
        public bool Extend(double startLength, double endLength)
        {
            Vector3d d = UnitTangent;
            Point3d from = From - d * startLength, to = To + d * endLength;
            From = from; To = to;
            return true;
        }

        public void Flip() { Point3d p = From; From = To; To = p; }
        public bool Transform(Transform xform) { From = xform * From; To = xform * To; return true; }
        public NurbsCurve ToNurbsCurve() { return new NurbsCurve(new[] { From, To }); }
        public override string ToString() { return From + "," + To; }
    }

    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ) : this(new Point3d(minX, minY, minZ), new Point3d(maxX, maxY, maxZ)) { }

        public BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            foreach (Point3d p in points) Union(p);
        }

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        /// <summary>
        /// Returns the empty box, while RhinoCommon's Unset holds unset coordinates; IsValid is
        /// false for both.
        /// </summary>
        public static BoundingBox Unset => Empty;
        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => (Min + Max) / 2;
        public Vector3d Diagonal => Max - Min;

        public void Union(Point3d p)
        {
            if (!IsValid) { Min = p; Max = p; return; }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            Union(other.Min); Union(other.Max);
        }

        public static BoundingBox Union(BoundingBox a, BoundingBox b) { a.Union(b); return a; }

        public bool Contains(Point3d p) { return IsValid && p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y && p.Z >= Min.Z && p.Z <= Max.Z; }

        public Point3d Corner(bool minX, bool minY, bool minZ)
        {
            return new Point3d(minX ? Min.X : Max.X, minY ? Min.Y : Max.Y, minZ ? Min.Z : Max.Z);
        }

        /// <summary>The eight corners: the bottom four counter-clockwise from Min, then the top four.</summary>
        public Point3d[] GetCorners()
        {
            return new[] { Corner(true, true, true), Corner(false, true, true), Corner(false, false, true), Corner(true, false, true), Corner(true, true, false), Corner(false, true, false), Corner(false, false, false), Corner(true, false, false) };
        }

        /// <summary>0 for a box, 1 flat in one direction, 2 a line, 3 a point, 4 invalid.</summary>
        public int IsDegenerate(double tolerance)
        {
            if (!IsValid) return 4;
            Vector3d d = Diagonal;
            return (d.X <= tolerance ? 1 : 0) + (d.Y <= tolerance ? 1 : 0) + (d.Z <= tolerance ? 1 : 0);
        }

        public bool Transform(Transform xform) { this = new BoundingBox(GetCorners().Select(p => xform * p)); return true; }
        public Brep ToBrep() { return Brep.CreateFromBox(this); }
        public override string ToString() { return Min + " - " + Max; }
    }

    /// <summary>A 4x4 matrix acting on points written as columns.</summary>
    public struct Transform
    {
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;

        public Transform(double diagonal) : this()
        {
            M00 = M11 = M22 = diagonal; M33 = 1;
        }

        public static Transform Identity => new Transform(1);

        private double[] ToArray() { return new[] { M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33 }; }

        private static Transform FromArray(double[] m)
        {
            return new Transform { M00 = m[0], M01 = m[1], M02 = m[2], M03 = m[3], M10 = m[4], M11 = m[5], M12 = m[6], M13 = m[7], M20 = m[8], M21 = m[9], M22 = m[10], M23 = m[11], M30 = m[12], M31 = m[13], M32 = m[14], M33 = m[15] };
        }

        public static Transform Translation(Vector3d motion)
        {
            Transform t = Identity;
            t.M03 = motion.X; t.M13 = motion.Y; t.M23 = motion.Z;
            return t;
        }

        /// <summary>Rotation by the angle (radians) about the axis through the centre (Rodrigues).</summary>
        public static Transform Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d k = axis; k.Unitize();
            double c = Math.Cos(angle), s = Math.Sin(angle), v = 1 - c;
            Transform r = Identity;
            r.M00 = c + k.X * k.X * v; r.M01 = k.X * k.Y * v - k.Z * s; r.M02 = k.X * k.Z * v + k.Y * s;
            r.M10 = k.Y * k.X * v + k.Z * s; r.M11 = c + k.Y * k.Y * v; r.M12 = k.Y * k.Z * v - k.X * s;
            r.M20 = k.Z * k.X * v - k.Y * s; r.M21 = k.Z * k.Y * v + k.X * s; r.M22 = c + k.Z * k.Z * v;
            return Translation((Vector3d)center) * r * Translation(-(Vector3d)center);
        }

        public static Transform Scale(Point3d anchor, double scaleFactor)
        {
            Transform s = new Transform(scaleFactor);
            return Translation((Vector3d)anchor) * s * Translation(-(Vector3d)anchor);
        }

        /// <summary>Reflection in the plane through the point with the given normal.</summary>
        public static Transform Mirror(Point3d pointOnMirrorPlane, Vector3d normalToMirrorPlane)
        {
            Vector3d n = normalToMirrorPlane; n.Unitize();
            Transform m = Identity;
            m.M00 = 1 - 2 * n.X * n.X; m.M01 = -2 * n.X * n.Y; m.M02 = -2 * n.X * n.Z;
            m.M10 = -2 * n.Y * n.X; m.M11 = 1 - 2 * n.Y * n.Y; m.M12 = -2 * n.Y * n.Z;
            m.M20 = -2 * n.Z * n.X; m.M21 = -2 * n.Z * n.Y; m.M22 = 1 - 2 * n.Z * n.Z;
            return Translation((Vector3d)pointOnMirrorPlane) * m * Translation(-(Vector3d)pointOnMirrorPlane);
        }

        /// <summary>Moves geometry on the first plane to the same place on the second.</summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            return ChangeBasis(plane1, Plane.WorldXY) * ChangeBasis(Plane.WorldXY, plane0);
        }

        /// <summary>Takes coordinates on plane0 to coordinates on plane1.</summary>
        public static Transform ChangeBasis(Plane plane0, Plane plane1)
        {
            // World from plane0 coordinates, then plane1 coordinates from world.
            Transform toWorld = Identity;
            toWorld.M00 = plane0.XAxis.X; toWorld.M01 = plane0.YAxis.X; toWorld.M02 = plane0.ZAxis.X; toWorld.M03 = plane0.Origin.X;
            toWorld.M10 = plane0.XAxis.Y; toWorld.M11 = plane0.YAxis.Y; toWorld.M12 = plane0.ZAxis.Y; toWorld.M13 = plane0.Origin.Y;
            toWorld.M20 = plane0.XAxis.Z; toWorld.M21 = plane0.YAxis.Z; toWorld.M22 = plane0.ZAxis.Z; toWorld.M23 = plane0.Origin.Z;
            Transform fromWorld = Identity;
            fromWorld.M00 = plane1.XAxis.X; fromWorld.M01 = plane1.XAxis.Y; fromWorld.M02 = plane1.XAxis.Z;
            fromWorld.M10 = plane1.YAxis.X; fromWorld.M11 = plane1.YAxis.Y; fromWorld.M12 = plane1.YAxis.Z;
            fromWorld.M20 = plane1.ZAxis.X; fromWorld.M21 = plane1.ZAxis.Y; fromWorld.M22 = plane1.ZAxis.Z;
            return fromWorld * Translation(-(Vector3d)plane1.Origin) * toWorld;
        }

        public static Transform operator *(Transform a, Transform b)
        {
            double[] x = a.ToArray(), y = b.ToArray(), r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
            return FromArray(r);
        }

        public static Point3d operator *(Transform m, Point3d p)
        {
            double w = m.M30 * p.X + m.M31 * p.Y + m.M32 * p.Z + m.M33;
            if (w == 0) w = 1;
            return new Point3d((m.M00 * p.X + m.M01 * p.Y + m.M02 * p.Z + m.M03) / w, (m.M10 * p.X + m.M11 * p.Y + m.M12 * p.Z + m.M13) / w, (m.M20 * p.X + m.M21 * p.Y + m.M22 * p.Z + m.M23) / w);
        }

        public static bool operator ==(Transform a, Transform b) { return a.ToArray().SequenceEqual(b.ToArray()); }
        public static bool operator !=(Transform a, Transform b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Transform t && this == t; }
        public override int GetHashCode() { return ToArray().Aggregate(17, (h, v) => h * 31 + v.GetHashCode()); }

        public bool TryGetInverse(out Transform inverse)
        {
            double[] m = ToArray(), inv = new double[16];
            // Gauss-Jordan elimination on [m | I].
            double[,] a = new double[4, 8];
            for (int i = 0; i < 4; i++) { for (int j = 0; j < 4; j++) a[i, j] = m[i * 4 + j]; a[i, i + 4] = 1; }
            for (int c = 0; c < 4; c++)
            {
                int pivot = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[pivot, c])) pivot = r;
                if (Math.Abs(a[pivot, c]) < 1e-14) { inverse = Identity; return false; }
                for (int j = 0; j < 8; j++) { double t = a[c, j]; a[c, j] = a[pivot, j]; a[pivot, j] = t; }
                double d = a[c, c];
                for (int j = 0; j < 8; j++) a[c, j] /= d;
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double f = a[r, c];
                    for (int j = 0; j < 8; j++) a[r, j] -= f * a[c, j];
                }
            }
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) inv[i * 4 + j] = a[i, j + 4];
            inverse = FromArray(inv);
            return true;
        }
    }

    public struct Ray3d
    {
        public Ray3d(Point3d position, Vector3d direction) { Position = position; Direction = direction; }
        public Point3d Position { get; }
        public Vector3d Direction { get; }
    }

    public struct Circle
    {
        public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.ZAxis), radius) { }
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
        public Plane Plane { get; set; }
        public double Radius { get; set; }
        public Point3d Center => Plane.Origin;
        public Point3d PointAt(double t) { return Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t)); }

        /// <summary>The circle as a closed curve of 64 points along it.</summary>
        public NurbsCurve ToNurbsCurve()
        {
            var c = this;
            // Sixty-five points are made, and the last equals the first to close the loop, so the
            // result is a polygon through points on the circle. RhinoCommon returns an exact
            // rational NURBS circle.
            return new NurbsCurve(Enumerable.Range(0, 65).Select(i => c.PointAt(2 * Math.PI * (i % 64) / 64)));
        }
    }

    public struct Rectangle3d
    {
        public Rectangle3d(Plane plane, double width, double height) : this(plane, new Interval(0, width), new Interval(0, height)) { }
        public Rectangle3d(Plane plane, Interval width, Interval height) { Plane = plane; X = width; Y = height; }
        public Rectangle3d(Plane plane, Point3d cornerA, Point3d cornerB)
        {
            plane.ClosestParameter(cornerA, out double u0, out double v0);
            plane.ClosestParameter(cornerB, out double u1, out double v1);
            Plane = plane; X = new Interval(u0, u1); Y = new Interval(v0, v1);
        }

        public Plane Plane { get; }
        public Interval X { get; }
        public Interval Y { get; }
        public double Width => Math.Abs(X.Length);
        public double Height => Math.Abs(Y.Length);
        public double Area => Width * Height;
        public Point3d Center => Plane.PointAt(X.Mid, Y.Mid);

        public Point3d Corner(int index)
        {
            switch (index)
            {
                case 0: return Plane.PointAt(X.T0, Y.T0);
                case 1: return Plane.PointAt(X.T1, Y.T0);
                case 2: return Plane.PointAt(X.T1, Y.T1);
                default: return Plane.PointAt(X.T0, Y.T1);
            }
        }

        public Polyline ToPolyline() { return new Polyline(new[] { Corner(0), Corner(1), Corner(2), Corner(3), Corner(0) }); }
        public NurbsCurve ToNurbsCurve() { return ToPolyline().ToNurbsCurve(); }
    }

    public struct Box
    {
        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize) { Plane = basePlane; X = xSize; Y = ySize; Z = zSize; }
        public Box(BoundingBox bbox) : this(Plane.WorldXY, new Interval(bbox.Min.X, bbox.Max.X), new Interval(bbox.Min.Y, bbox.Max.Y), new Interval(bbox.Min.Z, bbox.Max.Z)) { }

        public static Box Unset => new Box(Plane.Unset, new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue), new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue), new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue));
        public Plane Plane { get; }
        public Interval X { get; }
        public Interval Y { get; }
        public Interval Z { get; }
        public BoundingBox BoundingBox => Plane.IsValid ? new BoundingBox(GetCorners()) : BoundingBox.Empty;

        public Point3d[] GetCorners()
        {
            var b = this;
            return new[] { b.Plane.PointAt(X.T0, Y.T0, Z.T0), b.Plane.PointAt(X.T1, Y.T0, Z.T0), b.Plane.PointAt(X.T1, Y.T1, Z.T0), b.Plane.PointAt(X.T0, Y.T1, Z.T0), b.Plane.PointAt(X.T0, Y.T0, Z.T1), b.Plane.PointAt(X.T1, Y.T0, Z.T1), b.Plane.PointAt(X.T1, Y.T1, Z.T1), b.Plane.PointAt(X.T0, Y.T1, Z.T1) };
        }

        public Brep ToBrep()
        {
            Point3d[] c = GetCorners();
            return Brep.CreateFromPolylineExtrusion(new Polyline(new[] { c[0], c[1], c[2], c[3], c[0] }), c[4] - c[0]);
        }
    }
}
