using System;
using System.Globalization;
using Rhino.Geometry;

namespace MyToolkit
{
    /// <summary>
    /// Represents a vector in 3d space.
    /// </summary>
    public struct MyVector
    {
        #region properties

        /// <summary>
        /// Gets or sets the X component of the vector.
        /// </summary>
        public double DeltaX { get; set; }

        /// <summary>
        /// Gets or sets the Y component of the vector.
        /// </summary>
        public double DeltaY { get; set; }

        /// <summary>
        /// Gets or sets the Z component of the vector.
        /// </summary>
        public double DeltaZ { get; set; }
        #endregion

        public static MyVector RhinoX { get { return new MyVector(1.0, 0.0, 0.0); } }

        public static MyVector RhinoY { get { return new MyVector(0.0, 1.0, 0.0); } }

        public static MyVector RhinoZ { get { return new MyVector(0.0, 0.0, 1.0); } }

        #region constructors
        public MyVector(double deltaX, double deltaY, double deltaZ)
        {
            this.DeltaX = deltaX;
            this.DeltaY = deltaY;
            this.DeltaZ = deltaZ;
        }

        public MyVector(MyVector vector) : this(vector.DeltaX, vector.DeltaY, vector.DeltaZ) { }

        public MyVector(Vector3d vector) : this(vector.X, vector.Y, vector.Z) { }
        #endregion

        public static MyVector operator *(MyVector vector, double t)
        {
            return new MyVector(vector.DeltaX * t, vector.DeltaY * t, vector.DeltaZ * t);
        }

        public static MyVector operator *(double t, MyVector vector)
        {
            return vector * t;
        }

        public static MyVector operator +(MyVector vector1, MyVector vector2)
        {
            return new MyVector(vector1.DeltaX + vector2.DeltaX, vector1.DeltaY + vector2.DeltaY, vector1.DeltaZ + vector2.DeltaZ);
        }

        /// <summary>
        /// Reads back the text that ToString writes, "MyVector (x,y,z)", as the database keeps it.
        /// </summary>
        public static explicit operator MyVector(string text)
        {
            string[] parts = text.Substring(text.IndexOf('(') + 1).TrimEnd(')').Split(',');
            return new MyVector(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[2], CultureInfo.InvariantCulture));
        }

        #region Methods
        /// <summary>
        /// Scales the vector to length 1; a zero vector stays as it is.
        /// </summary>
        public void Unitize()
        {
            double length = Math.Sqrt(DeltaX * DeltaX + DeltaY * DeltaY + DeltaZ * DeltaZ);
            if (length > 0)
            {
                DeltaX /= length;
                DeltaY /= length;
                DeltaZ /= length;
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "MyVector ({0},{1},{2})", this.DeltaX, this.DeltaY, this.DeltaZ);
        }
        #endregion
    }

    /// <summary>
    /// A 4x4 transformation matrix, row by row (m_rc).
    /// </summary>
    public struct MyTransform
    {
        public double m_00, m_01, m_02, m_03;
        public double m_10, m_11, m_12, m_13;
        public double m_20, m_21, m_22, m_23;
        public double m_30, m_31, m_32, m_33;
    }
}
