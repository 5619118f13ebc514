// Replacement for the MIConvexHull library, which no registry serves: only the 2D hull that
// MyToolkit calls, computed for real (Andrew's monotone chain).
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIConvexHull
{
    public class DefaultVertex2D
    {
        public DefaultVertex2D(double x, double y) { X = x; Y = y; }

        public double X { get; }

        public double Y { get; }
    }

    public class ConvexHullCreationResult<TVertex>
    {
        /// <summary>The hull's vertices, counter-clockwise, each once.</summary>
        public IList<TVertex> Result { get; internal set; }
    }

    public static class ConvexHull
    {
        public static ConvexHullCreationResult<DefaultVertex2D> Create2D(IList<double[]> data, double tolerance = 1e-10)
        {
            var pts = data.Select(p => new DefaultVertex2D(p[0], p[1])).OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            var hull = new List<DefaultVertex2D>();
            if (pts.Count < 3)
            {
                hull.AddRange(pts);
                return new ConvexHullCreationResult<DefaultVertex2D> { Result = hull };
            }
            // Lower chain left to right, then upper chain right to left; points on an edge (within
            // the tolerance) are dropped.
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (var p in pts)
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= tolerance)
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
                pts.Reverse();
            }
            return new ConvexHullCreationResult<DefaultVertex2D> { Result = hull };
        }

        private static double Cross(DefaultVertex2D o, DefaultVertex2D a, DefaultVertex2D b)
        {
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }
    }
}
