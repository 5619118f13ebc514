using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry.Intersect;

namespace MyToolkit
{
    public class Intersection_Toolkit
    {
        #region Line-line\polygon intersection
        //line-line intersection of two 2d lines 

        public static bool LineLineIntersect(Point3d a1, Point3d a2, Point3d b1, Point3d b2)
        {
            // Cross-product terms of the two segments; f is zero when the segments are parallel or
            // collinear, so those always report no intersection.
            double d = (b2.X - b1.X) * (a1.Y - b1.Y) - (b2.Y - b1.Y) * (a1.X - b1.X);
            double e = (a2.X - a1.X) * (a1.Y - b1.Y) - (a2.Y - a1.Y) * (a1.X - b1.X);
            double f = (b2.Y - b1.Y) * (a2.X - a1.X) - (b2.X - b1.X) * (a2.Y - a1.Y);
            //d/f and e/f be used to find the intersection point of the two lines. 
            if (f != 0)
            {
                // n is the parameter along a1-a2 and m along b1-b2; both must fall in [0, 1] for
                // the crossing to lie on both segments, endpoints included.
                double n = d / f;
                double m = e / f;

                //ensure n and m between 0 and 1 (not crossing)
                if (0 <= n && n <= 1 && 0 <= m && m <= 1)
                {
                    return true;
                }
            }
            // Only the XY coordinates are read, so segments that pass each other at different
            // heights still count as crossing in plan.
            return false; // No intersection
        }

        //line-polygon intersection 

        public static bool LinePolygonIntersect(Point3d a1, Point3d a2, Polyline pLine)
        {
            int polyCount = pLine.Count;
            for (int i = 0; i < polyCount; i++)
            {
                Point3d b1 = pLine[i];
                // The modulo wraps the last vertex back to the first, so an open polyline is
                // tested as if closed; for a closed polyline whose last point repeats the first,
                // the extra edge has zero length.
                Point3d b2 = pLine[(i + 1) % polyCount];
                if (LineLineIntersect(a1, a2, b1, b2)) return true;
            }
            return false;
        }

        //Point in polygon (based on ray casting)
        public static bool PointInPolygon(Point3d point, Polyline polyline)
        {
            bool inside = false;
            double pointX = point.X;
            double pointY = point.Y;
            int numVertices = polyline.Count;
            int j = numVertices - 1;

            // j trails i by one vertex, starting at the last one, so every edge (j, i) is visited
            // once, including the closing edge.
            for (int i = 0; i < numVertices; j = i++)
            {
                double xi = polyline[i].X;
                double yi = polyline[i].Y;
                double xj = polyline[j].X;
                double yj = polyline[j].Y;

                //注意这个判定，不仅要判断y是否相交，还要看点的x是否在两点连线的x范围内！
                if (
                    ((yi > pointY) != (yj > pointY)) && 
                    
                    (pointX < (xj - xi) * (pointY - yi) / (yj - yi) + xi)
                  )
                {
                    // Each crossing of the horizontal ray toward +X flips the state; an odd count
                    // means inside. Edges with yi == yj never reach the division because the first
                    // test excludes them.
                    inside = !inside;
                }
            }

            return inside;
        }

        //polygon-polygon intersection 
        /// <summary>
        /// Checks whether two polygons intersect, including the case where one polygon lies completely inside the other.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool PolygonPolygonIntersect(Polyline a, Polyline b)
        {
            // Edge crossings alone miss full containment, so vertex containment is tested both
            // ways afterwards.
            int A = a.Count;
            int B = b.Count;
            for (int i = 0; i < A; i++)
            {
                Point3d A1 = a[i];
                Point3d A2 = a[(i + 1) % A];

                if (LinePolygonIntersect(A1, A2, b)) return true;
            }

            // Check if any point of `b` is inside `a`
            for (int i = 0; i < B; i++)
            {
                if (PointInPolygon(b[i], a)) return true;
            }

            // Check if any point `a` is inside `b`
            for (int i = 0; i < A; i++)
            {
                if (PointInPolygon(a[i], b)) return true;
            }
            return false;
        }
        #endregion

        #region breps intersection/split

        /// <summary>
        /// Breps are meshed first and the mesh bounds are merged; an empty input list leaves the
        /// box unset.
        /// </summary>
        public static Brep MultiBrepBox(List<Brep> breps)
        {
            //1. convert all breps into single meshes
            List<Mesh> meshes = new List<Mesh>();

            foreach (Brep brep in breps)
            {
                foreach (Mesh mesh in Mesh.CreateFromBrep(brep, MeshingParameters.Default))
                {
                    meshes.Add(mesh);
                }
            }
            //2.calculate the union of bounding box of all meshes 
            BoundingBox outputBoundingBox = Box.Unset.BoundingBox;
            foreach (var mesh in meshes)
            {
                BoundingBox meshBoundingBox = mesh.GetBoundingBox(true);
                outputBoundingBox = BoundingBox.Union(outputBoundingBox, meshBoundingBox);
            }

            //3.return bounding box in brep type 
            return outputBoundingBox.ToBrep();
        }

