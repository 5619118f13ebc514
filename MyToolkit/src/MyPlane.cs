/*
 * Holds a plane as an origin and three axis vectors, and converts between this form and a Rhino
 * plane. Each constructor builds new point and vector values from its input's components, and
 * ToRhinoPlane and ToString read those properties back.
 */
using Rhino.Geometry;
using MathNet.Numerics.LinearAlgebra;

namespace MyToolkit
{
    public struct MyPlane
    {
        public MyPoint Origin { get; set; }

        public MyVector XAxis { get; set; }

        public MyVector YAxis { get; set; }

        public MyVector ZAxis { get; set; }

        /// <summary>
        /// No check ties the axes together: they need not be perpendicular, and ZAxis may differ
        /// from the cross product of X and Y.
        /// </summary>
        public MyPlane(MyPoint origin, MyVector xAxis, MyVector yAxis, MyVector zAxis)
        {
            Origin = new MyPoint(origin.X, origin.Y, origin.Z);
            XAxis = new MyVector(xAxis.DeltaX, xAxis.DeltaY, xAxis.DeltaZ);
            YAxis = new MyVector(yAxis.DeltaX, yAxis.DeltaY, yAxis.DeltaZ);
            ZAxis = new MyVector(zAxis.DeltaX, zAxis.DeltaY, zAxis.DeltaZ);
            // Calling Unitize through a property acts on a returned copy of the struct, so the
            // stored axes keep their input lengths.
            this.XAxis.Unitize();
            this.YAxis.Unitize();
            this.ZAxis.Unitize();

        }
        /// <summary>
        /// The copy's axes are built as new vectors, so later changes to either plane do not reach
        /// the other.
        /// </summary>
        public MyPlane(MyPlane plane)
        {
            this.Origin = new MyPoint(plane.Origin);
            this.XAxis = new MyVector(plane.XAxis);
            this.YAxis = new MyVector(plane.YAxis);
            this.ZAxis = new MyVector(plane.ZAxis);
            this.XAxis.Unitize();
            this.YAxis.Unitize();
            this.ZAxis.Unitize();

        }
        public MyPlane(Plane plane)
        {
            this.Origin = new MyPoint(plane.Origin);
            this.XAxis = new MyVector(plane.XAxis);
            this.YAxis = new MyVector(plane.YAxis);
            this.ZAxis = new MyVector(plane.ZAxis);
            this.XAxis.Unitize();
            this.YAxis.Unitize();
            this.ZAxis.Unitize();

        }
        /// <summary>
        /// A new value is built on every read, so changing a returned plane leaves later reads at
        /// the world origin with unit X, Y and Z.
        /// </summary>
        public static MyPlane Original
        {
            get
            {
                // Built through the object initializer, so the unit axes are stored as given.
                return new MyPlane
                {
                    Origin = MyPoint.WorldOrigin,
                    XAxis = MyVector.RhinoX,
                    YAxis = MyVector.RhinoY,
                    ZAxis = MyVector.RhinoZ
                };
            }
        }



        public Plane ToRhinoPlane()
        {
            Vector3d xAxis = new Vector3d(this.XAxis.DeltaX, this.XAxis.DeltaY, this.XAxis.DeltaZ);
            Vector3d yAxis = new Vector3d(this.YAxis.DeltaX, this.YAxis.DeltaY, this.YAxis.DeltaZ);
            Vector3d zAxis = new Vector3d(this.ZAxis.DeltaX, this.ZAxis.DeltaY, this.ZAxis.DeltaZ);
            // Only X and Y axes pass to the Rhino plane, which derives its own normal; ZAxis is
            // ignored.
            Plane ret = new Plane(new Point3d(this.Origin.X, this.Origin.Y, this.Origin.Z), xAxis, yAxis);

            return ret;
        }


        /// <summary>
        /// Only the origin is printed, so planes at the same point with different axes give the
        /// same text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("MyPlane at ({0},{1},{2})",
                Origin.X,
                Origin.Y,
                Origin.Z
                );
        }
    }
}
