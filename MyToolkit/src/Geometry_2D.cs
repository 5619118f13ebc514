/*
 * Static 2D geometry helpers for Rhino covering dimension annotations, closest-approach lines
 * between polylines, orientation fixes, grouping and sorting of points, angle-based
 * simplification, and hull and bounding-rectangle construction. Every hull routine drops Z from
 * its input and returns geometry at Z = 0. Convex hulls come from MIConvexHull and the concave
 * hull from ConcavityDotNet triangles. MiniBoundingBox combines MIConvexHull with MathNet matrices
 * and calls BoundingBoxAABB once per candidate edge angle to score each rotated box. The methods
 * share no state.
 */
using ConcavityDotNet.Generation;
using ConcavityDotNet.Geometry;
using MathNet.Numerics.LinearAlgebra;
using MIConvexHull;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Point = System.Windows.Point;

namespace MyToolkit
{
    public class Geometry_2D
    {
        /// <summary>
        /// Maps an item to the single numeric key that GroupPointByValue sorts and compares on.
        /// </summary>
        public delegate double Selector<T>(T item);

        // 添加一个带标注线的线段函数
        public static LinearDimension AddLinearDimension(Line line, double scale = 1)
        {
            // All sizes scale linearly. With scale 2 the dimension line sits 4 units from the
            // segment, the text is 2 high and the ticks are 4 long.
            double offset = 2 * scale;

            Point3d pt1 = line.From;
            Point3d pt2 = line.To;

            // 避免线段过短
            if (line.Length < 0.001) return null;

            // 构造平面，原点在线段的起点，X 轴方向为 (startPoint - endPoint)
            Curve offsetCurve = line.ToNurbsCurve().Offset(Plane.WorldXY, offset, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, CurveOffsetCornerStyle.Sharp)[0];
            // The offset copy of the segment is taken in world XY with the active document's
            // absolute tolerance. Its midpoint gives the side and distance at which the dimension
            // line is drawn.
            Point3d middle = (offsetCurve.PointAtEnd + offsetCurve.PointAtStart) / 2;
            // X runs from the end back to the start, and Y points from the start toward the offset
            // side, so the dimension lands on the offset side.
            Vector3d xAxis = pt1 - pt2, yAxis = offsetCurve.PointAtStart - pt1;
            xAxis.Unitize(); yAxis.Unitize();

            Plane plane = Plane.WorldXY;
            plane.Origin = pt1;
            plane.XAxis = xAxis;
            plane.YAxis = yAxis;
            plane.ZAxis = Vector3d.ZAxis;

            // Plane coordinates give LinearDimension its 2D inputs. p1 is (0,0) because pt1 is the
            // origin, and p2 lies on the negative X axis at minus the segment length.
            plane.ClosestParameter(pt1, out double u, out double v);
            Point2d p1 = new Point2d(u, v);
            plane.ClosestParameter(pt2, out u, out v);
            Point2d p2 = new Point2d(u, v);
            plane.ClosestParameter(middle, out u, out v);
            Point2d p3 = new Point2d(u, v);

            LinearDimension dim = new LinearDimension(plane, p1, p2, p3);
            dim.SetBold(true);
            dim.TextHeight = 1 * scale;
            dim.DimensionStyle.ArrowType1 = Rhino.DocObjects.DimensionStyle.ArrowType.Tick;
            dim.DimensionStyle.ArrowType2 = Rhino.DocObjects.DimensionStyle.ArrowType.Tick;
            dim.DimensionStyle.ArrowLength = 2 * scale;

            return dim;
        }

        // 两个物体的距离标注
        public static Line CheckDistanceLine(PolylineCurve p1, PolylineCurve p2)
        {
            // Tests only the vertices of each polyline against the whole of the other, in both
            // directions, and keeps the shortest connection. Each loop stops before the last
            // point. If neither loop runs, the default Line with both ends at the origin is
            // returned, which LineIsEmpty recognises.
            double distanceMin = double.MaxValue;
            Line reLine = new Line();

            // 遍历p1的点
            for (int i = 0; i < p1.PointCount - 1; i++)
            {
                Point3d pt = p1.Point(i);
                p2.ClosestPoint(pt, out double t);
                double dist = pt.DistanceTo(p2.PointAt(t));
                if (dist < distanceMin)
                {
                    reLine = new Line(pt, p2.PointAt(t));
                    distanceMin = dist;
                }
            }
            // 遍历p2的点
            for (int i = 0; i < p2.PointCount - 1; i++)
            {
                Point3d pt = p2.Point(i);
                p1.ClosestPoint(pt, out double t);
                double dist = pt.DistanceTo(p1.PointAt(t));
                if (dist < distanceMin)
                {
                    reLine = new Line(pt, p1.PointAt(t));
                    distanceMin = dist;
                }
            }
            return reLine;
        }

