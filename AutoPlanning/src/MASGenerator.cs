/*
 * Places a set of buildings on the site, then moves them step by step until conflicts and light
 * problems fall to a low score. The constructor builds the outside buildings from the site
 * manager. It then gives each building a starting point from one of two grids laid over the site's
 * rotated bounding box. Run recomputes neighbours, moves every building, rescores and shrinks the
 * step on each pass. Fitness, step and the neighbour lists are shared state across those passes.
 * After the loop it fixes the outputs and reports a final score that also includes the
 * outside-building light analysis.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;

namespace AutoPlanning
{
    /// <summary>
    /// 多智能体求解器类
    /// </summary>
    public class MASGenerator
    {
        // 动态算法参数
        /// <summary>
        /// 算法选择，调整学习速率
        /// </summary>
        public int AlgorithmIndex { get; set; }
        
        /// <summary>
        /// 是否需要初始化位置和角度，默认为真
        /// </summary>
        public bool IsRandom { get; set; }

        /// <summary>
        /// 是否需要初始化角度，默认为真
        /// </summary>
        public bool IsRotated { get; set; }

        /// <summary>
        /// 初始化随机角度区间
        /// </summary>
        public int AngleRangeIndex { get; set; }

        /// <summary>
        /// 建筑体集合
        /// </summary>
        public List<Building> Buildings = new List<Building>();

        /// <summary>
        /// 多智能体求解器的适应度
        /// </summary>
        public double Fitness = double.MaxValue;

        /// <summary>
        /// 保存初始建筑体
        /// </summary>
        public List<Building> OriginalBuildings { get; set; }

        /// <summary>
        /// 外部建筑集合
        /// </summary>
        public List<OutBuilding> OutBuildings { get; set; }

        /// <summary>
        /// Per-factor parts of the score, each written by CalFitness and combined there into
        /// Fitness.
        /// </summary>
        private double fitBound;
        private double fitBuilding;
        private double fitObstacle;
        private double fitLightIn;
        private double fitLightOut;

        /// <summary>
        /// Replaced by a time-seeded instance while edge-column points are still being handed out
        /// in InitBuildings.
        /// </summary>
        Random random = new Random();
        // 相应参数
        private double neighborRadius = 100;                            // 邻域搜索半径，过大会使搜索慢
        /// <summary>
        /// Run stops once Fitness is at or below this value.
        /// </summary>
        private double threshold = 0.01;                                // 适应度收敛条件
        private int maxIteration = 100;                                 // 最大迭代次数，防止不可行解
        private double step = 4;                                        // 初始步长参数           
        /// <summary>
        /// Sets how fast the step shrinks in NextStep; the constructor lowers it for algorithm
        /// index 2.
        /// </summary>
        private double learningRate = 0.042;                            // 学习速率

        /// <summary>
        /// 多智能体求解器初始化
        /// </summary>
        public MASGenerator(List<Building> originalBuildings, int algorithmIndex = 0, bool isRandom = true, bool isRotated = true, int angleRangeInex = 0)
        {
            this.AlgorithmIndex = algorithmIndex;
            // Index 2 drops the rate from 0.042 to 0.022, so the step shrinks more slowly and
            // larger moves last for more iterations.
            if (AlgorithmIndex == 2)                                    // 根据算法选择，调整学习速度
            {
                learningRate = 0.022;
            }
            IsRandom = isRandom;
            IsRotated = isRotated;
            // Must be set before InitBuildings, which reads it.
            OriginalBuildings = originalBuildings;
            AngleRangeIndex = angleRangeInex;

            // Outside buildings are built first, so they exist before any building is placed or
            // scored.
            InitOutBuildings();
            InitBuildings();
        }

        /// <summary>
        /// 初始化外部建筑列表
        /// </summary>
        private void InitOutBuildings()
        {
            OutBuildings = new List<OutBuilding>();
            // A fresh OutBuilding list is built from the site manager's residential breps each
            // time a generator is made.
            foreach (ReferencedBrep referencedBrep in MySiteManager.Instance.ResiBuildingList)
            {
                OutBuildings.Add(new OutBuilding(referencedBrep.Brep));
            }
        }

        /// <summary>
        /// 建筑体初始化，并且采样初始位置及角度
        /// </summary>
        private void InitBuildings()
        {
            // Longest profiles come first, so the biggest buildings take edge-column sample points
            // before smaller ones. Buildings ends up in this sorted order, not the input order.
            List<Building> sortedBuildings = OriginalBuildings.OrderByDescending(building => building.Profile.Length).ToList();

            int num = sortedBuildings.Count;

            List<Point3d> samplePointsA = GetArraySamplePoints(num, out List<Point3d> samplesFirstA, out List<Point3d> samplesRestA);
            List<Point3d> samplePointsB = GetStaggerSamplePoints(num, out List<Point3d> samplesFirstB, out List<Point3d> samplesRestB);

            // Uses whichever layout gives more raw samples; on a tie the staggered layout wins.
            // Both layouts top up to at least num points, and every sample goes into exactly one
            // of the first or rest lists, so the index pools below cover every building.
            List<Point3d> samplesFirst = (samplePointsA.Count > samplePointsB.Count) ? samplesFirstA : samplesFirstB;
            List<Point3d> samplesRest = (samplePointsA.Count > samplePointsB.Count) ? samplesRestA : samplesRestB;

            // Index pools; each entry is removed when used, so no two buildings share a sample
            // point.
            List<int> sampleFirstIndexes = new List<int>(Enumerable.Range(0, samplesFirst.Count));
            List<int> sampleRestIndexes = new List<int>(Enumerable.Range(0, samplesRest.Count));

            for (int i = 0; i < num; i++)
            {
                Building building =  sortedBuildings[i];
                if (IsRandom)
                {
                    Point3d point;
                    // Edge-column points are handed out first and interior or topped-up points
                    // only after the edge pool is empty.
                    if (sampleFirstIndexes.Count != 0)
                    {
                        random = new Random(System.DateTime.Now.Millisecond);
                        int index = random.Next(0, sampleFirstIndexes.Count);
                        int value = sampleFirstIndexes[index];
                        sampleFirstIndexes.RemoveAt(index);
                        point = samplesFirst[value];
                    }
                    else
                    {
                        int index = random.Next(0, sampleRestIndexes.Count);
                        int value = sampleRestIndexes[index];
                        sampleRestIndexes.RemoveAt(index);
                        point = samplesRest[value];
                    }
                    PlaceRandomBuildingWithPointAndRotation(point, building);
                }
                // With IsRandom false the building is added at its current placement, unchanged.
                Buildings.Add(building);
            }
        }

        private void PlaceRandomBuildingWithPointAndRotation(Point3d point, Building building)
        {
            // Fetches the angle interval chosen by AngleRangeIndex and hands it with the point to
            // the shared placement rules; IsRotated decides whether a rotation is applied.
            List<int> angleRange = Solver.PickAngleRange(AngleRangeIndex);
            Solver.PlaceBuildingWithConditionalRules(building, angleRange, point, IsRotated);
        }

        /// <summary>
        /// 获取排列样本点。首先计算场地长宽。根据排布所需最小矩形宽长比计算所需行列数，达成目标点数量。
        /// 接下来排除场地外的点，替换为场地边界上的最近点；点数不足时在场地中部随机补充。
        /// </summary>
        private List<Point3d> GetArraySamplePoints(int n, out List<Point3d> samplesFirst, out List<Point3d> samplesRest)
        {
            var siteDegree = MySiteManager.Instance.Angle;
            var siteCurve = MySiteManager.Instance.MysiteObj.SiteRedline.Curve;

            var ratio = SiteProcess(out Point3d origin, out Vector3d axisX, out Vector3d axisY);

            // Picks row and col so the grid spacing is close to square and (row+1)*(col+1) reaches
            // n. Example n=12, ratio 1.5: num=4; i=1 gives col 1 and 4 points, i=2 gives col 1 and
            // 6, i=3 gives col 2 and 12, so the loop stops at a 4 by 3 grid. If no i reaches n,
            // the last tried values (row num+1) are kept.
            int num = (int)Math.Round(Math.Sqrt(n * ratio));
            int row = 0;
            int col = 0;
            for (int i = 0; i < num + 2; i++)
            {
                row = i;
                col = (int)Math.Round(row / ratio);
                if ((row + 1) * (col + 1) >= n)
                {
                    break;
                }
            }
            List<Point3d> samples = new List<Point3d>();
            samplesFirst = new List<Point3d>();                                     // 第一行第一列的建筑体应优先避开其余部分
            samplesRest = new List<Point3d>();                                      // 考虑到兼容性，应该让所有点列都获得排斥域阈值
            Vector3d interval1, interval2;
            for (int i = 0; i < row + 1; i++)
            {

                // With a single row the points sit at mid-width instead of at the box edge.
                if (row == 0)
                {
                    interval1 = axisX / 2;
                }
                else
                {
                    interval1 = axisX / row * i;
                }
                for (int j = 0; j < col + 1; j++)
                {
                    if (col == 0)
                    {
                        interval2 = axisY / 2;
                    }
                    else
                    {
                        interval2 = axisY / col * j;
                    }
                    // The grid is built in the site-aligned frame from SiteProcess, then rotated
                    // by the site angle about the world origin back onto the real site.
                    Point3d point = origin + interval1 + interval2;
                    // Snap tolerance is 10% of the mean box side. An outside point farther than
                    // this from the red line is dropped, which is why samples can fall short of n.
                    double deviation = (axisX.Length + axisY.Length) / 2 * 0.1;
                    Transform transform = Transform.Rotation(siteDegree, Vector3d.ZAxis, Point3d.Origin);
                    point.Transform(transform);
                    if (siteCurve.Contains(point, Plane.WorldXY, 0.001) != PointContainment.Outside)
                    {
                        samples.Add(point);
                        // Points in the first and last columns (the two ends along axisY) go to
                        // the priority list; all inner columns go to the rest list.
                        if (j == 0 || j == col )
                        {
                            samplesFirst.Add(point);
                        }
                        else
                        {
                            samplesRest.Add(point);
                        }
                    }
                    else
                    {
                        // An outside point within the tolerance is moved onto the nearest point of
                        // the red line.
                        if (siteCurve.ClosestPoint(point, out double t, deviation))
                        {
                            point = siteCurve.PointAt(t);
                            samples.Add(point);
                            if (j == 0 || j == col)
                            {
                                samplesFirst.Add(point);
                            }
                            else
                            {
                                samplesRest.Add(point);
                            }
                        }
                    }
                }
            }

            Random random = new Random();

            // 样本点不足时，在场地中部随机补充
            if (samples.Count < n)
            {
                var addNum = n - samples.Count;
                for(int i = 0; i < addNum; i++)
                {
                    // NextDouble()/2.5 lies in [0, 0.4), so each coordinate is 30% to 70% along
                    // its box side, keeping top-up points near the middle.
                    double x = random.NextDouble() / 2.5 + 0.3;           // 0.3 ~ 0.7
                    double y = random.NextDouble() / 2.5 + 0.3;           // 0.3 ~ 0.7
                    interval1 = axisX * x;
                    interval2 = axisY * y;
                    Point3d point = origin + interval1 + interval2;
                    Transform transform = Transform.Rotation(siteDegree, Vector3d.ZAxis, Point3d.Origin);
                    point.Transform(transform);
                    samples.Add(point);
                    // Top-up points only ever join the rest list.
                    samplesRest.Add(point);
                }
            }

            return samples;
        }

        /// <summary>
        /// 获取交错样本点
        /// </summary>
        private List<Point3d> GetStaggerSamplePoints(int n, out List<Point3d> samplesFirst, out List<Point3d> samplesRest)
        {
            var siteDegree = MySiteManager.Instance.Angle;
            var siteCurve = MySiteManager.Instance.MysiteObj.SiteRedline.Curve;

            var ratio = SiteProcess(out Point3d origin, out Vector3d axisX, out Vector3d axisY);

            // Odd columns hold one point fewer, hence subtracting hemiCol, the number of odd
            // columns among col+1. Example n=12, ratio 1.5: i=3 gives col 2 and 12-1=11 points,
            // too few; i=4 gives col 3, hemiCol 2 and 20-2=18, so row=4, col=3.
            int num = (int)Math.Round(Math.Sqrt(n * ratio));
            int row = 0;
            int col = 0;
            int hemiCol = 0;
            for (int i = 0; i < num + 2; i++)
            {
                row = i;
                col = (int)Math.Round(row / ratio);
                hemiCol = (col + 1) / 2;
                if ((row + 1) * (col + 1) - hemiCol >= n)
                {
                    break;
                }
            }
            var samples = new List<Point3d>();                                     // 样本点存储
            samplesFirst = new List<Point3d>();                         // 第一行第一列的建筑体应优先避开其余部分
            samplesRest = new List<Point3d>();                          // 考虑到兼容性，应该让所有点列都获得排斥域阈值
            Vector3d interval1, interval2;
            for (int i = 0; i < row + 1; i++)
            {
                for (int j = 0; j < col + 1; j++)
                {
                    
                    if (j % 2 == 1)             // 交错部分偏移半个网格
                    {
                        // The last row is skipped for odd columns. When row is 0 this skips every
                        // odd-column point, so the division by row below is never reached with
                        // zero.
                        if (i == row)           // 交错的网格row会少一格，只有半个网格，需要特别注意
                        {
                            continue;
                        }
                        else
                        {
                            // Odd columns are offset by half a row spacing along axisX, making the
                            // staggered pattern.
                            interval1 = axisX / row * (i+0.5);
                        }
                    }
                    else
                    {
                        if (row == 0)
                        {
                            interval1 = axisX / 2;
                        }
                        else
                        {
                            interval1 = axisX / row * i;
                        }
                    }
                    if (col == 0)
                    {
                        interval2 = axisY / 2;
                    }
                    else
                    {
                        interval2 = axisY / col * j;
                    }
                    Point3d point = origin + interval1 + interval2;
                    // Snap tolerance here is 30% of the mean box side, looser than the 10% used
                    // for the regular grid.
                    double deviation = (axisX.Length + axisY.Length) / 2 * 0.3;
                    Transform transform = Transform.Rotation(siteDegree, Vector3d.ZAxis, Point3d.Origin);
                    point.Transform(transform);
                    
                    if (siteCurve.Contains(point, Plane.WorldXY, 0.001) != PointContainment.Outside)
                    {
                        samples.Add(point);
                        if (j == 0 || j == col)
                        {
                            samplesFirst.Add(point);
                        }
                        else
                        {
                            samplesRest.Add(point);
                        }
                    }
                    else
                    {
                        if (siteCurve.ClosestPoint(point, out double t, deviation))
                        {
                            point = siteCurve.PointAt(t);
                            samples.Add(point);
                            if (j == 0 || j == col)
                            {
                                samplesFirst.Add(point);
                            }
                            else
                            {
                                samplesRest.Add(point);
                            }
                        }
                    }
                }
            }

            Random random = new Random();
            // 样本点不足时，在场地中部随机补充
            if (samples.Count < n)
            {
                var addNum = n - samples.Count;
                for (int i = 0; i < addNum; i++)
                {
                    double x = random.NextDouble() / 2.5 + 0.3;           // 0.3 ~ 0.7
                    double y = random.NextDouble() / 2.5 + 0.3;           // 0.3 ~ 0.7
                    interval1 = axisX * x;
                    interval2 = axisY * y;
                    Point3d point = origin + interval1 + interval2;
                    Transform transform = Transform.Rotation(siteDegree, Vector3d.ZAxis, Point3d.Origin);
                    point.Transform(transform);
                    samples.Add(point);
                    samplesRest.Add(point);
                }
            }

            return samples;
        }

        private double SiteProcess(out Point3d origin, out Vector3d x, out Vector3d y)
        {
            // Works on a flat copy of the red line turned by minus the site angle, so its
            // axis-aligned bounding box fits the site's own orientation.
            Curve siteCurve = Curve.ProjectToPlane(MySiteManager.Instance.MysiteObj.SiteRedline.Curve, Plane.WorldXY);
            double siteDegree = MySiteManager.Instance.Angle;
            siteCurve.Rotate(-siteDegree, Vector3d.ZAxis, Point3d.Origin);

            BoundingBox box = siteCurve.GetBoundingBox(true);
            siteCurve.Rotate(siteDegree, Vector3d.ZAxis, Point3d.Origin);

            // Corners 0, 1 and 3 are the min corner, the corner along X and the corner along Y on
            // the bottom face. So x spans the box length and y spans its width.
            Point3d[] p = box.GetCorners();

            Point3d point1 = p[0];
            Point3d point2 = p[1];
            Point3d point4 = p[3];

            // 计算矩形长宽
            double length = point1.DistanceTo(point2);
            double width = point1.DistanceTo(point4);
            // Length over width drives the row/column split in both sampling methods; halving it
            // under IsDuable gives fewer rows per column.
            double ratio = length / width;
            if (SettingManager.Instance.IsDuable)
            {
                ratio /= 2;
            }

            origin = point1;
            x = point2 - point1;
            y = point4 - point1;

            return ratio;
        }

        public List<Building> Run()
        {
            // Pulling buildings onto their convex hull first applies only to algorithm indexes 1
            // and 2.
            if (AlgorithmIndex == 1 || AlgorithmIndex == 2)             // 如果是强化建筑体在边界内，可以降低计算负荷
            {
                PushBuildingToBoundary();
            }

            double iterationsNumber = 0;
            // Fitness starts at double.MaxValue, so at least one pass runs. The loop ends when the
            // score reaches threshold or after maxIteration passes.
            while (Fitness > threshold & iterationsNumber < maxIteration)
            { 
                iterationsNumber += 1;
                // Neighbours are rebuilt each pass because every MASRun moves buildings.
                GetNeighbors();
                for (int i = 0; i < Buildings.Count; i++)
                {
                    Building building = Buildings[i];
                    // All buildings share the current step size for this pass.
                    building.Step = step;
                    building.MASRun();
                }
                CalFitness();
                step = NextStep(step);
            }

            // Final neighbour lists match the last positions before outputs are set and the final
            // score is computed.
            GetNeighbors();
            SetOutput();
            CalTotalFitness();

            return Buildings;
        }

        private double NextStep(double curStep)
        {
            // The step is divided by 1+learningRate and gains a term from the current score.
            // Example step 4, rate 0.042: at Fitness 0.5 it becomes 3.839+0.0005≈3.839, at Fitness
            // 2 about 3.839+0.01=3.849. The score term keeps some step while conflicts remain.
            if (Fitness < 1)
                curStep = curStep / (1 + learningRate) + 0.001 * Fitness;
            else
                curStep = curStep / (1 + learningRate) + 0.005 * Fitness;
            return curStep;
        }

        private void CalFitness()
        {
            int boundSum = 0;
            int buildingSum = 0;
            int obstacleSum = 0;
            // Each conflict term is the share of buildings with that conflict, so it lies between
            // 0 and 1.
            int number = Buildings.Count;

            List<int> intLightStatus = new List<int> { 0, 0 };
            List<int> outLightStatus = new List<int> { 0, 0 };

            // 累积建筑集合的结果
            foreach (Building b in Buildings)
            {
                boundSum += b.IsConfWithBound ? 1 : 0;
                buildingSum += b.IsConfWithBuilding ? 1 : 0;
                obstacleSum += b.IsConfWithObstacle ? 1 : 0;
                // LightStatus holds two counts that are summed across buildings and turned into a
                // ratio of index 0 to index 1.
                intLightStatus[0] += b.LightStatus[0];
                intLightStatus[1] += b.LightStatus[1];
            }
            // 累积外部建筑集合的结果
            foreach (OutBuilding b in OutBuildings)
            {
                outLightStatus[0] += b.LightStatus[0];
                outLightStatus[1] += b.LightStatus[1];
            }

            // 计算适应度
            fitBound = (double)boundSum / number;
            fitBuilding = (double)buildingSum / number;
            fitObstacle = (double)obstacleSum / number;
            // A zero total gives a zero light term instead of dividing by zero.
            if (intLightStatus[1] == 0)
                fitLightIn = 0;
            else
                fitLightIn = (double)intLightStatus[0] / intLightStatus[1];
            if (outLightStatus[1] == 0)
                fitLightOut = 0;
            else
                fitLightOut = (double)outLightStatus[0] / outLightStatus[1];

            // Weights: bound 1.0, building 0.5, obstacle 0.3, inner light 1.0, outer light 0.0, so
            // outside-building light never changes Fitness. Example with 10 buildings, 2 bound and
            // 4 building conflicts, no obstacle, light 3 of 12: 0.2+0.2+0+0.25 = 0.65.
            List<double> coWeight = new List<double> {1.0, 0.5, 0.3, 1.0, 0.0};         // 各项权重
            Fitness = fitBound * coWeight[0] + fitBuilding * coWeight[1] + fitObstacle * coWeight[2] + fitLightIn * coWeight[3] + fitLightOut * coWeight[4];
        }

        private void AlalyzeLightOut()
        {
            foreach (OutBuilding b in OutBuildings)
            {
                // Each outside building runs its final analysis against the placed buildings
                // before the last scoring.
                b.FinalAnalyze(Buildings);
            }
        }

        private void CalTotalFitness()
        {
            // The outside analysis must run first so CalFitness reads its updated counts.
            AlalyzeLightOut();
            CalFitness();
            // Only writes a console message with the 0.9 cut-off; Run returns the buildings either
            // way.
            if (Fitness > 0.9)
                RhinoApp.WriteLine($"方案{GenerationIterator.IterationTimes}偏差值为{Fitness:F2}，偏差太大不作输出");
            else
                RhinoApp.WriteLine($"方案{GenerationIterator.IterationTimes}偏差值为{Fitness:F2}，在可控范围内可以输出");

        }

        /// <summary>
        /// 计算邻域
        /// </summary>
        private void GetNeighbors()
        {
            foreach (Building building in Buildings)
            {
                // Lists are replaced rather than appended to, so stale neighbours from earlier
                // passes do not remain.
                building.Neighbors = new List<Building>();
            }
            // Each pair is tested once and added to both sides, so the relation is symmetric.
            // Distance is between plane origins and must be strictly below neighborRadius.
            for (int i = 0; i < Buildings.Count - 1; i++)
            {
                Building building1 = Buildings[i];
                for (int j = i + 1; j < Buildings.Count; j++)
                {
                    Building building2 = Buildings[j];
                    Plane plane1 = building1.Position;
                    Point3d pointA1 = plane1.Origin;
                    if (pointA1.DistanceTo(building2.Position.Origin) < neighborRadius)
                    {
                        building1.Neighbors.Add(building2);
                        building2.Neighbors.Add(building1);
                    }
                }
            }
        }

        /// <summary>
        /// 更新输出，调用
        /// </summary>
        private void SetOutput()
        {
            foreach (Building building in Buildings)
            {
                building.SetOutput();
            }
        }

        /// <summary>
        /// 建筑集合会带来计算负担，因此将其初步控制在边界内，可加快非支配分析的速度
        /// </summary>
        private void PushBuildingToBoundary()
        {
            // With fewer than two buildings there is no hull to pull toward, so nothing is moved.
            if (Buildings.Count < 2)
                return;
            Polyline boundary = BuildingsConvexHull();
            foreach (var b in Buildings)
            {
                b.GoToBound(boundary);
            }
        }

        /// <summary>
        /// 获取建筑体集合的凸包
        /// </summary>
        private Polyline BuildingsConvexHull()
        {
            var pts = new List<Point3d>();
            foreach (var building in Buildings)
            {
                // The hull is built from every building's template bounding profile points, so it
                // encloses the whole group's footprints.
                pts.AddRange(building.Template.TemplateProfile.BoundingProfile);
            }
            return MyToolkit.Geometry_2D.GetConvexHull(pts);
        }
    }
}
