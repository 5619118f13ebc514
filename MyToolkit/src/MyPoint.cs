using System;
using System.Linq;
using Rhino.Geometry;
using MathNet.Numerics.LinearAlgebra;
namespace MyToolkit
{
    /// <summary>
    /// Represents a point in 3d space.
    /// </summary>
    public struct MyPoint
    {
        #region properties

        internal double x;

        /// <summary>
        /// Gets or sets the X coordinate of the point.
        /// </summary>
        public double X
        {
            get { return x; }
            set { x = value; }
        }
        internal double y;

        /// <summary>
        /// Gets or sets the Y coordinate of the point.
        /// </summary>
        public double Y
        {
            get { return y; }
            set { y = value; }
        }
        internal double z;

        /// <summary>
        /// Gets or sets the Z coordinate of the point.
        /// </summary>
        public double Z
        {
            get { return z; }
            set { z = value; }
        }
        #endregion
        public static MyPoint WorldOrigin
        {
            get
            {
                return new MyPoint(0.0, 0.0, 0.0);
            }
        }

        #region constructors
        /// <summary>
        /// Constructs a new point from a set of three coordinates.
        /// </summary>
        /// <param name="valuex">X coordinate.</param>
        /// <param name="valuey">Y coordinate.</param>
        /// <param name="valuez">Z coordinate.</param>

        public MyPoint(double valuex, double valuey, double valuez)
        {
            this.x = valuex;
            this.y = valuey;
            this.z = valuez;
        }
        /// <summary>
        /// Constructs a new point clone.
        /// </summary>
        /// <param name="point">Instance of Point to clone.</param>
        public MyPoint(MyPoint point)
        {
            this.x = point.X;
            this.y = point.Y;
            this.z = point.Z;
        }

        public MyPoint(Rhino.Geometry.Point3d point)
        {
            this.x = point.X;
            this.y = point.Y;
            this.z = point.Z;
        }
        #endregion

        /// <summary>
        /// Point and Point difference results in their delta Vector.
        /// </summary>
        /// <param name="point1">Subtrahend.</param>
        /// <param name="point2">Subtractor.</param>
        /// <returns>Delta Vector that is the difference.</returns>
        public static MyVector operator -(MyPoint point1, MyPoint point2)
        {
            return new MyVector(point1.X - point2.X, point1.Y - point2.Y, point1.Z - point2.Z);
        }

        /// <summary>
        /// Point and Vector addition results in the end Point of the draw Vector.
        /// </summary>
        /// <param name="point">Initial starting Point.</param>
        /// <param name="vector">Draw Vector.</param>
        /// <returns>End Point.</returns>
        public static MyPoint operator +(MyPoint point, MyVector vector)
        {
            return new MyPoint(point.X + vector.DeltaX, point.Y + vector.DeltaY, point.Z + vector.DeltaZ);
        }

        #region Methods



        /// <summary>
        /// Transform a point using a given transformation.
        /// </summary>
        /// <param name="xform">Transformation to apply.</param>
        public void Transform(MyTransform xform)
        {
            // Homogeneous row: d is the w term, and the result is divided by it for projective
            // transforms.
            double d = xform.m_30 * x + xform.m_31 * y + xform.m_32 * z + xform.m_33;
            // When w is zero, d stays 0 and the point collapses to the origin.
            if (d != 0) { d = 1 / d; } else { }
            double newX = d * (xform.m_00 * x + xform.m_01 * y + xform.m_02 * z + xform.m_03);
            double newY = d * (xform.m_10 * x + xform.m_11 * y + xform.m_12 * z + xform.m_13);
            double newZ = d * (xform.m_20 * x + xform.m_21 * y + xform.m_22 * z + xform.m_23);
            x = newX;
            y = newY;
            z = newZ;
        }


        /// <summary>Convert a point instance to its string representation</summary>
        /// <returns>The string representation of the point instance</returns>
        public override string ToString()
        {
            return string.Format("MyPoint ({0},{1},{2})", new object[] { this.X, this.Y, this.Z });
        }

        ///<summary>
        ///Distance from a point to another point.
        /// </summary>
        /// <param name="other">the target point.</param>
        /// <returns>Distance.</returns>

        public double DistanceTo(MyPoint other)
        {
            // 计算两个点之间的坐标差异
            double deltaX = this.X - other.X;
            double deltaY = this.Y - other.Y;
            double deltaZ = this.Z - other.Z;

            // 计算欧几里得距离
            double distance = Math.Sqrt(Math.Pow(deltaX, 2) + Math.Pow(deltaY, 2) + Math.Pow(deltaZ, 2));

            // 返回距离值
            return distance;
        }
        public double ToLineDistance(MyLine line)
        {
            // Calculate the distance between the point and the line: the cross product's length over the line's length
            double dx = line.To.X - line.From.X, dy = line.To.Y - line.From.Y, dz = line.To.Z - line.From.Z;
            double px = this.X - line.From.X, py = this.Y - line.From.Y, pz = this.Z - line.From.Z;
            double crossLength = Math.Sqrt(Math.Pow(py * dz - pz * dy, 2) + Math.Pow(pz * dx - px * dz, 2) + Math.Pow(px * dy - py * dx, 2));
            double denominator = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            double distance = (crossLength) / denominator;


            return distance;
        }
        public double ToSegmentDistance(MyLine segment)
        {
            // Calculate the distance from the point to the line
            double distance_ = ToLineDistance(segment);
            double bottom = segment.From.DistanceTo(segment.To);

            // Calculate the parameter t
            double t = ((this.X - segment.From.X) * (segment.To.X - segment.From.X) + (this.Y - segment.From.Y) * (segment.To.Y - segment.From.Y) + (this.Z - segment.From.Z) * (segment.To.Z - segment.From.Z)) / (bottom * bottom);

            // Check if the parameter t is within the segment range
            if (t >= 0 && t <= 1)
            {
                return distance_;
            }
            else
            {
                // Calculate the distance from the point to the starting point and the end point of the segment
                double distance1 = DistanceTo(segment.From);
                double distance2 = DistanceTo(segment.To);

                // Return the minimum distance
                return Math.Min(distance1, distance2);
            }
        }
        /// <summary>
        /// Determines whether two Point structures are equal, using a tolerance value.
        /// </summary>
        /// <param name="other">point</param>
        /// <param name="tolerance">tolerance</param>
        /// <returns></returns>
        public bool EqualWithinTolerance(MyPoint other, double tolerance)
        {
            if (Math.Abs(this.x - other.x) < tolerance && Math.Abs(this.y - other.y) < tolerance && Math.Abs(this.z - other.z) < tolerance)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