        // 调整线的方向
        public static void SortLine(ref Line line, Vector3d vector)
        {
            // The sign of the dot product with the unit direction decides the orientation, and a
            // perpendicular line is left alone. A line from (5,0,0) to (0,0,0) with vector +X
            // gives -1, so it is flipped.
            Vector3d v = line.To - line.From;
            v.Unitize();
            double n = Vector3d.Multiply(vector, v);
            if (n < 0)
            {
                line.Flip();
            }
        }

        // 调整向量方向
        public static void SortVector(ref Vector3d v, string direction)
        {
            // Any direction string other than the four handled cases falls back to +X.
            Vector3d dir1 = Vector3d.XAxis;
            switch (direction)
            {
                case "X":
                    dir1 = Vector3d.XAxis;
                    break;
                case "-X":
                    dir1 = -Vector3d.XAxis;
                    break;
                case "Y":
                    dir1 = Vector3d.YAxis;
                    break;
                case "-Y":
                    dir1 = -Vector3d.YAxis;
                    break;
            }

            // Because dir2 is -dir1, dot1 < dot2 is the same as dot1 < 0. For v = (-1,2,0), "Y"
            // keeps it, while "X" turns it into (1,-2,0).
            Vector3d dir2 = -dir1;

            double dot1 = v * dir1;
            double dot2 = v * dir2;

            if (dot1 < dot2) v.Reverse();
        }

        // 判定线是否为空
        public static bool LineIsEmpty(Line line)
        {
            // A line counts as empty only when both endpoints are exactly the origin, matching the
            // default Line from CheckDistanceLine. A zero-length line anywhere else is not empty.
            return line.FromX == 0 && line.FromY == 0 && line.FromZ == 0 &&
                   line.ToX == 0 && line.ToY == 0 && line.ToZ == 0;
        }


        // 对带有一维value的点，按照value值对点进行分组
        public static List<List<T>> GroupPointByValue<T>(List<T> items, Selector<T> selector, double dev)
        {
            // Sorting first makes each group a run in which every neighbouring gap is below dev,
            // so a group can span more than dev overall. Values 0, 0.4, 0.8, 2 with dev 0.5 give
            // [0, 0.4, 0.8] and [2]. The caller's list is not reordered, and an empty list throws
            // at items[0].
            items = items.OrderBy(item => selector(item)).ToList();
            var reGroup = new List<List<T>>();
            List<T> temp = new List<T>() { items[0] };
            for (int i = 1; i < items.Count; i++)
            {
                if (Math.Abs(selector(items[i]) - selector(items[i - 1])) < dev)
                {
                    temp.Add(items[i]);
                }
                else
                {
                    reGroup.Add(temp);
                    temp = new List<T>() { items[i] };
                }
            }
            // Adds the last open group, which always holds at least one item.
            if (temp.Any()) reGroup.Add(temp);
            return reGroup;
        }
        public static void SortPointOnVectorDir(ref List<Point3d> points, Vector3d vector)
        {
            // Orders points by their XY projection onto vector and ignores Z. Stretching the
            // vector by a positive factor does not change the order.
            points = points.OrderBy(p => p.X * vector.X + p.Y * vector.Y).ToList();
        }
        // 化简线
        public static Polyline SimplifyPolylineByAngle(Polyline polyline, double thresholdAngleDegree = 20)
        {
            // Each pass removes the first vertex whose turn angle between incoming and outgoing
            // segments is below the threshold, then restarts. The Polyline passed in is therefore
            // modified in place until a full pass removes nothing.
            bool simplified;
            do
            {
                simplified = false;
                for (int i = 0; i < polyline.Count - 1; i++)
                {
                    // Neighbours wrap around, so vertex 0 is compared with the last point. A
                    // straight run A-B-C gives 0 degrees at B, and B is removed.
                    int prev = (i - 1 + polyline.Count) % polyline.Count;
                    int next = (i + 1) % polyline.Count;

                    Vector3d v1 = polyline[i] - polyline[prev];
                    Vector3d v2 = polyline[next] - polyline[i];

                    double angle = Vector3d.VectorAngle(v1, v2) * (180.0 / Math.PI);

                    if (angle < thresholdAngleDegree)
                    {
                        polyline.RemoveAt(i);
                        simplified = true;
                        break; // 重新开始检查
                    }
                }
            } while (simplified);

            // Closes the result by repeating the first point if it is not already closed.
            if (!polyline.IsClosed)
                polyline.Add(polyline[0]);

            return polyline;
        }