        /// <summary>
        /// Returns a zero-length line at the origin when the curve yields no single planar brep or
        /// no usable intersection, and callers filter by length.
        /// </summary>
        public static Line PlaneCurveIntSegment(Plane plane, Curve curve)
        {
            Line line = new Line(Point3d.Origin, Point3d.Origin);
            double docTolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            // Check if the curve is planar
            Brep[] breps = Brep.CreatePlanarBreps(curve, docTolerance);
            // CreatePlanarBreps only returns a result for a closed planar curve, so open or
            // non-planar curves skip straight to the default line.
            if (breps != null && breps.Length == 1)//只有当curve是闭合曲线时，breps中才有值
            {
                // The curve is planar, no need to offset
                CurveIntersections intersections = Intersection.CurvePlane(curve, plane, docTolerance);
                if (intersections != null)
                {

                    // A single overlap event means the plane runs along a stretch of the curve;
                    // that stretch becomes the segment.
                    if (intersections.Count == 1 && intersections[0].IsOverlap)
                    {
                        double t0 = intersections[0].OverlapA.T0;
                        double t1 = intersections[0].OverlapA.T1;
                        line = new Line(curve.PointAt(t0), curve.PointAt(t1));
                    }
                    if (intersections.Count > 1)
                    {
                        List<Point3d> points = new List<Point3d>();
                        List<Line> lines = new List<Line>();

                        foreach (IntersectionEvent e in intersections)
                        {
                            if (e.IsOverlap)
                            {
                                double u1 = e.OverlapA.T0;
                                double u2 = e.OverlapA.T1;
                                points.Add(curve.PointAt(u1));
                                points.Add(curve.PointAt(u2));
                            }
                            if (e.IsPoint)
                            {
                                points.Add(e.PointA);
                            }
                        }


                        // Consecutive points are joined in event order, and the longest span is
                        // kept. With points at x = 0, 2 and 7, the spans are 2 and 5, so 0-2 is
                        // dropped and 2-7 is returned.
                        for (int i = 0; i < points.Count - 1; i++)
                        {
                            Line line_ = new Line(points[i], points[i + 1]);
                            lines.Add(line_);
                        }
                        line = lines.OrderBy(l => l.Length).Last();

                    }
                }
            }
            return line;
        }

