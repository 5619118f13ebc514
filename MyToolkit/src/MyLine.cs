using System;
using System.Linq;

namespace MyToolkit
{
    /// <summary>
    /// Line class
    /// </summary>
    public struct MyLine
    {
        #region properties

        internal MyPoint mp_from;
        /// <summary>
        /// Start point of the line
        /// </summary>
        public MyPoint From
        {
            get { return mp_from; }
            set { mp_from = value; }
        }

        internal MyPoint mp_to;
        /// <summary>
        /// End point of the line
        /// </summary>
        public MyPoint To
        {
            get { return mp_to; }
            set { mp_to = value; }
        }
        /// <summary>
        /// The average of each coordinate of From and To: (0,0,0) and (4,2,0) give (2,1,0).
        /// </summary>
        public MyPoint MidPoint
        {
            get { return new MyPoint((mp_from.X + mp_to.X) / 2, (mp_from.Y + mp_to.Y) / 2, (mp_from.Z + mp_to.Z) / 2); }
        }
        public double Length
        {
            get { return From.DistanceTo(To); }
            // The setter ignores its value; Length always follows From and To.
            set { }
        }
        #endregion

        #region constructors
        /// <param name="from">Start point</param>
        /// <param name="to">End point</param>
        public MyLine(MyPoint from, MyPoint to)
        {
            mp_from = from;
            mp_to = to;

        }
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="line">A MyLine</param>
        public MyLine(MyLine line)
        {
            mp_from = new MyPoint(line.From);
            mp_to = new MyPoint(line.To);
        }
        /// <summary>
        /// Converted from a Rhino Line
        /// </summary>
        /// <param name="line">A Rhino Line</param>
        public MyLine(Rhino.Geometry.Line line)
        {
            mp_from = new MyPoint(line.From);
            mp_to = new MyPoint(line.To);
        }
        #endregion

        /// <summary>
        /// 输出成Rhino的线
        /// </summary>
        /// <returns></returns>
        public Rhino.Geometry.Line ToRhinoLine()
        {
            Rhino.Geometry.Point3d from = new Rhino.Geometry.Point3d(mp_from.X, mp_from.Y, mp_from.Z);
            Rhino.Geometry.Point3d to = new Rhino.Geometry.Point3d(mp_to.X, mp_to.Y, mp_to.Z);
            return new Rhino.Geometry.Line(from, to);
        }


        #region Methods

        /// <summary>Convert a line instance to its string representation.</summary>
        /// <returns>The string representation for the line instance.</returns>
        public override string ToString()
        {
            return "MyLine[From:" + this.From.ToString() + "To:" + this.To.ToString() + "]";
        }
        #endregion
    }
}