        // 求取凸包
        public static Curve GetConvexHull(Polyline pl)
        {
            // Only X and Y go to MIConvexHull. The hull vertices are rebuilt at Z = 0 with the
            // first one appended, so the curve is closed.
            List<double[]> ptList_Temp = new List<double[]>();
            for (int i = 0; i < pl.Count; i++)
            {
                double[] ptArr = new double[2] { pl[i].X, pl[i].Y };
                ptList_Temp.Add(ptArr);
            }
            var reTemp = MIConvexHull.ConvexHull.Create2D(ptList_Temp, 1e-10);

            List<Point3d> pts = new List<Point3d>();
            for (int i = 0; i < reTemp.Result.Count; i++)
            {
                Point3d pt = new Point3d(reTemp.Result[i].X, reTemp.Result[i].Y, 0);
                pts.Add(pt);
            }
            pts.Add(pts[0]);
            return new Polyline(pts).ToNurbsCurve();
        }


        /// <summary>
        /// Same construction as the Polyline overload, but it takes loose points and returns the
        /// closed Polyline rather than a NURBS curve.
        /// </summary>
        public static Polyline GetConvexHull(List<Point3d> pointList)
        {
            List<double[]> ptList_Temp = new List<double[]>();
            for (int i = 0; i < pointList.Count; i++)
            {
                double[] ptArr = new double[2] { pointList[i].X, pointList[i].Y };
                ptList_Temp.Add(ptArr);
            }
            var reTemp = MIConvexHull.ConvexHull.Create2D(ptList_Temp, 1e-10);

            List<Point3d> pts = new List<Point3d>();
            for (int i = 0; i < reTemp.Result.Count; i++)
            {
                Point3d pt = new Point3d(reTemp.Result[i].X, reTemp.Result[i].Y, 0);
                pts.Add(pt);
            }
            pts.Add(pts[0]);
            return new Polyline(pts);
        }

        // 求取凹包
        public static Polyline GetConcaveHull(List<Point3d> pointList)
        {
            // 转换为可用点
            List<Point> ptList_Temp = new List<Point>();
            foreach (Point3d pt in pointList)
                ptList_Temp.Add(new Point(pt.X, pt.Y));

            // 凹包生成器
            ConcaveHull hullGenerator = new ConcaveHull(ptList_Temp, 1000000);

            // 最终计算得到的顶点，每个三角形就是[0],[1],[2]
            List<IPolygon> triangles = hullGenerator.GetValidTriangles();

            // 只属于一个三角形的边即为外轮廓边
            List<(Point, Point)> edges = new List<(Point, Point)>();
            // An edge seen a second time is cancelled, so only edges that belong to exactly one
            // triangle survive. For two triangles sharing a diagonal, the diagonal is added and
            // then removed, leaving the four outer edges.
            foreach (var triangle in triangles)
            {
                for (int i = 0; i < 3; i++)
                {
                    Point a = triangle.points[i], b = triangle.points[(i + 1) % 3];
                    // System.Windows.Point equality compares X and Y exactly, so edges match only
                    // when their coordinates are identical.
                    int shared = edges.FindIndex(e => (e.Item1 == a && e.Item2 == b) || (e.Item1 == b && e.Item2 == a));
                    if (shared >= 0)
                        edges.RemoveAt(shared);
                    else
                        edges.Add((a, b));
                }
            }

            // 转回线 Polyline：轮廓边首尾相接
            List<Point3d> pts = new List<Point3d>();
            // Walks the boundary from the first remaining edge. At each step it takes any unused
            // edge touching the current point, moves to that edge's other end and removes it. The
            // walk stops when it reaches the start point again.
            Point start = edges[0].Item1, p = start;
            do
            {
                pts.Add(new Point3d(p.X, p.Y, 0));
                int next = edges.FindIndex(e => e.Item1 == p || e.Item2 == p);
                p = edges[next].Item1 == p ? edges[next].Item2 : edges[next].Item1;
                edges.RemoveAt(next);
            } while (p != start);
            pts.Add(pts[0]);
            return new Polyline(pts);
        }


