/*
 * Lays out building footprints on a planar site curve and computes building-count ratios for
 * design options. CurveAxisDirection finds the site's short and long axes by casting rays from the
 * area centroid. SurroundingPopulation feeds the longest simplified edges to Surrounding and
 * LocateBuildingAlongLine, then places any remaining buildings on a point grid through
 * SearchInGrid. Each accepted building removes its footprint and clearance points from that grid.
 * NorthStaggeredPopulation is a second layout that grows rows from 13-unit margins around placed
 * buildings. The ratio methods store their results in DesignOptions, and the layout methods read
 * the active Rhino document's tolerances and MySiteManager.Instance.Angle and move Building
 * objects in place.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry.Intersect;
using MyToolkit;
using Newtonsoft.Json.Linq;
using ViewModel;
using static AutoPlanning.BuildingProfile;

namespace AutoPlanning
{
    /// <summary>
    /// All members are static, so every call depends only on its arguments and on the shared
    /// singletons and active Rhino document it reads.
    /// </summary>
    public class Solver
    {
        #region 确定建筑摆布方向
        /// <summary>
        /// 计算地块边界横纵方向朝向
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="shortAxis"></param>
        /// <param name="longAxis"></param>
        public static void CurveAxisDirection(Curve curve, out Vector3d shortAxis, out Vector3d longAxis)
        {
            // The rays are spaced π/20 (9°) apart and cover angles 0° to 171°, so only one
            // half-circle of directions is sampled.
            int partition = 20;//沿半圆等分数
            // Compute returns null when the curve has no area, for example when it is open. The
            // method then returns the defaults, with world X as the long axis and Y as the short
            // one.
            AreaMassProperties areaMassProperties = AreaMassProperties.Compute(curve);//计算曲线面积
            longAxis = Vector3d.XAxis;
            shortAxis = Vector3d.YAxis;
            // 首先确定纵向
            if (!(areaMassProperties is null))
            {
                Point3d centroid = areaMassProperties.Centroid;
                Point3d[] intersectionPoints = new Point3d[partition];//存放交点
                double[] values = Enumerable.Repeat(double.MaxValue, partition).ToArray();//用于存放每个交点到中心点的距离
                for (int i = 0; i < partition; i++)
                {
                    // A length of 1e10 lets each ray reach the boundary of any practical site, so
                    // a miss means no crossing in that direction.
                    double n = Math.Pow(10, 10);
                    double angle = Math.PI / partition;
                    // For example, i = 5 gives 45°, so the ray ends at the centroid plus
                    // 1e10·(0.707, 0.707) at the centroid's height.
                    Line currentRay = new Line(centroid, new Point3d(centroid.X + n * Math.Cos(i * angle), centroid.Y + n * Math.Sin(i * angle), centroid.Z));
                    //获取交点
                    CurveIntersections curveIntersections = Intersection.CurveCurve(currentRay.ToNurbsCurve(), curve, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                    // Rays that miss keep the largest distance, so the minimum never picks them.
                    if (curveIntersections.Count > 0)
                    {
                        // Only the first reported intersection event is used for each ray.
                        Point3d intersectionPt = curveIntersections[0].PointA;
                        intersectionPoints[i] = intersectionPt;
                        values[i] = new Line(centroid, intersectionPt).Length;//保存数组
                    }
                }
                // Array.IndexOf returns the first position holding the minimum, so when distances
                // tie the lower angle wins.
                double minValue = values.Min();
                int arrayIndex = Array.IndexOf(values, minValue);
                // The short axis points from the centroid to the nearest sampled boundary hit. The
                // site is narrowest in that direction among the rays.
                shortAxis = intersectionPoints[arrayIndex] - centroid;
                // The long axis is the short axis turned 90° counter-clockwise, (x, y) → (−y, x).
                // For example, a short axis of (0, 5) gives a long axis of (−5, 0).
                longAxis = new Vector3d(-shortAxis.Y, shortAxis.X, shortAxis.Z);
                shortAxis.Unitize();
                longAxis.Unitize();//单位化

                // The short axis is compared with both +X and −X and the smaller angle is kept, so
                // the test does not depend on which way the axis points.
                Vector3d targetAngle = Vector3d.XAxis;//判断朝向
                double angle1 = Sunlight.VectorVectorAngle(shortAxis, targetAngle);
                double angle2 = Sunlight.VectorVectorAngle(shortAxis, -targetAngle);
                // The axes are swapped when the short axis lies nearer world X than the long one,
                // so the long axis is the one nearer X.
                double angleMin = new List<double> { angle1, angle2 }.Min();
                double angle3 = Sunlight.VectorVectorAngle(longAxis, targetAngle);
                double angle4 = Sunlight.VectorVectorAngle(longAxis, -targetAngle);
                double compareAngle = new List<double> { angle3, angle4 }.Min();
                // After this swap, the long axis is whichever of the two axes lies closer to the
                // world X direction.
                if (angleMin < compareAngle)
                {
                    Vector3d temp = shortAxis;
                    shortAxis = longAxis;
                    longAxis = temp;
                }

                // This flip gives the long axis a non-negative X component; for example, (−0.8,
                // 0.6) becomes (0.8, −0.6). The short axis is flipped the same way so that its Y
                // component is non-negative. Z is left unchanged.
                if (longAxis.X < 0)
                {
                    longAxis.X *= -1;
                    longAxis.Y *= -1;
                }
                if (shortAxis.Y < 0)
                {
                    shortAxis.X *= -1;
                    shortAxis.Y *= -1;
                }
            }
        }
        #endregion
        #region 沿场地轮廓排布建筑
        /// <summary>
        /// 排布建筑情况
        /// </summary>
        /// <param name="vs"></param>
        /// <param name="curve"></param>
        /// <param name="placedVolumes"></param>
        /// <returns></returns>
        public static bool SurroundingPopulation(List<List<Building>> vs, Curve curve, out List<Building> placedVolumes)
        {
            // The grid spacing is one fifth of the shortest length among the groups' first
            // buildings, so a shortest length of 40 gives a spacing of 8. Every group must hold at
            // least one building, because each is read through b[0].
            double gridSize = vs.Min(b => b[0].Profile.Length) / 5;
            Vector3d shortAxis = new Vector3d(), longAxis = new Vector3d();
            // Only the long axis is used further down. It tells Surrounding which way the site
            // runs.
            CurveAxisDirection(curve, out shortAxis, out longAxis);
            // Passing 0 as the maximum segment length leaves segments unbounded, while segments
            // shorter than 3 are dropped.
            PolylineCurve polylineCurve = curve.ToPolyline(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians, 3, 0); //默认曲线长度小于3的将被忽略
            Polyline polyline;
            try
            {
                polyline = polylineCurve.ToPolyline();
            }
            catch (Exception e)
            {
                throw e;
            }
            polyline = Geometry_2D.SimplifyPolylineByAngle(polyline, 30);//简化
            List<Line> lines = new List<Line>();
            // The loop stops at Count − 1 because a closed polyline repeats its first point at the
            // end, so each side becomes one line. For example, a closed square with 5 points
            // yields 4 lines, and the modulo never wraps.
            for (int i = 0; i < polyline.Count - 1; i++)//将地块每一管段变为线条加入列表
            {
                Line line = new Line(polyline[i], polyline[(i + 1) % polyline.Count]);
                lines.Add(line);
            }
            // Surrounding works through the edges in this order and stops at the first edge that
            // takes no building, so the longest edges are tried first.
            lines = lines.OrderByDescending(b=>b.Length).ToList();//优先选择长的线段进行排布（此处有修正）
            List<Line> usedEdges;
            List<double> offsetForEachEdge;
            // Each group is ordered by the length of its first building, so the groups with the
            // longest buildings claim edge space first.
            vs = vs.OrderByDescending(v => v[0].Profile.Length).ToList();//优先布置长度较大的栋数（此处有修正）
            // Surrounding removes each placed building from its group in vs and writes trimmed
            // remainders back into lines. For that reason, the retry below rebuilds the lines from
            // the polyline.
            Surrounding(vs, lines, longAxis, curve, out placedVolumes, out usedEdges, out offsetForEachEdge);//布置主要功能，没有剩余面积
            // The retry runs only when nothing was placed. It tries the shortest buildings first
            // against fresh, untrimmed edges.
            if (usedEdges.Count == 0 && placedVolumes.Count == 0)
            {
                vs = vs.OrderBy(v => v[0].Profile.Length).ToList();//改为优先布置长度较小的栋数
                lines = new List<Line>();
                for (int i = 0; i < polyline.Count - 1; i++)//将地块每一管段变为线条加入列表
                {
                    Line line = new Line(polyline[i], polyline[(i + 1) % polyline.Count]);
                    lines.Add(line);
                }
                lines = lines.OrderByDescending(b => b.Length).ToList();//优先选择长的线段进行排布
                Surrounding(vs, lines, longAxis, curve, out placedVolumes, out usedEdges, out offsetForEachEdge);//布置主要功能，没有剩余面积
            }
            if (usedEdges.Count == 0 && placedVolumes.Count == 0)
            {
                return false;
            }
            else
            {
                // Groups that Surrounding emptied are dropped, so the sums below count only the
                // buildings still waiting.
                vs.RemoveAll(v => v.Count == 0);//移除空列表
                if (vs.Sum(v => v.Count) == 0)//地块面积需求已经完全满足，不再继续排布（此处有修正）
                {
                    return true;
                }
                else if (vs.Sum(v => v.Count) > 0)//地块还有面积剩余，则继续排布
                {
                    // From here on, the edge-placed buildings stay in placedVolumes and the
                    // remaining buildings go to the grid search.
                    Brep sitePlane = Brep.CreatePlanarBreps(curve, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)[0];

                    // 构建由使用过的边框成的封闭曲线，并延伸此封闭曲线1m转换为Brep
                    List<Brep> brepList = new List<Brep>();
                    // The polyline's total length is used as the extension distance, so each
                    // extended edge runs well past the site on both sides.
                    double longestLine = polyline.Length;
                    Point3d center = polyline.CenterPoint();
                    for (int i = 0; i < usedEdges.Count; i++)
                    {
                        Line usedEdge = usedEdges[i];
                        usedEdge.Extend(longestLine, longestLine);
                        // Passing true limits the closest point to the segment, which is already
                        // extended here. The move direction therefore points from the edge line
                        // toward the polyline's center point.
                        Point3d closetPoint = usedEdge.ClosestPoint(center, true);
                        Vector3d moveDirection = center - closetPoint;
                        moveDirection.Unitize();
                        // The band half-width is the edge's recorded offset plus 13, so an offset
                        // of 40 moves each side by 53.
                        Vector3d moveVector = (offsetForEachEdge[i] + 13) * moveDirection;
                        Point3d movedHeadA = usedEdge.From + moveVector;
                        Point3d movedHeadB = usedEdge.To + moveVector;
                        // The four corners are the extended edge shifted by +moveVector and
                        // −moveVector, which gives a band centered on the edge line.
                        Point3d movedFootA = usedEdge.To - moveVector;
                        Point3d movedFootB = usedEdge.From - moveVector;
                        PolylineCurve extrudeCurve = new PolylineCurve(new List<Point3d>{ movedHeadA, movedHeadB, movedFootA, movedFootB,movedHeadA});
                        // The outline is lowered by 1 and extruded by 2, so each capped solid
                        // spans z = −1 to z = +1 around the planar site.
                        extrudeCurve.Translate(new Vector3d(0, 0, -1));
                        Brep extrudedObject = Surface.CreateExtrusion(extrudeCurve, new Vector3d(0, 0, 2)).ToBrep().CapPlanarHoles(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                        brepList.Add(extrudedObject);
                    }

                    bool useAngle = false;
                    // No axes are passed, so CurveGrid computes them itself. It uses an oriented
                    // grid only when the long axis is more than 5° off world X, and useAngle
                    // reports that choice to SearchInGrid.
                    List<Point3d> grid = CurveGrid(gridSize, curve, out useAngle,5); 

                    // Grid points inside each edge-placed footprint or its clearance curve are
                    // removed, so grid placement cannot reuse them. The lists returned through the
                    // out parameters are discarded.
                    for (int i = 0; i < placedVolumes.Count; i++)
                    {
                        Building volume = placedVolumes[i];
                        grid = SubtractFromGrid(grid, volume, out List<Point3d> allUsingPoints, out List<Point3d> placedVolumePoints);
                    }
                    vs = vs.OrderByDescending(v => v[0].Profile.Length).ToList();
                    List<Building> flatBuildingList = new List<Building>();

                    // Index 0 selects the range {0, 0}, which DivideInterval turns into [0], so
                    // point buildings are placed without rotation. With fromCenter set to true,
                    // the grid points nearest the grid's average point are tried first.
                    if (SearchInGrid(0, vs, curve, grid, useAngle, out flatBuildingList, true))
                    {
                        // The grid-placed buildings are added only when every remaining building
                        // found a spot. On failure the method returns false, and buildings already
                        // moved by the search keep their new positions.
                        placedVolumes.AddRange(flatBuildingList);
                        return true;
                    }
                    return false;
                }
                else
                {
                    int a = lines.Count;
                    return false;
                }
            }
        }


        /// <summary>
        /// 包围算法确定沿场地边缘放置的建筑
        /// </summary>
        /// <param name="listOfBuildingList"></param>
        /// <param name="edges"></param>
        /// <param name="siteLongAxis"></param>
        /// <param name="curve"></param>
        /// <param name="placedVolumes"></param>
        /// <param name="usedEdges"></param>
        /// <param name="offsetForEachEdge"></param>
        /// <returns></returns>
        private static void Surrounding(List<List<Building>> listOfBuildingList, List<Line> edges, Vector3d siteLongAxis, Curve curve,
            out List<Building> placedVolumes, out List<Line> usedEdges, out List<double> offsetForEachEdge)
        {
            // All out lists start empty, so a caller that sees zero used edges and zero placed
            // buildings knows no edge accepted a building.
            placedVolumes = new List<Building>();
            List<List<Building>> usedBuildingsList = new List<List<Building>>();
            offsetForEachEdge = new List<double>();
            usedEdges = new List<Line>();
            // The average length and depth are taken over every building in every group, and they
            // set how far each edge is trimmed at both ends.
            double totalLength = 0, totalDepth = 0;
            int totalNumber = 0;
            foreach (List<Building> list in listOfBuildingList) 
            {
                foreach (Building building in list) 
                {
                    totalLength += building.Profile.Length;
                    totalDepth += building.Profile.Depth;
                    totalNumber++;
                }
            }
            // For example, lengths of 60 and 40 with depths of 12 and 14 give an average length of
            // 50 and an average depth of 13.
            double averageLength = totalLength / totalNumber;
            double averageDepth = totalDepth / totalNumber;
            if (edges.Count > 0)
            {
                var firstNotEmptyList = listOfBuildingList.LastOrDefault(list => list.Count > 0);
                for (int i = 0; i < edges.Count; i++)
                {
                    Line edge = edges[i];//便于删除操作
                    Vector3d edgeDirection = edge.To - edge.From;
                    edgeDirection.Unitize();
                    // |dy/dx| becomes infinity for a vertical edge, which counts as steep. Edges
                    // steeper than 45° are trimmed by 0.8 × the average depth, and flatter ones by
                    // 0.8 × the average length.
                    double lineTan = Math.Abs((edge.ToY - edge.FromY) / (edge.ToX - edge.FromX));
                    double smallestLength = 0;
                    if (lineTan > Math.Tan(Math.PI / 4.0))
                    {
                        smallestLength = averageDepth * 0.8;
                    }
                    else
                    {
                        smallestLength = averageLength * 0.8;
                    }
                    // Edges shorter than the trim length are skipped, and the loop moves on to the
                    // next edge.
                    if (!(edge.Length < smallestLength))
                    {
                        // The trim is removed from both ends. For example, edge (0,0)–(100,10)
                        // with an average length of 50 loses 40 at each end, leaving about 20.5
                        // units.
                        edge = new Line(edge.From + (smallestLength * edgeDirection), edge.To - (smallestLength * edgeDirection));
                        // This copy keeps the trimmed but unconsumed edge, so the edge can be
                        // reset if its only placement is undone.
                        Line edgeCopy = new Line(new Point3d(edge.From), new Point3d(edge.To));
                        List<Building> placedBuildings = new List<Building> { };//存放本循环布置的建筑
                        int number = 0;
                        List<int> usedBuildingListInt = new List<int>();
                        double usedMaxOffsetDist = 0;
                        // Groups are visited in list order. Within each group, buildings are taken
                        // from the front for as long as LocateBuildingAlongLine accepts them, and
                        // each acceptance shortens the edge from its start.
                        for (int j = 0; j < listOfBuildingList.Count; j++)
                        {
                            while (listOfBuildingList[j].Count > 0)
                            {
                                Building volume = listOfBuildingList[j][0];
                                double offsetDist = 0;//存储偏移距离参数，如果走通道则存储偏移距离，否则等于0
                                bool parallet = false;
                                // On success, the building is positioned along the edge and the
                                // edge is cut to the part that is still free. The flag reports
                                // whether the building lies along the edge or at the site angle.
                                bool located = LocateBuildingAlongLine(siteLongAxis, ref edge, ref volume, out offsetDist, out parallet);
                                // The offset is compared before the located check, so a rejected
                                // building that still wrote an offset can raise the maximum. The
                                // largest offset later sets the band width in
                                // SurroundingPopulation.
                                if(offsetDist > usedMaxOffsetDist) 
                                { 
                                    usedMaxOffsetDist = offsetDist; 
                                }
                                if (!located)//当不能放时检查下一组建筑
                                {
                                    break;
                                }
                                MoveBuildingIntoBoundary(ref volume, curve, parallet);//将放置的建筑移动到场地边界范围内

                                // The edge is recorded only once, on its first placement. edges[i]
                                // still holds the untrimmed edge here, because the write-back
                                // below comes after this check.
                                if (number == 0)
                                {
                                    usedEdges.Add(edges[i]);
                                }
                                number++;
                                placedBuildings.Add(volume);
                                listOfBuildingList[j].RemoveAt(0);
                                usedBuildingListInt.Add(j);
                                // When the edge is used up, this inner loop ends and edges[i]
                                // keeps its previous value. The next group then fails at once on
                                // the zero-length line.
                                if (Geometry_2D.LineIsEmpty(edge)) //线没有可用长度时检查下一组建筑
                                {
                                    break;
                                }
                                edges[i] = edge;//检查线条剩余可用长度，更新至线列表的线
                            }
                        }
                        // An edge keeps its buildings only if it holds at least two, or exactly
                        // one when that building was the last one remaining in every group.
                        if (placedBuildings.Count >= 2) 
                        {
                            usedBuildingsList.Add(placedBuildings);//保存有效可用栋数
                            offsetForEachEdge.Add(usedMaxOffsetDist);
                            foreach (Building building in placedBuildings)
                            {
                                placedVolumes.Add(building);
                            }
                        }
                        else if (placedBuildings.Count == 1)
                        {
                            // When every group is empty, the single building is accepted and the
                            // edge loop ends, because nothing is left to place.
                            if (listOfBuildingList.Sum(v=>v.Count) == 0)
                            {
                                usedBuildingsList.Add(placedBuildings);//保存有效可用栋数
                                offsetForEachEdge.Add(usedMaxOffsetDist);
                                foreach (Building building in placedBuildings)
                                {
                                    placedVolumes.Add(building);
                                }
                                break;
                            }
                            else
                            {
                                // Otherwise, the lone building goes back to the front of the group
                                // it came from and its edge is removed from usedEdges. Surrounding
                                // then returns, so no later edge is tried and placements on
                                // earlier edges remain.
                                int index = usedBuildingListInt[0];
                                listOfBuildingList[index].Insert(0, placedBuildings[0]);//将本循环中放入列表的唯一栋数重新加入可用栋数列表
                                usedEdges.RemoveAt(usedEdges.Count - 1);//移除该条已用边缘
                                edge = new Line(new Point3d(edgeCopy.From), new Point3d(edgeCopy.To));
                                return;
                            }
                        }
                        else
                        {
                            // An edge that accepted no building ends the search. Because the edges
                            // are ordered longest first, the shorter edges after it are not tried.
                            break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// 将建筑向场地内侧平移半个进深（或长度），使其外边落在边线上
        /// </summary>
        /// <param name="building"></param>
        /// <param name="curve"></param>
        /// <param name="parallelWithLine"></param>
        private static void MoveBuildingIntoBoundary(ref Building building, Curve curve, bool parallelWithLine = true)
        {
            // 根据尺寸偏移确定位置
            var massPro = AreaMassProperties.Compute(curve);
            // The site centroid is recomputed on every call and decides which side of the
            // building's origin counts as inside.
            Point3d centroid = massPro.Centroid;
            // For a building placed along an edge, Surrounding built its Y axis with a
            // non-negative Y component. Moving half a depth against the centroid's Y side then
            // pulls the building toward the site's interior; for example, an origin at y = 100
            // with the centroid at y = 50 and a depth of 12 moves to about y = 94.
            if (parallelWithLine)
            {
                if (centroid.Y < building.Position.Origin.Y)
                {
                    Point3d center = building.Position.Origin - building.Position.YAxis * building.Profile.Depth / 2;
                    building.BuildingTransform(new Plane(center, building.Position.XAxis, building.Position.YAxis), true, true);
                }
                else
                {
                    Point3d center = building.Position.Origin + building.Position.YAxis * building.Profile.Depth / 2;
                    building.BuildingTransform(new Plane(center, building.Position.XAxis, building.Position.YAxis), true, true);
                }
            }
            else
            {
                // For a building placed at the site angle, the shift is half the length along the
                // building's X axis, taken toward the side where the centroid's X lies.
                if (centroid.X < building.Position.Origin.X)
                {
                    Point3d center = building.Position.Origin - building.Position.XAxis * building.Profile.Length / 2;
                    building.BuildingTransform(new Plane(center, building.Position.XAxis, building.Position.YAxis), true, true);
                }
                else
                {
                    Point3d center = building.Position.Origin + building.Position.XAxis * building.Profile.Length / 2;
                    building.BuildingTransform(new Plane(center, building.Position.XAxis, building.Position.YAxis), true, true);
                }
            }
        }

        /// <summary>
        /// 若线段长小于建筑长，把JInfo.Line转向最近轴线，并修建线段
        /// </summary>
        /// <param name="axisDir"></param>
        /// <param name="line"></param>
        /// <param name="volume"></param>
        /// <returns></returns>
        private static bool LocateBuildingAlongLine(Vector3d axisDir, ref Line line, ref Building volume, out double offsetDist, out bool parallelWithLine, double maxRotation = Math.PI / 4.0)
        {   
            //传出线段到建筑内边轮廓（沿线方向）距离
            offsetDist = 0;
            //先得到线段两端端点用于运算
            var fromPoint = line.From;
            var toPoint = line.To;
            var profile = volume.Profile;
            // With the default maxRotation of π/4, the threshold is tan 45° = 1. A vertical edge
            // gives an infinite ratio and takes this branch, while a zero-length line gives NaN
            // and takes the other branch.
            if (Math.Abs((fromPoint.Y - toPoint.Y) / (fromPoint.X - toPoint.X)) > Math.Tan(maxRotation))
                //若线段斜率绝对值大于最大旋转角度的正切值
            {
                parallelWithLine = false;
                // In this branch the building is aligned to the site angle, not to the edge.
                var cosTheta = Math.Cos(MySiteManager.Instance.Angle);
                var sinTheta = Math.Sin(MySiteManager.Instance.Angle);
                var newX = new Vector3d(cosTheta, sinTheta, 0);
                MyToolkit.Geometry_2D.SortVector(ref newX, "X");
                // newY is newX turned 90° counter-clockwise, so together they form a right-handed
                // frame in the XY plane.
                var newY = new Vector3d(-newX.Y, newX.X, 0);
                // When the edge is shorter than the building's depth along newY projected on it,
                // the building is rejected.
                if (line.Length < Math.Abs(ProjectionLength(newY * profile.Depth, line)))
                {
                    //若线段长度小于建筑长度，返回false，走不了。否则进行旋转
                    return false;
                }
                // xDirection runs along the edge and yDirection is its left-hand normal. They are
                // used to measure how the rotated building sits relative to the edge.
                Vector3d xDirection = toPoint - fromPoint;
                xDirection.Unitize();
                Vector3d yDirection = new Vector3d(-xDirection.Y, xDirection.X, xDirection.Z);
                //旋转
                volume.BuildingTransform(new Plane(fromPoint + xDirection * profile.Depth / 2, newX, newY), false, true);

                // dx is how far the building's length vector reaches across the edge. For example,
                // with a site angle of 0, a length of 60 and an edge pointing up along Y, the
                // projection is −60, so dx is 60 and offsetDist is 73.
                double dx = Math.Abs(ProjectionLength(newX * profile.Length, yDirection));
                offsetDist = dx + 13;
                //旋转后切掉多余的（建筑留边，出后退距离后面通道用）
                double heightSet = volume.Height > 27 ? Math.Max(30, 0.5 * volume.Height) : 1.2 * volume.Height;
                // A zero dot product means the depth axis is perpendicular to the edge. The
                // division below would then have no finite value, so the building is rejected.
                if (newY * xDirection == 0)
                {
                    return false;//旋转之后建筑线平行于场地，直接返回false不进行操作
                }
                // Because newY is a unit vector, temp equals (depth + 1.2·heightSet) / |cos θ|,
                // where θ is the angle between newY and the edge. For example, a depth of 12 and a
                // height of 20 give 40.8 along an edge parallel to newY.
                double temp = Math.Abs((profile.Depth + heightSet * 1.2) * (newY.Length / (newY * xDirection)));

                if (line.Length > temp)//放得下时
                {
                    // The edge keeps its end point and loses temp from its start, and that
                    // remainder is what the next building in Surrounding uses.
                    line = new Line(fromPoint + (xDirection * temp), toPoint);
                }
                else
                {
                    // A zero-length line marks the edge as used up, and the caller checks for this
                    // with Geometry_2D.LineIsEmpty.
                    line = new Line(0, 0, 0, 0, 0, 0);//放不下就清0
                }
            }
            else//线段斜率小于设定值，无需旋转
            {
                // In this branch the building's long side lies along the edge, so the edge must be
                // at least as long as the building.
                parallelWithLine = true;
                if (line.Length < profile.Length)//进深满足时走下去，不满足不能放
                {
                    return false;
                }
                // Swapping the ends makes xDirection point toward +X. That gives yDirection a
                // non-negative Y, which MoveBuildingIntoBoundary relies on when it compares Y
                // values.
                if (fromPoint.X > toPoint.X)
                {
                    line = new Line(toPoint, fromPoint);
                    fromPoint = line.From;
                    toPoint = line.To;
                }
                var xDirection = toPoint - fromPoint;
                xDirection.Unitize();
                var yDirection = new Vector3d(-xDirection.Y, xDirection.X, xDirection.Z);
                // The building is centered half a length from the edge's start, with its axes
                // along and across the edge.
                volume.BuildingTransform(new Plane(fromPoint + xDirection * profile.Length / 2, xDirection, yDirection), false, true);
                //改变建筑物位置信息
                double heightSet = volume.Height > 27 ? Math.Max(30, 0.5 * volume.Height) : 1.2*volume.Height;
                offsetDist = profile.Depth + heightSet;
                // Each building uses its length plus a gap of 18. For example, an edge of 150 with
                // a length of 60 keeps the part starting 78 from its start, which leaves 72.
                if (line.Length > profile.Length + 18)
                {                    
                    line = new Line(fromPoint + (xDirection * (profile.Length + 18)), toPoint);
                }
                else
                {
                    line = new Line(0, 0, 0, 0, 0, 0);
                }
            }
            return true;
        }

        /// <summary>
        /// 计算向量在线段方向的投影长度
        /// </summary>
        /// <param name="vector"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        private static double ProjectionLength(Vector3d vector, Line line)
        {
            // This is the signed scalar projection, (vector·v)/|v|² × |v| = (vector·v)/|v|. The
            // sign says whether the vector points with the line or against it, and a zero-length
            // line yields a non-finite value instead of an exception.
            Vector3d v = line.To - line.From;//向量化,以线段方向为方向,算向量在方向向量上的投影
            double productWithPr = (vector) * v;
            double length = v.SquareLength;
            return productWithPr / length * v.Length;
        }

        /// <summary>
        /// 计算向量在另一向量方向的投影长度
        /// </summary>
        /// <param name="vector1"></param>
        /// <param name="vector2"></param>
        /// <returns></returns>
        private static double ProjectionLength(Vector3d vector1, Vector3d vector2)
        {
            // This overload uses the same formula with a direction vector in place of a line. For
            // example, (3, 4, 0) projected on (2, 0, 0) gives 3.
            double productWithPr = (vector1) * vector2;
            double length = vector2.SquareLength;
            return productWithPr / length * vector2.Length;
        }
        #endregion
        #region 配比计算
        /// <summary>
        /// 配比预计算
        /// </summary>
        public static void PreRatioCalculation()
        {
            // The unit areas and their target ratios are collected in the order of UnitRatioList2,
            // so the two lists line up by index for PreCalculator.
            int typeLimit = SettingManager.Instance.TypeLimit;
            List<double> unitTypeAreaSet = new List<double>();
            List<double> unitTypeRatioSet = new List<double>();
            foreach (var unitData in MainViewModel.Instance.UnitRatioList2)
            {
                unitTypeAreaSet.Add(unitData.UnitArea);
                unitTypeRatioSet.Add(SettingManager.Instance.UnitRatio[unitData.UnitName]);
            }
            #region 求楼型组合
            List<PreBuildingType> btypes = BuildingTypeManager.PreBuildingTypes;
            int btypeNum = btypes.Count;
            int estimateTime = 0;
            // The time estimate is only printed. With 4 building types it is 4² = 16 s when the
            // smallest level range is below 3 and fewer than three types share it, and 4³ = 64 s
            // otherwise.
            int minLevelRange = btypes.Min(b => b.LevelMax - b.LevelMin);
            int minLevelRangeCount = btypes.FindAll(b => b.LevelMax - b.LevelMin == minLevelRange).Count;
            if (btypeNum < 3)
            {
                estimateTime = btypeNum;
            }
            else if (minLevelRange < 3 && minLevelRangeCount < 3)
            {
                estimateTime = (int)Math.Pow(btypeNum, 2);
            }
            else
            {
                estimateTime = (int)Math.Pow(btypeNum, 3);
            }
            RhinoApp.WriteLine($"正在计算，预计等待{estimateTime} s......");
            PreCalculator pre = new PreCalculator(unitTypeAreaSet, unitTypeRatioSet, btypes);
            //找出所有可能的楼型组合。
            pre.CalBTypeCombination(1, btypes.Count() + 1);
            //已剔除相同高度的楼型。下取整
            #endregion

            #region 求各类楼型的数量可能
            double tolerance = 0.02;
            // A single building type gets a looser area tolerance, 0.05 instead of 0.02, which is
            // passed to IsValidArea.
            if(btypes.Count == 1)
            {
                tolerance = 0.05;
            }
            // For each combination, the calls below must run in this order. SetCombination selects
            // it, and the next three calls fill BNumPartitionSet and BLevelCombinations, which the
            // nested loops read.
            foreach (List<PreBuildingType> btypeCombination in pre.BTypeCombinations)
            {
                pre.SetCombination(btypeCombination);
                pre.CalBNumRange();
                //一个楼型组合中局部方案数量是 (n-1)!/((k-1)!(n-k)!)，符合排列组合
                pre.CalBNumPartition();
                //求不同层结构组合情况
                pre.CalBLevelCombination();
                // Every partition is paired with every level combination, and only pairs that pass
                // all three validity checks are kept.
                foreach (List<int> bnumPartition in pre.BNumPartitionSet)
                {
                    foreach (List<int> levelCombination in pre.BLevelCombinations)
                    {
                        //求得结果
                        PreCalSolution result = new PreCalSolution(btypeCombination, levelCombination, bnumPartition, pre);
                        //可行性检验
                        if (result.IsValidArea(tolerance) && result.IsValidRatio() && result.IsValidSMRatio())
                        {
                            result.CalOutput();
                            pre.SolutionList.Add(result);
                            // The search stops at 50 valid solutions. Both exit paths store the
                            // same list in DesignOptions.PreCalSolutions.
                            if (pre.SolutionList.Count >= 50)
                            {
                                DesignOptions.PreCalSolutions = pre.SolutionList;
                                return;
                            }
                        }
                    }
                }
            }
            #endregion

            DesignOptions.PreCalSolutions = pre.SolutionList;
        }

        /// <summary>
        /// 配比计算
        /// </summary>
        public static void RatioCalculation()
        {
            #region 数据准备
            List<BuildingPrototype> prototypes = BuildingTypeManager.BuildingPrototypes;
            #endregion
            // Mode 0 runs the recursive search over building counts. Any other mode scales a fixed
            // building ratio to the site's building area.
            if (SettingManager.Instance.SelectedMode == 0)//原方法，面积比
            {
                Dictionary<string, double> bNums = new Dictionary<string, double>();
                UnitRatioFinder(MySiteManager.Instance.CalBuildingArea, bNums, prototypes, 0);
            }
            else//BuildingRatio方法（实际面积），数量比
            {
                BuildingRatioFinder(prototypes);
            }
        }

        /// <summary>
        /// 楼型数量与栋数比方法
        /// </summary>
        /// <param name="restArea"></param>
        /// <param name="bNums"></param>
        /// <param name="prototypes"></param>
        /// <param name="depth"></param>
        private static void UnitRatioFinder(double restArea, Dictionary<string, double> bNums, List<BuildingPrototype> prototypes, int depth)
        {
            // This is a depth-first search with one recursion level per prototype. A branch that
            // assigns counts to every prototype without exceeding the remaining area returns
            // without recording anything.
            if (depth >= prototypes.Count)
            {
                return;
            }
            var current = prototypes[depth];
            // The count runs up to the first value that can exceed the remaining area. For
            // example, 1000 remaining with an area of 300 gives ceil(3.33) = 4, so the counts
            // tried are 0 to 4.
            int maxCount = (int)Math.Ceiling(restArea / current.Area);

            for (int i = 0; i <= maxCount; i++)
            {
                var area = i * current.Area;
                // Each count gets its own copy of the dictionary, so sibling branches do not share
                // entries. Add throws if two prototypes have the same Tag.
                var newBNums = new Dictionary<string, double>(bNums);//深克隆存储下列建筑数量比的字典
                newBNums.Add(current.Tag, i);
                // Only overshooting combinations are evaluated, and prototypes after the current
                // depth are missing from the dictionary. In the example, count 4 gives 1200 > 1000
                // and is scored as {tag: 4}.
                if (area > restArea)
                {
                    CalSolution record = new CalSolution(newBNums, prototypes, null);//存储当前需求比
                    record.CalCompleteData();

                    // The first valid overshoot ends this level's loop, so larger counts of this
                    // prototype are not recorded. Invalid overshoots let the loop continue.
                    if (record.IsValidSolution())
                    {
                        DesignOptions.CalSolutions.Add(record);
                        break;
                    }
                }
                else
                {
                    // Counts that fit recurse into the next prototype with the area left over, so
                    // 0 to 3 in the example recurse with 1000, 700, 400 and 100.
                    UnitRatioFinder(restArea - area, newBNums, prototypes, depth + 1);
                }
            }
        }

        /// <summary>
        /// 楼型比方法
        /// </summary>
        /// <param name="prototypes"></param>
        private static void BuildingRatioFinder(List<BuildingPrototype> prototypes)
        {
            var dic = SettingManager.Instance.BuildingRatio;//楼型需求比
            var bNums = new Dictionary<string, double>();//各个楼型需要的数量
            double areaRatio = 0;
            // areaRatio is the area of one ratio set: the sum of each ratio times its prototype's
            // area.
            foreach (var key in dic.Keys)
            {
                int index = -1;
                for (int i = 0; i <= prototypes.Count; i++)
                {
                    if (prototypes[i].Tag == key)
                    {
                        index = i;
                        break;
                    }
                }
                areaRatio += dic[key] * prototypes[index].Area;
            }
            // For example, ratios A:2 and B:1 with areas 500 and 800 give areaRatio = 1800. A
            // target of 18000 then gives a multiplier of 10, which yields A = 20 and B = 10.
            var minRatio = MySiteManager.Instance.CalBuildingArea / areaRatio;
            foreach (var key in dic.Keys)
            {
                // Math.Round uses banker's rounding by default, so a count that lands exactly on
                // .5 rounds to the even neighbour.
                bNums.Add(key, Math.Round(dic[key] * minRatio));
            }
            //保留案例
            CalSolution record = new CalSolution(bNums, prototypes, null);
            record.CalCompleteData();
            DesignOptions.CalSolutions.Add(record);
        }       
        #endregion
        #region 规划网格有关
        /// <summary>
        /// 用网格划分地块范围，点到网格中
        /// </summary>
        /// <param name="useAngle"></param>
        /// <param name="buildings"></param>
        /// <param name="curve"></param>
        /// <param name="shortAxis"></param>
        /// <param name="longAxis"></param>
        /// <param name="maxAngle"></param>
        /// <returns></returns>
        public static List<Point3d> SiteCurveGrid(bool useAngle, List<List<Building>> buildings, Curve curve,
            Vector3d? shortAxis = null, Vector3d? longAxis = null, double maxAngle = 5)
        {
            List<Point3d> grid = new List<Point3d>();
            // The spacing rule is the same as in SurroundingPopulation: one fifth of the shortest
            // first-building length.
            double gridSize = buildings.Min(b => b[0].Profile.Length) / 5;
            // With useAngle set, the grid is aligned to the site angle, with its long axis at
            // (cos, sin) and its short axis turned 90° from it. Otherwise it is axis-aligned.
            if (useAngle)
            {
                double cosAngle = Math.Cos(MySiteManager.Instance.Angle);
                double sinAngle = Math.Sin(MySiteManager.Instance.Angle);
                Vector3d longAxisVector = new Vector3d(cosAngle, sinAngle, 0);
                Vector3d shortAxisVector = new Vector3d(-sinAngle, cosAngle, 0);
                grid = CreateGridWithDirection(curve, gridSize, shortAxisVector, longAxisVector);
            }
            else
            {
                grid = CreateOrthoGrid(curve, gridSize);
            }
            return grid;
        }

        /// <summary>
        /// 判断地块是否需要旋转
        /// </summary>
        /// <param name="maxAngle"></param>
        /// <returns></returns>
        public static bool SiteAngleLargeEnough(double maxAngle = 5)
        {
            // The stored angle is in radians and is converted to degrees before the comparison.
            // For example, 0.1 rad is about 5.73°, which is more than the default 5.
            if ((Math.Abs(MySiteManager.Instance.Angle * 180 / Math.PI) > maxAngle))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 根据传入的网格随机摆建筑
        /// </summary>
        /// <param name="angleRangeIndex"></param>
        /// <param name="buildings"></param>
        /// <param name="curve"></param>
        /// <param name="grid"></param>
        /// <param name="useAngle"></param>
        /// <param name="flatBuildingList"></param>
        /// <param name="fromCenter"></param>
        /// <returns></returns>
        public static bool SearchInGrid(int angleRangeIndex, List<List<Building>> buildings, Curve curve, List<Point3d> grid, 
            bool useAngle, out List<Building> flatBuildingList, bool fromCenter = false)
        {
            // The rotation candidates apply only to point buildings. Other buildings use the site
            // angle or 0, as PlaceBuildingWithConditionalRules decides.
            List<int> rotateAngles = PickAngleRange(angleRangeIndex);//返回角度范围
            flatBuildingList = new List<Building>();
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            for (int i = 0; i < buildings.Count; i++)
            {
                for (int j = 0; j < buildings[i].Count; j++)
                {
                    // The groups are flattened in order, so the placement order follows the
                    // caller's group order and then the order within each group.
                    buildings[i][j].Initialize(true);
                    flatBuildingList.Add(buildings[i][j]);
                }

            }
            // Footprint and clearance points of accepted buildings are stored here, and no later
            // footprint may contain any of them.
            List<Point3d> closeRecord = new List<Point3d>();//防障碍物用
            // Footprint points of accepted buildings are stored here, and no later building's
            // clearance curve may contain any of them, so spacing is checked in both directions.
            List<Point3d> usingRecord = new List<Point3d>();//防越界
            List<Building> relativePosition = new List<Building>();
            bool result = true;
            int resultIndex = 0;
            // By default the grid is ordered with the points farthest from its average point
            // first; fromCenter reverses this.
            if (!fromCenter)
            {
                grid = RoundedOrderPoints(grid, true);
            }
            else
            {
                grid = RoundedOrderPoints(grid, false);
            }
            // Each building takes the first grid point that passes every test. The first building
            // that fits nowhere ends the search.
            for (int i = 0; i < flatBuildingList.Count; i++)
            {
                // An empty grid places nothing.
                bool success = false;
                for (int j = 0; j < grid.Count; j++)
                {
                    success = true;
                    Point3d targetGridPoint = grid[j];
                    Building volume = flatBuildingList[i];
                    // The pose before each attempt is saved, so every rejected attempt returns the
                    // building to it.
                    Plane initialPlane = new Plane(volume.Position);//记录初始情况用于循环起始
                    PlaceBuildingWithConditionalRules(volume, rotateAngles, targetGridPoint, useAngle);//角度和位置调整
                    //布置出界处理
                    if (BuildingIsOutofRange(volume, curve))//出界判断
                    {
                        success = false;
                        volume.BuildingTransform(initialPlane, false, true);//恢复初始位置
                    }
                    else
                    {
                        // 与障碍物有交集
                        for (int m = 0; m < closeRecord.Count; m++)
                        {
                            // Rejection counts points on the footprint's edge as well as points
                            // inside it, because only Outside passes.
                            if (volume.Profile.RealProfile.ToNurbsCurve().Contains(closeRecord[m], Plane.WorldXY, tolerance) != PointContainment.Outside)
                            {
                                success = false;
                                volume.BuildingTransform(initialPlane, false, true);
                                break;
                            }
                        }

                        for (int k = 0; k < usingRecord.Count; k++)
                        {
                            if ((volume.IsHighrise ? volume.HighriseClearance :  volume.MultistoryClearance).Contains(usingRecord[k], Plane.WorldXY, tolerance) != PointContainment.Outside)
                            {
                                success = false;
                                volume.BuildingTransform(initialPlane, false, true);
                                break;
                            }
                        }

                        //没有越界且没有侵占已用空间===可以放
                        if (success)
                        {
                            List<Point3d> allUsingPoints = new List<Point3d>(), placedVolumePoints = new List<Point3d>();
                            // The grid shrinks after each acceptance, so later buildings do not
                            // reuse covered points. The inner loop breaks right away, so changing
                            // the list here does not disturb its iteration.
                            grid = SubtractFromGrid(grid, volume, out allUsingPoints, out placedVolumePoints);//减去建筑围合空间
                            usingRecord.AddRange(placedVolumePoints);
                            closeRecord.AddRange(allUsingPoints);
                            break;
                        }
                    }
                }
                if (!success)
                {
                    // On failure, the building at resultIndex and everything after it are treated
                    // as unplaced.
                    resultIndex = i;
                    result = false;
                    break;
                }
            }
            if (!result)
            {
                // The list is trimmed from the end. For example, with 5 buildings where the third
                // fails, resultIndex is 2, so indices 4, 3 and 2 are removed and 2 buildings
                // remain.
                for (int l = flatBuildingList.Count - 1; l >= resultIndex; l--)
                {
                    flatBuildingList.RemoveAt(l);
                }
            }

            return result;
        }

        /// <summary>
        /// 点的一系列处理
        /// </summary>
        /// <param name="points"></param>
        /// <param name="fromCenterDescending"></param>
        /// <returns></returns>
        private static List<Point3d> RoundedOrderPoints(List<Point3d> points, bool fromCenterDescending)
        {
            // Ordering uses the average of the grid points, not the site centroid, so it follows
            // how the points are spread.
            Point3d sumPoint = Point3d.Origin;//存储点位
            foreach (Point3d point in points)//加起来
            {
                sumPoint += point;
            }
            Point3d averagePoint = sumPoint / points.Count;//点位除以数量
            if (fromCenterDescending)
            {
                // Squared distance gives the same order as distance and avoids square roots.
                points = points.OrderByDescending(p => p.DistanceToSquared(averagePoint)).ToList();
            }
            else
            {
                points = points.OrderBy(p => p.DistanceToSquared(averagePoint)).ToList();
            }
            return points;
        }

        /// <summary>
        /// 在指定的点进行建筑变换
        /// </summary>
        /// <param name="building"></param>
        /// <param name="rotateAngles"></param>
        /// <param name="point"></param>
        /// <param name="useAngle"></param>
        public static void PlaceBuildingWithConditionalRules(Building building, List<int> rotateAngles, Point3d point, bool useAngle)
        {
            // With useAngle set, non-point buildings follow the site angle. Without it, they keep
            // world alignment, and point buildings take a random angle from the candidates in both
            // cases.
            double placeAngle;
            if (useAngle)
            {
                if (building.IsPointBuilding())
                {
                    placeAngle = PickAngle(rotateAngles);//选择随机角度
                }
                else
                {
                    placeAngle = MySiteManager.Instance.Angle;//场地地块角度
                }
                PlaceBuildingWithGivenAngle(building, placeAngle, point);//建筑转换
            }
            else
            {
                double placeCenterAngle = 0;
                if (building.IsPointBuilding())
                {
                    placeCenterAngle = PickAngle(rotateAngles);//选择随机角度
                }
                PlaceBuildingWithGivenAngle(building, placeCenterAngle, point);//建筑转换
            }
        }

        /// <summary>
        /// 对建筑进行转换
        /// </summary>
        /// <param name="building"></param>
        /// <param name="radianAngle"></param>
        /// <param name="point"></param>
        private static void PlaceBuildingWithGivenAngle(Building building, double radianAngle, Point3d point)
        {
            // The placement plane's axes are rotated by the angle. For example, π/2 gives an X
            // axis of (0, 1) and a Y axis of (−1, 0).
            double cosAngle = Math.Cos(radianAngle);
            double sinAngle = Math.Sin(radianAngle);
            Vector3d x = new Vector3d(cosAngle, sinAngle, 0);//x轴
            Vector3d y = new Vector3d(-sinAngle, cosAngle, 0);
            // The building is placed with its plane origin on the grid point.
            building.BuildingTransform(new Plane(point, x, y), false, true);
        }

        /// <summary>
        /// 允许建筑摆布的角度范围
        /// </summary>
        public static List<int[]> angleRange = new List<int[]>
            {
                new int[2],
                new int[]{ -45, -30 },
                new int[]{ -25, -5 },
                new int[]{ 5, 25 },
                new int[]{ 30, 45 }
            };
        /// <summary>
        /// 确定允许建筑摆布的范围
        /// </summary>
        /// <param name="angleRangeIndex"></param>
        /// <returns></returns>
        public static List<int> PickAngleRange(int angleRangeIndex)
        {
            // angleRange[0] is a zero-filled pair, {0, 0}. Any index outside angleRange returns
            // three zero angles.
            List<int> ret = new List<int> { 0, 0, 0 };
            for (int i = 0; i < angleRange.Count; i++)
            {
                if (i == angleRangeIndex)
                {
                    ret = DivideInterval(angleRange[i]);
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// 将传入的间隔数组等分
        /// </summary>
        /// <param name="interval"></param>
        /// <returns></returns>
        private static List<int> DivideInterval(int[] interval)
        {
            // The interval is stepped by 5 from its start and its end is then added. For example,
            // {−45, −30} gives −45, −40, −35, −30 and {5, 25} gives 5, 10, 15, 20, 25.
            List<int> newInterval = new List<int>();
            int start = interval[0];
            int end = interval[1];
            // Integer division truncates, and the end is always appended. A span that is not a
            // multiple of 5 therefore ends with a shorter step, and {0, 0} yields [0].
            int n = (end - start) / 5;
            for (int i = 0; i < n; i++)
            {
                int num = start + i * 5;
                newInterval.Add(num);
            }
            newInterval.Add(end);
            return newInterval;
        }

        /// <summary>
        /// 随机抽取角度值
        /// </summary>
        /// <param name="angles"></param>
        /// <returns></returns>
        private static double PickAngle(List<int> angles)
        {
            // Next(Count) picks a uniform index in [0, Count). The angle is in degrees, so 30
            // becomes π/6 ≈ 0.5236 rad.
            Random rnd = new Random();
            int num = rnd.Next(angles.Count);//随机数[,)
            return angles[num] * Math.PI / 180;
        }

        /// <summary>
        /// 选择网格的产生方式
        /// </summary>
        /// <param name="gridSize"></param>
        /// <param name="curve"></param>
        /// <param name="useAngle"></param>
        /// <param name="minAngle"></param>
        /// <param name="shortAxis"></param>
        /// <param name="longAxis"></param>
        /// <returns></returns>
        private static List<Point3d> CurveGrid(double gridSize, Curve curve, out bool useAngle,
            double minAngle = 5, Vector3d? shortAxis = null, Vector3d? longAxis = null)
        {
            useAngle = false;
            List<Point3d> grid = new List<Point3d>();
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            // When both axes are given, the oriented grid is always used, whatever their angle to
            // world X.
            if (shortAxis.HasValue && longAxis.HasValue)//长短轴可用
            {
                useAngle = true;
                shortAxis.Value.Unitize();
                longAxis.Value.Unitize();
                grid = CreateGrid(curve, gridSize, true, shortAxis, longAxis);//按场地长宽方阵划分
                // The second OrderByDescending replaces the first sort key. Points are therefore
                // ordered by descending projection on the long axis, and because LINQ ordering is
                // stable, the earlier short-axis order only breaks ties.
                grid = grid.OrderBy(p => new Vector3d(p) * shortAxis.Value).OrderByDescending(p => new Vector3d(p) * longAxis.Value).ToList();
                return grid;
            }
            else
            {
                Vector3d vectorA = shortAxis ?? new Vector3d();
                Vector3d vectorB = longAxis ?? new Vector3d();
                // The axes come from the site shape. CurveAxisDirection has already set the long
                // axis to a non-negative X component.
                CurveAxisDirection(curve, out vectorA, out vectorB);//得到长短轴
                vectorA.Unitize();
                vectorB.Unitize();
                shortAxis = vectorA;
                longAxis = vectorB;
                // The long axis's angle to world X is converted to degrees. Only a tilt above
                // minAngle switches to an oriented grid.
                double angle = Sunlight.VectorVectorAngle(longAxis.Value, Vector3d.XAxis) * 180 / Math.PI;
                if (Math.Abs(angle) > minAngle)
                //确保长边也存在有效的偏斜角度（=场地相对用地偏斜角度）
                {
                    useAngle = true;
                }
                if (useAngle)
                {
                    grid = CreateGrid(curve, gridSize, true, shortAxis, longAxis);//按场地长宽方阵划分
                    grid = grid.OrderBy(p => new Vector3d(p) * shortAxis.Value).OrderByDescending(p => new Vector3d(p) * longAxis.Value).ToList();
                    //按顺时针旋转次序进行排序
                    return grid;
                }
                else
                {
                    grid = CreateGrid(curve, gridSize, false);
                    // The axis-aligned grid is ordered by row, with the lowest Y first and each
                    // row running from high X to low X.
                    grid = grid.OrderBy(p => p.Y).ThenByDescending(p => p.X).ToList();//得到grid的具体排序方式
                    return grid;
                }
            }
        }

        /// <summary>
        /// 判断建筑是否超出场地摆布范围
        /// </summary>
        /// <param name="building"></param>
        /// <param name="curve"></param>
        /// <returns></returns>
        private static bool BuildingIsOutofRange(Building building, Curve curve)
        {
            // Only the vertices of the bounding profile are tested, and the repeated closing point
            // is skipped. A vertex on the site boundary still counts as in range.
            bool ret = false;
            Polyline bound = building.Profile.BoundingProfile;//得到建筑的边界围合线
            for (int i = 0; i < bound.Count - 1; i++)//检查每一个角点是否都在场地范围内
            {
                if (curve.Contains(bound[i], Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) == PointContainment.Outside)
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// 网格规划创建方法是否需要创建角度方向
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="gridSize"></param>
        /// <param name="useAxisDirection"></param>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        private static List<Point3d> CreateGrid(Curve curve, double gridSize, bool useAxisDirection = false, Vector3d? v1 = null, Vector3d? v2 = null)
        {
            // CurveAxisDirection is called only when an oriented grid is requested and one of the
            // axes is missing.
            List<Point3d> grid = new List<Point3d>();
            if (!useAxisDirection)
            {
                grid = CreateOrthoGrid(curve, gridSize);
            }
            else
            {
                Vector3d shortAxis = new Vector3d(), longAxis = new Vector3d();
                if (v1 != null && v2 != null)
                {
                    shortAxis = (Vector3d)v1;
                    longAxis = (Vector3d)v2;
                }
                else
                {
                    CurveAxisDirection(curve, out shortAxis, out longAxis);
                }
                
                grid = CreateGridWithDirection(curve, gridSize, shortAxis, longAxis);
            }
            return grid;
        }

        /// <summary>
        /// 计场地最小包围盒，用长短轴进行分割
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="gridSize">网格边长</param>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        private static List<Point3d> CreateGridWithDirection(Curve curve, double gridSize, Vector3d v1, Vector3d v2)
        {
            List<Point3d> grid = new List<Point3d>();//初始化
            Box box;
            // The box is fitted in a plane at the site centroid whose X axis is v2 and whose Y
            // axis is v1. Corners 0 to 1 therefore run along v2, and corners 0 to 3 run along v1.
            curve.GetBoundingBox(new Plane(AreaMassProperties.Compute(curve).Centroid, v2, v1), out box);
            v1.Unitize();
            v2.Unitize();
            var pts = box.GetCorners();
            Point3d LeftBottomPoint = pts[0];
            Point3d RightBottomPoint = pts[1];
            Point3d RightTopPoint = pts[2];
            Point3d LeftTopPoint = pts[3];
            // The row counts are truncated. For example, a box 100 long and 40 wide with a spacing
            // of 8 gives 5 steps along v1 and 12 along v2, which is 6 × 13 = 78 candidate points.
            int xNum = (int)(LeftBottomPoint.DistanceTo(LeftTopPoint) / gridSize);
            int yNum = (int)(LeftBottomPoint.DistanceTo(RightBottomPoint) / gridSize);
            //顶点距离除以网格长度得到行列数
            for (int i = 0; i <= xNum; i++)
            {
                for (int j = 0; j <= yNum; j++)//用行列数进行网格数列表的初始化
                {
                    // Candidates start at the box's first corner and step along the unit axes.
                    // Only points strictly inside the site are kept, so points on the boundary are
                    // dropped.
                    Point3d newPoint = new Point3d(LeftBottomPoint) + i * gridSize * v1 + j * gridSize * v2;//根据方向与网格长度
                    //v方便快速计算新点位
                    if (curve.Contains(newPoint, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) == PointContainment.Inside)
                    {
                        grid.Add(newPoint);
                    }
                }
            }
            return grid;
        }

        /// <summary>
        /// 正交网格
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="gridSize">网格边长</param>
        /// <returns></returns>
        private static List<Point3d> CreateOrthoGrid(Curve curve, double gridSize)
        {
            List<Point3d> grid = new List<Point3d>();//初始化
            // Passing false asks for a box that may be looser than the exact one, which can only
            // add candidate points that the containment test then drops.
            var bBox = curve.GetBoundingBox(false);//不以场地自身范围为基础
            // The grid steps from the box's minimum corner and sets every point to z = 0. For
            // example, x from 0 to 50 with a spacing of 8 gives 0, 8, … 48. gridSize must be
            // positive for these loops to end.
            for (double x = bBox.Min.X; x <= bBox.Max.X; x += gridSize)
            {
                for (double y = bBox.Min.Y; y <= bBox.Max.Y; y += gridSize)
                {
                    var point = new Point3d(x, y, 0);
                    //初始化判定方式：如果点在场地范围内则保留网格
                    if (curve.Contains(point, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) == PointContainment.Inside)
                    {
                        grid.Add(point);
                    }
                }
            }
            return grid;
        }

        /// <summary>
        /// 从grid网格中删减掉被占用的网格
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="building"></param>
        /// <param name="allUsingPoints"></param>
        /// <param name="buildingSelfUsingPoints"></param>
        /// <returns></returns>
        private static List<Point3d> SubtractFromGrid(List<Point3d> grid, Building building, out List<Point3d> allUsingPoints, 
            out List<Point3d> buildingSelfUsingPoints)
        {
            // The caller's list is changed in place and then returned, so each caller gets back
            // the same list it passed in.
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            allUsingPoints = new List<Point3d>();//初始化
            buildingSelfUsingPoints = new List<Point3d>();
            Polyline bound = building.Profile.BoundingProfile;//顶点坐标
            // The clearance curve depends on whether the building counts as highrise. It may be
            // null, and in that case only the footprint removes points.
            Curve frontCurve = building.IsHighrise ? building.HighriseClearance : building.MultistoryClearance;// 判断是否为高层，返回对应外扩线（类）
            List<Curve> curveList = new List<Curve>();
            curveList.Add(frontCurve);

            // The loop runs backward, so RemoveAt does not shift points that have not been visited
            // yet.
            for (int i = grid.Count - 1; i >= 0; i--)//倒序遍历
            {
                var targetPoint = grid[i];
                bool placed = false;
                //如果点在建筑轮廓内
                if (building.Profile.RealProfile.ToNurbsCurve().Contains(targetPoint, Plane.WorldXY, tolerance) != PointContainment.Outside)
                {
                    placed = true;
                    buildingSelfUsingPoints.Add(targetPoint);//网格点不再作为可用点
                    allUsingPoints.Add(targetPoint);//也不再作为一切点的可用点
                }
                //如果点在外扩线里面，且外扩线不为空
                if (!placed && frontCurve != null && frontCurve.Contains(targetPoint, Plane.WorldXY, tolerance) != PointContainment.Outside)
                {
                    placed = true;
                    allUsingPoints.Add(targetPoint);
                }
                // Footprint points go to both output lists, while clearance-only points go only to
                // allUsingPoints. Both kinds leave the grid.
                if (placed)
                {
                    grid.RemoveAt(i);//移除代码，区分开上述两个规则，适应不同需求点的类型
                }
            }
            return grid;
        }

        /// <summary>
        /// 创建错位网格方法
        /// </summary>
        /// <param name="buildings"></param>
        /// <param name="curve"></param>
        /// <param name="placedBuildings"></param>
        public static bool NorthStaggeredPopulation(List<List<Building>> buildings, Curve curve, out List<Building> placedBuildings)
        {
            bool createdResult = true;
            placedBuildings = new List<Building>();
            // The axis-aligned box gives the site's width and height, because point2 is the corner
            // at maximum X and minimum Y, and point3 is the corner at minimum X and maximum Y.
            BoundingBox bound = curve.GetBoundingBox(true);
            var point1 = bound.Corner(true, true, true);
            var point2 = bound.Corner(false, true, true);
            var point3 = bound.Corner(true, false, true);
            double xDistance = point1.DistanceTo(point2);//顶边距离
            double yDistance = point1.DistanceTo(point3);//侧边距离
            double longest = buildings.Max(b => b[0].Profile.Length);//最长边
            double longestWidth = buildings.Max(b => b[0].Profile.Depth);//最宽边
            double smallestWidth = buildings.Min(b => b[0].Profile.Depth);//最窄边
            // The layout fails early when the longest building is at least as long as the site is
            // wide, or the deepest building is at least as deep as the site is high.
            if (longest >= xDistance)
            {
                return false;//建筑找不到合适的摆布，直接返回false
            }
            if (longestWidth >= yDistance)
            {
                return false;
            }
            // Reordering creates a new outer list, so removing emptied groups does not affect the
            // caller's list. The inner lists are shared, and placed buildings are removed from
            // them.
            buildings = buildings.OrderByDescending(b => b[0].Profile.Length).ToList();//以建筑长度顺序降序排序
            while (buildings.Count > 0)
            {
                if (placedBuildings.Count > 0)
                {
                    // From the second round on, the site is cut at the highest placed building.
                    // Vertex 3 of each bounding profile supplies that building's Y value.
                    double maxPosition = placedBuildings.Max(b => b.Profile.BoundingProfile[3].Y);
                    //获取最上方的线段
                    Line topCrossLine = MyToolkit.Intersection_Toolkit.PlaneCurveIntSegment(new Plane(new Point3d(0, maxPosition, 0), Vector3d.YAxis), curve);
                    // The site's perimeter is used as the extension distance, so the cut line and
                    // the cutting box both reach past the site.
                    double limitCrossLine = curve.GetLength();
                    topCrossLine.Extend(limitCrossLine, limitCrossLine);
                    Point3d point4 = topCrossLine.From;
                    Point3d point5 = topCrossLine.To;
                    // The ends are ordered by X, so the box outline below keeps a consistent
                    // winding.
                    if (point4.X > point5.X)
                    {
                        Point3d temp = point4;
                        point4 = point5;
                        point5 = temp;
                    }
                    // The rectangle runs from the cut line down by the perimeter length and is
                    // lowered 1 unit. Extruded by 2, it forms a slab around z = 0.
                    Polyline topCropPolyline = new Polyline(new Point3d[] { point4 - Vector3d.ZAxis, point5 - Vector3d.ZAxis,
                    point5 - Vector3d.YAxis * limitCrossLine - Vector3d.ZAxis, point4 - Vector3d.YAxis * limitCrossLine -Vector3d.ZAxis, point4 - Vector3d.ZAxis });
                    //形成场地剪切多段线
                    Brep topCropBrep = Surface.CreateExtrusion(topCropPolyline.ToNurbsCurve(), Vector3d.ZAxis * 2).ToBrep().CapPlanarHoles(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                    // The first joined edge curve of the first trimmed solid becomes the site for
                    // the rest of this round.
                    curve = Curve.JoinCurves(Intersection_Toolkit.TrimSolid(Brep.CreatePlanarBreps(curve)[0], new Brep[] { topCropBrep }, false)[0].Edges)[0];
                }
                // The grid uses one fifth of the smallest depth as its spacing, and points are
                // ordered bottom row first, left to right within each row.
                List<Point3d> grid = CreateGrid(curve, smallestWidth / 5, false);//方格建筑沿短边摆布
                grid = grid.OrderBy(p => p.Y).ThenBy(p => p.X).ToList();//排序
                //building排序
                Building targetBulding = null;
                bool crossResult = false;
                // This loop looks for an anchor building. It takes the first grid point where some
                // group's first building, with its origin on that point, stays inside the site and
                // its 13-unit bound does not touch any placed bound.
                for (int i = 0; i < grid.Count; i++)
                {
                    for (int j = 0; j < buildings.Count; j++)
                    {
                        Building building = buildings[j][0];//取列表内建筑
                        building.BuildingTransform(new Plane(grid[i], Vector3d.XAxis, Vector3d.YAxis), false, false);
                        if (!BuildingIsOutofRange(building, curve))//边界不受影响
                        {
                            bool continueSearch = true;
                            if (placedBuildings.Count > 0)
                            {
                                foreach (var placedBuilding in placedBuildings)//查找对建筑摆布的影响
                                {
                                    // A conflict ends the search over groups and moves on to the
                                    // next grid point, so the other groups are not tried at this
                                    // point.
                                    if (MyToolkit.Intersection_Toolkit.PolygonPolygonIntersect(CalculationBound(placedBuilding), CalculationBound(building)))
                                    {
                                        continueSearch = false;
                                        break;
                                    }
                                }
                            }

                            if (!continueSearch)//有影响时后续步骤放弃执行
                            {
                                break;
                            }

                            placedBuildings.Add(building);
                            buildings[j].RemoveAt(0);
                            if (buildings[j].Count == 0)
                            {
                                buildings.RemoveAt(j);
                            }
                            crossResult = true;
                            targetBulding = building;
                            break;
                        }
                    }
                    if (crossResult)
                    {
                        break;
                    }
                }
                if (!crossResult)
                {
                    return false;//错排失败，直接返回false
                }
                // The anchor's bound, expanded by 13, supplies four open corners with indices 0 to
                // 3.
                Polyline targetBound = CalculationBound(targetBulding);//生成建筑围合，py形式
                List<OpenPoint> targetBoundPoints = new List<OpenPoint>();//新建并初始化一个围合点列表
                for (int i = 0; i < targetBound.Count - 1; i++)
                {
                    OpenPoint openPoint = new OpenPoint(targetBound[i]) { Index = i, State = true };
                    targetBoundPoints.Add(openPoint);//加入列表
                }
                // Buildings placed here append their own corners to targetBoundPoints. The loop
                // re-reads Count on every pass, so those corners are visited later in the same
                // round.
                for (int j = 0; j < targetBoundPoints.Count; j++)//开口放下建筑物，其余位置开放，这些步骤使得放置建筑间距合理
                {
                    if (targetBoundPoints[j].State)
                    {
                        // Groups are tried from last to first, which puts the shortest buildings
                        // first. Going downward also keeps indices valid when an emptied group is
                        // removed.
                        for (int k = buildings.Count - 1; k >= 0; k--)
                        {
                            if (!targetBoundPoints[j].State)
                            {
                                break;
                            }
                            var building = buildings[k][0];

                            // The building goes on the corner opposite the open point, offset by
                            // 13 in X and Y. For example, open corner 0 gives index 2, so the
                            // building's top-right corner sits at the point minus (13, 13).
                            PlaceBuildingVolumeWithCorner(targetBoundPoints[j].Point, (targetBoundPoints[j].Index + 2) % 4,
                                13, 13, ref building);

                            if (BuildingIsOutofRange(building, curve))
                            {
                                continue;
                            }

                            bool crossed = true;


                            // The new building's real profile is tested against the 13-unit bounds
                            // of all placed buildings, so neighbours stay at least that margin
                            // apart.
                            foreach (Building placedV in placedBuildings)
                            {
                                if (MyToolkit.Intersection_Toolkit.PolygonPolygonIntersect(CalculationBound(placedV), building.Profile.RealProfile))
                                {
                                    crossed = false;
                                    break;
                                }
                            }
                            if (!crossed)
                            {
                                continue;
                            }

                            // A corner takes at most one building. The check at the top of the
                            // group loop then stops further attempts for this corner.
                            targetBoundPoints[j].State = false;
                            Polyline limit1 = CalculationBound(building);
                            for (int i = 0; i < limit1.Count - 1; i++)
                            {
                                OpenPoint openPoint = new OpenPoint(limit1[i]) { Index = i };

                                // The new bound's corner with the same index as the one the
                                // building was placed on faces the anchor corner and is closed.
                                // The other three stay open.
                                if (i == (targetBoundPoints[j].Index + 2) % 4)
                                {
                                    openPoint.State = false;
                                }
                                else
                                {
                                    openPoint.State = true;
                                }
                                targetBoundPoints.Add(openPoint);
                            }
                            placedBuildings.Add(building);
                            buildings[k].RemoveAt(0);
                            if (buildings[k].Count == 0)
                            {
                                buildings.RemoveAt(k);
                                continue;
                            }
                        }
                    }
                }
            }
            if (buildings.Count == 0)//还是按照排布结果正常返回是否排布成功
            {
                createdResult = true;
            }
            else
            {
                createdResult = false;
            }
            return createdResult;
        }

        /// <summary>
        /// 计算建筑物配置盒的计算，辅助错位网格
        /// </summary>
        /// <param name="building"></param>
        /// <returns></returns>
        private static Polyline CalculationBound(Building building)
        {
            // The bound is the bounding profile pushed out 13 units along the building's own axes.
            // Vertex 0 moves by −X−Y, vertex 1 by +X−Y, vertex 2 by +X+Y and vertex 3 by −X+Y, and
            // vertex 0 is repeated to close the polyline.
            var profilePolyline = building?.Profile.BoundingProfile;
            if (profilePolyline != null)
            {
                Vector3d axisX = building.Position.XAxis * 13;
                Vector3d axisY = building.Position.YAxis * 13;
                return new Polyline(new List<Point3d>() { profilePolyline[0] - axisX - axisY, profilePolyline[1] + axisX - axisY, profilePolyline[2] + axisX + axisY, profilePolyline[3] - axisX + axisY, profilePolyline[0] - axisX - axisY });
            }
            return null;
        }

        /// <summary>
        /// 按给定长度等分线段，余量平均留在两端
        /// </summary>
        /// <param name="line"></param>
        /// <param name="length"></param>
        /// <param name="points"></param>
        /// <returns></returns>
        private static bool DivideLineByLength(Line line, double length, out List<Point3d> points)
        {
            // A line shorter than one step returns false with an empty list.
            points = new List<Point3d>();
            if (line.Length < length)
            {
                return false;
            }
            Point3d startPoint = line.From;
            Point3d endPoint = line.To;
            // For example, a line of 100 with a step of 30 gives count 3 and a remainder of 10.
            // The first point lands at 5, so the points are at 5, 35, 65 and 95.
            int count = Convert.ToInt32(Math.Floor(line.Length / length));
            double rest = line.Length - count * length;//剩余长度
            Vector3d direction = endPoint - startPoint;
            direction.Unitize();
            Point3d firstPoint = startPoint + direction * rest / 2;
            for (int i = 0; i < count + 1; i++)
            {
                Point3d point = firstPoint + direction * length * i;
                points.Add(point);
            }
            return true;
        }

        /// <summary>
        /// 以围合角点为基准放置建筑，index为建筑贴靠的角点编号
        /// </summary>
        /// <param name="point"></param>
        /// <param name="index"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="building"></param>
        private static void PlaceBuildingVolumeWithCorner(Point3d point, int index, double x, double y, ref Building building)
        {
            // An index outside 0 to 3 leaves the origin at the world origin.
            Point3d corner = Point3d.Origin;
            Point3d origin = Point3d.Origin;
            double length = building.Profile.Length;
            double depth = building.Profile.Depth;
            // index chooses which corner of the building lands at the point shifted by (±x, ±y).
            // The building's origin is then its corner at minimum X and Y in world axes. For
            // example, index 2 with point (100, 100), offsets of 13, length 60 and depth 12 gives
            // corner (87, 87) and origin (27, 75).
            switch (index)
            {
                case 0:
                    corner = new Point3d(point.X + x, point.Y + y, 0);
                    origin = corner;
                    break;
                case 1:
                    corner = new Point3d(point.X - x, point.Y + y, 0);
                    origin = new Point3d(corner.X - length, corner.Y, 0);
                    break;
                case 2:
                    corner = new Point3d(point.X - x, point.Y - y, 0);
                    origin = new Point3d(corner.X - length, corner.Y - depth, 0);
                    break;
                case 3:
                    corner = new Point3d(point.X + x, point.Y - y, 0);
                    origin = new Point3d(corner.X, corner.Y - depth, 0);
                    break;
            }
            building.BuildingTransform(new Plane(origin, Vector3d.XAxis, Vector3d.YAxis), false, false);
        }

        /// <summary>
        /// 跳格错位网格辅助方法
        /// </summary>
        public class StaggerShape
        {
            /// <summary>
            /// Pairs a building with a state flag and computes a 13-unit margin bound around it.
            /// </summary>
            public Building Building { set; get; }
            public bool State { set; get; } //储存建筑当前状态

            public StaggerShape(Building building)
            {
                Building = building;
            }

            /// <summary>
            /// This field is overwritten on every read of Bound, so it only holds the most recent
            /// result.
            /// </summary>
            private Polyline bound;

            /// <summary>
            /// Unlike CalculationBound, the margin here runs along the world axes, not the
            /// building's own axes. It returns null when the building or its bounding profile is
            /// null.
            /// </summary>
            public Polyline Bound
            {
                get
                {
                    var profilePolyline = Building?.Profile.BoundingProfile;
                    if (profilePolyline != null)
                    {
                        Vector3d axisX = Vector3d.XAxis * 13;
                        Vector3d axisY = Vector3d.YAxis * 13;
                        bound = new Polyline(new List<Point3d>() { profilePolyline[0] - axisX - axisY, profilePolyline[1] + axisX - axisY, profilePolyline[2] + axisX + axisY, profilePolyline[3] - axisX + axisY, profilePolyline[0] - axisX - axisY });
                        return bound;
                    }
                    return null;
                }
            }
            //得到以此建筑为准的外边框
        }

        /// <summary>
        /// Marks a corner of an expanded bound where a neighbouring building may be attached in
        /// NorthStaggeredPopulation.
        /// </summary>
        public class OpenPoint
        {
            public Point3d Point { set; get; }
            /// <summary>
            /// True means the corner can still take a building. Index is its corner number from 0
            /// to 3, and the opposite corner, (Index + 2) % 4, is used for placement.
            /// </summary>
            public bool State { set; get; } //储存点状态
            public int Index { set; get; }//用于储存点的编号

            public OpenPoint(Point3d point)
            {
                Point = point;
            }
        }
        #endregion
    }
}