        public static List<Line> ContourLinesDir(Curve curve, Vector3d direction, double distance)
        {
            List<Point3d> points = new List<Point3d>();
            // A polyline curve is closed here, so its last vertex repeats the first and is left
            // out.
            if (curve.TryGetPolyline(out Polyline polyline))
            {
                for (int i = 0; i < polyline.Count - 1; i++)//Curve中存的是polyline,且第一个点和最后一个点一样，需要去掉最后一个点
                {
                    points.Add(polyline[i]);
                }
            }
            else
            {
                // For other curves, sample points are taken where the curve meets a closed
                // polyline through four corners of its bounding box.
                BoundingBox bbox = curve.GetBoundingBox(true);
                Point3d topbbox = bbox.Corner(true, true, true);
                Point3d botleftbbox = bbox.Corner(false, true, true);
                Point3d botrightbbox = bbox.Corner(false, false, true);
                Point3d topleftbbox = bbox.Corner(true, false, true);
                Polyline polyline_ = new Polyline(new Point3d[] { (topbbox), (botleftbbox), (botrightbbox), (topleftbbox), (topbbox) });

                var intersections = Intersection.CurveCurve(curve, polyline_.ToNurbsCurve(), RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

                foreach (IntersectionEvent e in intersections)
                {
                    if (e.IsOverlap)
                    {
                        double u1 = e.OverlapA.T0;
                        double u2 = e.OverlapA.T1;
                        points.Add(curve.PointAt(u1));
                        points.Add(curve.PointAt(u2));
                    }
                    else
                    {
                        points.Add(e.PointA);
                    }
                }
            }


            // The point with the smallest projection onto direction is where the sweep starts; an
            // empty points list throws here.
            Point3d firstPoint = points[0];
            double result = direction * new Vector3d(firstPoint.X, firstPoint.Y, firstPoint.Z);
            for (int i = 1; i < points.Count; i++)//找最初的交线
            {
                Vector3d vector = new Vector3d(points[i].X, points[i].Y, points[i].Z);
                double currentResult = direction * vector;
                if (currentResult < result)
                {
                    result = currentResult;
                    firstPoint = points[i];
                }
            }

            List<Line> lines = new List<Line>();
            int numofcurve = 0;
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // direction is unitized only after the projection search. Ordering by projection does
            // not depend on the vector's length, but the step size does, so this must come before
            // the loop.
            direction.Unitize();
            int count = 0;
            do
            {
                // Planes advance by distance along the unit direction: the 0th plane passes
                // through firstPoint, the 3rd lies 3 × distance further on.
                Point3d planePoint = firstPoint + direction * numofcurve * distance;


                Plane plane_ = new Plane((planePoint), (direction));
                CurveIntersections planeintersections = Intersection.CurvePlane(curve, plane_, tolerance);

                // Check if the intersection has multiple points
                if (planeintersections != null)
                {
                    count = planeintersections.Count;
                }
                else
                {
                    count = 0;
                }


                if (count >= 1)
                {
                    Line line_ = PlaneCurveIntSegment(plane_, curve);
                    // Segments of length 0.1 or less are dropped, which also removes the
                    // zero-length default from PlaneCurveIntSegment.
                    if (line_.Length > 0.1)
                    {
                        lines.Add(line_);


                    }
                }
                numofcurve++;

            } while (count >= 1);

            return lines;
        }

        public static double LengthOnGivenDirection(Curve curve, Vector3d vector)
        {
            AreaMassProperties amp = AreaMassProperties.Compute(curve);
            double dis = 0;
            if (amp != null)
            {
                Point3d c = amp.Centroid;
                // The line reaches 1e10 each way from the centroid, long enough to cross any
                // practical curve along vector.
                Line l = new Line(c + vector * Math.Pow(10, 10), c - vector * Math.Pow(10, 10));
                CurveIntersections intersections = Intersection.CurveCurve(curve, l.ToNurbsCurve(), RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                if (intersections.Count > 1)
                {
                    // The extent runs from the first hit to the last along the direction
                    var along = intersections.Select(e => (e.PointA - c) * vector).ToList();
                    dis = (along.Max() - along.Min()) / vector.Length;

                }
            }
            return dis;
        }

        /// <summary>
        /// 输入Brep A和LIST B，A去除和B内物体的交叉部分（如果list中只有一个，就只有一个交叉部分；如果list中有多个，有多个交叉部分须逐个减去。inner=ture，返回A在B内的部分；反之返回A-B。
        /// </summary>
        /// <param name="brepA"></param>
        /// <param name="brepB"></param>
        /// <returns></returns>
        public static List<Brep> TrimSolid(Brep brepA, Brep[] brepB, bool inner)
        {
            // 1. Set absolute tolerance as current tolerance
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            // 2. Split brep_A with brep_B
            Brep[] breps_splitted = brepA.Split(brepB, tol);

            // 3. Initialize an empty List<Brep> breps_trimmed to store the trimmed Breps
            List<Brep> breps_trimmed = new List<Brep>();

            // 4. If breps_splitted is empty
            if (breps_splitted.Length == 0)
            {

                // 5. If the split breps don't have any intersection
                bool isBrepAOutsideBrepB = true;

                // 6. Split breps don't have any intersection but brep_A locates entirely inside brep_B
                foreach (Point3d point in GetTestPoint(brepA))
                {//如果有一个点在内部，就不是外面的，不输出，如果两个点都不在内部，就是外面的

                    // A piece counts as inside if any of its test points lies inside any brep in
                    // brepB.
                    foreach (Brep item in brepB)
                    {
                        if (IsPointInsideBrep(point, item)) { isBrepAOutsideBrepB = false; }
                    }
                }

                // With no split, A is kept whole: when inner is set, only if a test point lies
                // inside; otherwise, only if none does.
                if (inner && !isBrepAOutsideBrepB)
                {
                    // If we're trimming the inner part and the brep is inside brepB, add it to the trimmed breps
                    breps_trimmed.Add(brepA);
                }
                if (!inner)
                {
                    if (isBrepAOutsideBrepB)
                    {
                        // If we're trimming the outer part, add the entire Brep A 
                        breps_trimmed.Add(brepA);
                    }
                }
            }

            // 9. Otherwise
            else
            {
                // Iterate through each splitted Brep
                for (int i = 0; i < breps_splitted.Length; i++)
                {
                    // Each split piece is classified on its own, with the same rule as the unsplit
                    // case.
                    bool isBrepAOutsideBrepB = true;
                    // Iterate through each test point of the splitted Brep
                    foreach (Point3d point in GetTestPoint(breps_splitted[i]))
                    {
                        foreach (Brep item in brepB)
                        {
                            if (IsPointInsideBrep(point, item)) { isBrepAOutsideBrepB = false; }
                        }
                    }
                    if (inner && !isBrepAOutsideBrepB)
                    {
                        // If we're trimming the inner part and the brep is inside brepB, add it to the trimmed breps
                        breps_trimmed.Add(breps_splitted[i]);
                    }
                    if (!inner)
                    {
                        if (isBrepAOutsideBrepB)
                        {
                            // If we're trimming the outer part, add the splitted Brep 
                            breps_trimmed.Add(breps_splitted[i]);
                        }
                    }
                }
            }

            // 12. Output of split and trim
            return breps_trimmed;
        }


        //Get test points on the brep, it fits for convex and concave breps
        public static List<Point3d> GetTestPoint(Brep brep)
        {

            // Set absolute tolerance as current tolerance
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            List<Point3d> points = new List<Point3d>();
            if (brep == null)
            {
                return points;
            };

            // Get the bounding box of the Brep
            BoundingBox bbox = brep.GetBoundingBox(true);
            Point3d corner0;
            Point3d corner1;
            Point3d corner3;
            Point3d corner7;


            //Get the test points of non-planar Geometry
            if (bbox.IsDegenerate(tol) == 0)
            {
                // Get the corners of the bounding box
                corner0 = bbox.Corner(false, false, false);
                corner1 = bbox.Corner(false, false, true);
                corner3 = bbox.Corner(true, true, false);
                corner7 = bbox.Corner(true, true, true);
            }
            else
                // It means one edge of the BoundingBox is too short or zero，we need to add length in z direction to ensure Brep can intersect the box and return the edge's point.
            {
                // Get the corners of the bounding box
                corner0 = bbox.Corner(false, false, false) - Vector3d.ZAxis;
                // With a flat box, corners are pushed one unit up and down in Z so the section
                // surface still has height and crosses the brep.
                corner1 = bbox.Corner(false, false, false) + Vector3d.ZAxis;
                corner3 = bbox.Corner(true, true, true) - Vector3d.ZAxis;
                corner7 = bbox.Corner(true, true, true) + Vector3d.ZAxis;
            }

            // Create a bounding box Brep from the corners
            Brep boundingBoxBrep = Brep.CreateFromCornerPoints(corner0, corner1, corner7, corner3, tol);


            // Compute the intersection between Brep A and the bounding box Brep
            Curve[] intersectionCurves;
            Point3d[] intersectionPoints;
            Intersection.BrepBrep(brep, boundingBoxBrep, tol, out intersectionCurves, out intersectionPoints);

            // Process the intersection result
            foreach (Curve curve in intersectionCurves)
            {
                // Get the midpoint of the intersection curve
                Point3d midpoint = curve.PointAt((curve.Domain.T0 + curve.Domain.T1) / 2);
                // Curve midpoints sit on the brep surface where it meets the diagonal section.
                points.Add(midpoint);
            }
            return points;



        }


        //This code is finished referring to GPT.It will return the point is inside or outside of the closed brep.It works well when the closed brep is cure,but sometimes when the surface is not flat,it will return inside incorrectly

        /// <summary>
        /// This code is finished referring to GPT.It will return the point is inside or outside of the closed brep.It works well when the closed brep is cure,but sometimes when the surface is not flat,it will return inside incorrectly
        /// </summary>
        /// <param name="point"></param>
        /// <param name="brep"></param>
        /// <returns></returns>
        public static bool IsPointInsideBrep(Point3d point, Brep brep)
        {
            // The ray length is ten times the total edge length, used as a size bound so the ray
            // leaves the brep.
            double length = 0;
            foreach (Curve item in brep.Edges)
            {
                length += item.GetLength();
            }
            Line line = new Line(point, Vector3d.ZAxis, length * 10);
            Curve[] overlapCurves;
            Point3d[] intersectionPoints;
            Intersection.CurveBrep(line.ToNurbsCurve(), brep, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, out overlapCurves, out intersectionPoints);

            // Ray casting algorithm

            // Return true if the number of intersections is odd (point is inside)
            if (intersectionPoints.Length % 2 != 0) { return true; };

            // Otherwise the point is outside
            return false;

        }


        /// <summary>
        /// FOR 2d brep.用于切割solid时创建brep
        /// </summary>
        /// <param name="brep"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public static Brep BrepforCuttingfromPlanar(Brep brep, double distance)
        {
            Brep brep_ = brep.DuplicateBrep();
            // The copy is moved down by distance and extruded 2 × distance upward, so the result
            // spans ±distance around the original. Only the first joined edge loop is used.
            brep_.Translate(0, 0, -distance);
            return Surface.CreateExtrusion(Curve.JoinCurves(brep_.Edges)[0], new Vector3d(0, 0, distance * 2)).ToBrep().CapPlanarHoles(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
        }
        #endregion





    }

}