        /// <summary>
        /// Finds a minimum-area enclosing rectangle by trying each convex hull edge direction. The
        /// closed hull vertices are rotated and boxed axis-aligned by BoundingBoxAABB, and the
        /// smallest box is rotated back.
        /// </summary>
        public static Polyline MiniBoundingBox(Polyline polyline)
        {
            List<double[]> ptList_Temp = new List<double[]>();

            //计算最小面积时所有计算必须按矩阵形式进行，因此我们需要定义矩阵
            var m = new double[polyline.Count + 1, 2];

            for (int i = 0; i < polyline.Count; i++)
            {
                Point3d p1 = polyline[i];
                double[] ptArr = new double[2] { p1.X, p1.Y };
                ptList_Temp.Add(ptArr);

                m[i, 0] = p1.X;
                m[i, 1] = p1.Y;
            }

            //构建矩阵：距离矩阵
            Matrix<double> a = Matrix<double>.Build.DenseOfArray(m);

            var reTemp = MIConvexHull.ConvexHull.Create2D(ptList_Temp, 1e-10);

            // 用凸包顶点构建新的凸包矩阵
            double[,] matrixHull = new double[reTemp.Result.Count + 1, 2];
            for (int i = 0; i < reTemp.Result.Count; i++)
            {
                matrixHull[i, 0] = reTemp.Result[i].X;
                matrixHull[i, 1] = reTemp.Result[i].Y;
            }
            matrixHull[reTemp.Result.Count, 0] = reTemp.Result[0].X;
            matrixHull[reTemp.Result.Count, 1] = reTemp.Result[0].Y;
            // 创建凸包矩阵
            Matrix<double> matrix_Hull = Matrix<double>.Build.DenseOfArray(matrixHull);

            //矩阵相减，得到所有的矩阵边线向量
            var hullEdgesMatrix_Hull = matrix_Hull.SubMatrix(1, matrix_Hull.RowCount - 1, 0, 2)
                                  - matrix_Hull.SubMatrix(0, matrix_Hull.RowCount - 1, 0, 2);

            //用Math.atan 2 计算边向量的角度
            var edgeAngles = new double[hullEdgesMatrix_Hull.RowCount];
            for (int i = 0; i < hullEdgesMatrix_Hull.RowCount; i++)
            {
                edgeAngles[i] = Math.Atan2(hullEdgesMatrix_Hull[i, 1], hullEdgesMatrix_Hull[i, 0]);
            }

            //角度对 π/2 取模
            edgeAngles = edgeAngles.Select(angle => angle % (Math.PI / 2))
                .ToArray();

            // 去除重复角度
            edgeAngles = edgeAngles.Distinct().ToArray();

            var areas = new double[edgeAngles.Length];//用于存储矩形面积的列表
            var rotatingAreas = new List<Matrix<double>>();//用于存储旋转矩形的列表

            //遍历所有角度，分别进行各个方向的矩形和角度计算
            for (int i = 0; i < edgeAngles.Length; i++)
            {
                // Rotates the hull points back by each candidate angle, so that edge lies along X.
                // The area of the axis-aligned box after rotation equals the area of a rectangle
                // aligned with that edge.
                var rotation = new double[,]
                {
                { Math.Cos(edgeAngles[i]), -Math.Sin(edgeAngles[i]) },
                { Math.Sin(edgeAngles[i]), Math.Cos(edgeAngles[i]) }
                };
                //构建旋转矩阵
                var rotationMatrix = Matrix<double>.Build.DenseOfArray(rotation);
                //综合旋转矩形单面积及矩形，并返回
                var (area, rotatedBbox) = BoundingBoxAABB(matrix_Hull.Multiply(rotationMatrix));
                areas[i] = area;//记录单个矩阵
                rotatingAreas.Add(Matrix<double>.Build.DenseOfArray(rotatedBbox));//记录多个矩阵
            }

            // 找最小的矩形面积
            int indexMin = Vector<double>.Build.DenseOfArray(areas).MinimumIndex();

            // 用最小矩形反求角度
            double[,] rotationTheta = new double[,]
            {
                { Math.Cos(edgeAngles[indexMin]), Math.Sin(edgeAngles[indexMin]) },
                { -Math.Sin(edgeAngles[indexMin]), Math.Cos(edgeAngles[indexMin]) }
            };
            Matrix<double> thetaMatrix = Matrix<double>.Build.DenseOfArray(rotationTheta);
            // 旋转矩阵进行恢复
            Matrix<double> restoredMatrix = rotatingAreas[indexMin].Multiply(thetaMatrix);
            // 点集矩阵转线的点集 -> 线即为最小矩形
            List<Point3d> pointList2 = new List<Point3d>();
            // The five corner rows give a closed four-sided polyline at Z = 0.
            for (int i = 0; i < restoredMatrix.RowCount; i++)
            {
                Point3d pt = new Point3d(restoredMatrix[i, 0], restoredMatrix[i, 1], 0);
                pointList2.Add(pt);
            }
            return new Polyline(pointList2);
        }

        /// <summary>
        /// Reads column 0 as X and column 1 as Y. Returns the area and the corners (minX,minY),
        /// (minX,maxY), (maxX,maxY), (maxX,minY), with the first corner repeated to close the box.
        /// Points (0,0) and (2,1) give an area of 2.
        /// </summary>
        public static (double, double[,]) BoundingBoxAABB(Matrix<double> roPoints)
        {
            double minX = roPoints.Column(0).Min();
            double maxX = roPoints.Column(0).Max();
            double minY = roPoints.Column(1).Min();
            double maxY = roPoints.Column(1).Max();

            double area = (maxX - minX) * (maxY - minY);

            double[,] rtBbox = new double[,]
            {
                    { minX, minY },
                    { minX, maxY },
                    { maxX, maxY },
                    { maxX, minY },
                    { minX, minY }
            };

            return (area, rtBbox);
        }

    }
}
