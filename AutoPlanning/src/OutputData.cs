/*
 * OutBuilding estimates how much of one building's south side gets too little sunlight. It samples
 * points along one edge of the building's footprint, casts rays toward each sun direction and
 * checks them against the obstacle breps. OutputData gathers a planning option's indicators from
 * one of three sources: a generation's buildings, a PreCalSolution or a CalSolution. These
 * indicators are site area, building area, plot ratio, coverage, building count, per-type building
 * rows, per-unit-type rows and a pie chart. BuildingStatics and UnitStatics are those rows. Light
 * analysis runs only after FinalAnalyze has filled the obstacle list, because the constructor only
 * places samples.
 */
using AutoPlanning.Manager;
using AutoPlanning.PieChart;
using MyToolkit;
using Newtonsoft.Json;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ViewModel;


namespace AutoPlanning
{
    public class OutBuilding
    { 
        public Brep Volume { get; set; }

        public List<Point3d> LightSamples{ get; set; }

        /// <summary>
        /// Two counters: index 0 counts samples that fail the sunlight test and index 1 counts all
        /// samples. Both are reset every time the samples are rebuilt.
        /// </summary>
        public List<int> LightStatus{ get; set; }

        /// <summary>
        /// Obstacle breps used for ray tests. This list stays empty until FinalAnalyze, so while it
        /// is empty AnalyzeLight counts nothing as failing.
        /// </summary>
        List<Brep> Volumes = new List<Brep>();

        /// <summary>
        /// Places the samples at once but runs no light analysis, so LightStatus ends up as {0,
        /// sample count}.
        /// </summary>
        public OutBuilding(Brep volume)
        {
            Volume = volume;
            LightStatus = new List<int> { 0, 0 };
            LightSamples = new List<Point3d>();
            InitLightSamples();
        }

        /// <summary>
        /// The order matters. Obstacles are collected first, then the samples are rebuilt (which
        /// also resets LightStatus), and only then does the analysis add failures to
        /// LightStatus[0].
        /// </summary>
        public void FinalAnalyze(List<Building> buildings)
        { 
            InitVolumes(buildings);
            InitLightSamples();
            AnalyzeLight();
        }

        /// <summary>
        /// The obstacle set is the passed buildings plus every residential and other building held
        /// by MySiteManager. Clearing the list first keeps repeated calls from piling up
        /// duplicates.
        /// </summary>
        void InitVolumes(List<Building> buildings)
        {
            Volumes.Clear();

            foreach (var b in buildings) { 
                Volumes.Add(b.Volume);
            }

            foreach (var b in MySiteManager.Instance.ResiBuildingList)
            {
                Volumes.Add(b.Brep);
            }

            foreach (var b in MySiteManager.Instance.OtherBuildingList)
            {
                Volumes.Add(b.Brep);
            }
        }

        void InitLightSamples()
        {
            // Every sample is moved to this absolute Z, whatever the elevation of the profile.
            double minHeight = 0.9; //m
            int SampleNum = 8;

            LightStatus = new List<int> { 0, 0 };
            LightSamples.Clear();

            // 获取建筑南侧朝向的外轮廓线，并采样8个点
            var profile = GetSouthProfile();
            
            var points = new List<Point3d>();
            // Sixteen segments with the ends included give 17 points, and keeping the odd indices
            // leaves 8. These are the midpoints of 8 equal pieces. For example, on a 32 m edge the
            // points are at 0, 2, …, 32, and the kept ones sit at 2, 6, …, 30.
            profile.DivideByCount(SampleNum*2, true, out Point3d[] samples);

            for (int i = 0; i < samples.Length; i++)
            {
                if (i % 2 != 0)
                {
                    points.Add(samples[i]);
                }
            }

            //选出符合高度的点
            List<Point3d> temp = new List<Point3d>();
            
            for (int i = 0; i < points.Count; i++)
            {
                temp.Add(new Point3d(points[i].X, points[i].Y, minHeight));
            }

            // After this line the total counter equals the number of samples, which is 8 for any
            // edge long enough to divide.
            LightStatus[1] += temp.Count;

            LightSamples = temp;
        }

        /// <summary>
        /// A sample fails when its longest run of consecutive unobstructed sun vectors, two an hour,
        /// is shorter than the standard hours; with no obstacles nothing is counted as failing.
        /// </summary>
        void AnalyzeLight()
        {
            if (Volumes.Count > 0)
            {
                var suns = SunlightManager.Instance.SunLightList;
                var hours = SunlightManager.Instance.StandardHours;

                for (int i = 0; i < LightSamples.Count; i++)
                {
                    var point = LightSamples[i];

                    // Despite the name, this counts sun vectors, not hours.
                    var longestHours = 0;
                    int localhours = 0; //记录连续时长

                    for (int j = 0; j < suns.Count; j++)
                    {
                        var sun = suns[j];

                        var isValid = IsValidLight(point, sun);

                        if (isValid)
                        {
                            localhours += 1;
                            if(localhours > longestHours)
                            {
                                longestHours = localhours;
                            }
                        }
                        else
                        {
                            localhours = 0;
                        }
                    }


                    // Sun vectors come two per hour, so the standard hours are doubled to get a
                    // vector count. For example, StandardHours = 2 needs a run of at least 4
                    // consecutive unblocked vectors, or the sample is counted as failing.
                    if (longestHours < hours * 2)
                    {
                        LightStatus[0] += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Stops at the first volume that blocks the ray. With no volumes the sample is treated as
        /// lit.
        /// </summary>
        bool IsValidLight(Point3d p, Vector3d l)
        {
            for (int i = 0; i < Volumes.Count; i++)
            {
                var v = Volumes[i];

                var isvalid = IsValidLightWithBrep(p, l, v);

                if (isvalid == false)
                {
                    return false;
                }
            }

            return true;
        }

        bool IsValidLightWithBrep(Point3d p, Vector3d l, Brep brep)
        {

            // The ray starts at the sample and points along the negated sun vector, so the stored
            // vectors are taken to point from the sun toward the ground.
            var ray = new Ray3d(p, -l);

            // Any returned hit point, even with reflections limited to one, counts the sample as
            // shaded by this brep.
            var intersectParams = Rhino.Geometry.Intersect.Intersection.RayShoot(ray, new List<Brep> { brep }, 1);

            if (intersectParams.Length > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the footprint's dominant edge direction, turns it into a plane, and boxes the
        /// bottom surface in that plane. Corners 0 and 1 of the box form the edge along the plane's
        /// X axis on its minimum-Y side. Since GetPlane gives the Y axis a positive world-Y
        /// component, that edge faces world −Y.
        /// </summary>
        PolylineCurve GetSouthProfile()
        {
            var bottom = MyToolkit.Geometry_3D.GetBrepBottomProfile(Volume, out Surface s);
            var longestVec = GetLongestVector(bottom);
            var plane = GetPlane(longestVec);

            s.GetBoundingBox(plane, out Box resultBox);
            var corners = resultBox.GetCorners();
            var resultPolyline = new PolylineCurve(new List<Point3d> { corners[0], corners[1] });

            return resultPolyline;
        }

        /// <summary>
        /// Parallel and antiparallel vectors both pass, because the absolute value of the dot
        /// product is used. The 1e-3 tolerance is absolute, so longer vectors need a tighter angle.
        /// With two 10 m edges the product of lengths is 100, which means the cosine must be within
        /// 1e-5 of 1.
        /// </summary>
        static bool IsCollinear(Vector3d vector1, Vector3d vector2)
        {
            // 计算两个向量的内积
            double dotProduct = Math.Abs(Rhino.Geometry.Vector3d.Multiply(vector1, vector2));

            // 计算两个向量的模的乘积
            double magnitudeProduct = vector1.Length * vector2.Length;

            // 如果内积的绝对值与模的乘积近似相等，则认为两个向量共线
            double epsilon = 1e-3; // 用于处理浮点误差的小于1e-3视为近似
            if (Math.Abs(dotProduct - magnitudeProduct) < epsilon)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Drops the closing vertex, then walks every edge, including the wrap-around edge, using
        /// the modulo. Each edge's length is added to the first stored direction it is collinear
        /// with. The result is the unit vector of the direction with the largest total. For
        /// example, a 10×4 rectangle gives totals of 20 and 8, so the first long edge wins. A
        /// polyline with fewer than two vertices leaves the dictionary empty, and Aggregate then
        /// throws.
        /// </summary>
        static Vector3d GetLongestVector(Polyline polyline)
        {
            List<Point3d> points = new List<Point3d>();

            for (int i = 0; i < polyline.Count - 1; i++)
            {
                points.Add(polyline[i]);
            }

            Dictionary<Vector3d, double> vectorLengthDic = new Dictionary<Vector3d, double>();

            for (int i = 0; i < points.Count; i++)
            {
                bool isolated = true;
                Point3d p1 = points[i];
                Vector3d vec = points[(i + 1) % points.Count] - p1;
                double length = Math.Abs(vec.Length);

                foreach (var v in vectorLengthDic.Keys)
                {
                    if (IsCollinear(vec, v))
                    {
                        vectorLengthDic[v] += length;
                        isolated = false;
                        break;
                    }
                }

                if (isolated)
                {
                    vectorLengthDic.Add(vec, length);
                }
            }

            // 找出字典中键值最大的键所对应的三维向量
            KeyValuePair<Vector3d, double> maxVector = vectorLengthDic.Aggregate((a, b) => a.Value > b.Value ? a : b);

            var res = maxVector.Key;

            if (res.Length != 0)
            {
                res = res / res.Length;
            }

            return res;
        }

        /// <summary>
        /// 利用向量构建坐标系面
        /// 保证面为第一象限面，并且法向量朝上
        /// </summary>
        /// <param name="vec"></param>
        /// <returns></returns>

        static Plane GetPlane(Vector3d vec)
        {
            var x = vec.X;
            var y = vec.Y;
            // Flipping both signs makes x non-negative without changing the line's direction.
            if (x < 0)
            {
                x = -x;
                y = -y;
            }
            {
                // A vector already on a world axis, or zero, maps to world X.
                if (y == 0 || x == 0)
                {
                    x = 1;
                    y = 0;
                }
                // These swaps rotate the direction by ±90° until |y| ≤ x and x > 0. For example,
                // (0.6, 0.8) becomes (0.8, −0.6). The X axis therefore ends up within 45° of world
                // X, and the Y axis (−y, x) always has a positive world-Y part.
                if (y > 0)
                {
                    if (y > x)
                    {
                        var temp = x;
                        x = y;
                        y = -temp;
                    }
                }
                if (y < 0)
                {
                    if (-y > x)
                    {
                        var temp = x;
                        x = -y;
                        y = temp;
                    }
                }

            }

            var vecx = new Vector3d(x, y, 0);
            var vecy = new Vector3d(-y, x, 0);

            return new Plane(Point3d.Origin, vecx, vecy);
        }
    }

    public class OutputData
    {
        // 用地面积
        public double SiteArea { get; set; }
        // 建筑面积
        public double SumBuildingArea { get; set; }
        // 容积率 建筑面积/用地面积
        public double AreaRatio { get; set; }
        // 建筑底面积
        public double CoverageArea { get; set; }
        // 建筑覆盖率（底面积/用地面积）
        public double CoverageRatio { get; set; }
        // 建筑数量
        public int BuildingNumTotal { get; set; }
        public Bitmap BuildingRatioPieChart { get; set; }
        /// <summary>
        /// Stays null unless GetData copies a generation's preview.
        /// </summary>
        public Bitmap OptionBitmap { get; set; } = null;
        /// <summary>
        /// A fixed value: Reset and GetData both set it back to 0.6.
        /// </summary>
        public double Score { get; set; } = 0.6;
        public List<BuildingStatics> BuildingDatas { get; set; } = new List<BuildingStatics>();
        public List<UnitStatics> UnitDatas { get; set; } = new List<UnitStatics>();

        public OutputData(MyGeneration generation)
        {
            GetData(generation);
        }

        /// <summary>
        /// Starts from Reset, so calling this again rebuilds every figure and list from scratch
        /// instead of adding to the old ones.
        /// </summary>
        public void GetData(MyGeneration generation)
        {
            Reset();

            #region 用地，建筑，容积率，覆盖率
            // 用地面积
            SiteArea = Math.Round(MySiteManager.Instance.SiteArea, 1);

            // 建筑列表
            var buildings = generation.Buildings;
            // With null buildings, the building and coverage areas stay zero, but the site's other
            // building area is still added below.
            if (buildings != null)
            {
                // 最大建筑面积 & 建筑底面积
                SumBuildingArea = 0;
                CoverageArea = 0;
                foreach (var building in buildings)
                {
                    SumBuildingArea += building.Template.Area;
                    // Coverage area is the enclosed area of each building's real footprint curve,
                    // summed over all buildings.
                    CoverageArea += AreaMassProperties.Compute(building.Profile.RealProfile.ToNurbsCurve()).Area;
                }
            }

            // 建筑总面积 
            // 容积率
            SumBuildingArea += MySiteManager.Instance.OtherBuildingArea * MySiteManager.Instance.OutsideRatio;
            // Before rounding, the site's other building area, scaled by OutsideRatio, has already
            // been added, so this total covers more than the generated buildings.
            SumBuildingArea = Math.Round(SumBuildingArea, 1);
            // Uses the total after rounding it to one decimal. For example, 12345.6 / 5000.0 =
            // 2.469…, which becomes 2.47. A zero site area gives infinity or NaN rather than an
            // exception.
            AreaRatio = Math.Round(SumBuildingArea / SiteArea, 2);

            // 建筑底面积 建筑覆盖率 
            CoverageArea = Math.Round(CoverageArea, 1);
            CoverageRatio = Math.Round(CoverageArea / SiteArea, 2);

            // 建筑数量
            BuildingNumTotal = buildings?.Count ?? 0;

            // 评分
            Score = 0.6;

            #endregion

            #region 户型列表 & 统计

            // Grouping by template tag yields one non-empty list per building type, which the
            // indexing at [0] in BuildingStatics and UnitStatics relies on.
            var typeGroup = (buildings ?? new List<Building>())
                                .GroupBy(building => building.Template.Tag)
                                .Select(g => g.ToList())
                                .ToList();

            // 添加单体的户数统计
            foreach (var group in typeGroup)
            {
                var singleData = new BuildingStatics(group);
                BuildingDatas.Add(singleData);
            }

            // 添加户型信息
            int totalUnitNum = 0;
            double totalUnitArea = 0;
            // Builds one row per library unit type. Each group adds its count to that row, so
            // every type gets a row even when its count is zero.
            foreach (var unitType in EditViewModel.Instance.UnitTypeLibrary)
            {
                var nameTag = unitType.Tag + unitType.SubTag;
                var unitStatic = new UnitStatics();
                unitStatic.NameTag = "户型" + nameTag;

                #region 统计每个建筑类型含有该户型的户数

                foreach (var group in typeGroup)
                {
                    unitStatic.UpdateUnitNumber(nameTag, group);
                }
                #endregion

                // 更新该户型的总面积
                unitStatic.UnitArea = unitType.GrossArea;
                // Total area for the type is gross area times count. For example, 90 m² × 102
                // units gives 9180 m².
                unitStatic.ThisTypeSumArea = unitStatic.UnitArea * unitStatic.UnitNumber;

                totalUnitNum += unitStatic.UnitNumber;
                totalUnitArea += unitStatic.ThisTypeSumArea;

                UnitDatas.Add(unitStatic);
            }
            // 刷新每一种户型的户数占比和总面积占比
            foreach (var u in UnitDatas)
            {
                // Both ratios are percentages of the totals summed above. If there are no units at
                // all, both divisions are 0/0 and give NaN.
                u.UnitNumRatio = u.UnitNumber / (double)totalUnitNum * 100;
                u.UnitAreaRatio = u.ThisTypeSumArea / totalUnitArea * 100;
            }
            #endregion

            #region 单体占比饼状图
            // 饼状图数据
            List<PieData> pieDatas = new List<PieData>();
            // 每个单体的数据占比
            foreach (var buildingStatics in BuildingDatas)
            {
                // The building count is stored as a double and narrowed to Int16 for the chart. A
                // count above 32767 would throw.
                var data = new PieData(buildingStatics.Tag, Convert.ToInt16(buildingStatics.BuildingNumber));
                pieDatas.Add(data);
            }

            var pieChart = new PieChartBitmap(pieDatas);

            BuildingRatioPieChart = pieChart.Bitmap;

            OptionBitmap = generation.MonoPreview;

            #endregion

        }

        /// <summary>
        /// New lists are assigned instead of clearing the old ones, so lists handed out before a
        /// refresh keep their earlier contents.
        /// </summary>
        void Reset()
        {
            SiteArea = 0;
            SumBuildingArea = 0;
            AreaRatio = 0;
            CoverageArea = 0;
            CoverageRatio = 0;
            BuildingNumTotal = 0;
            Score = 0.6;
            BuildingDatas = new List<BuildingStatics>();
            UnitDatas = new List<UnitStatics>();
        }

        /// <summary>
        /// Copies precomputed figures as they are: no rounding, no pie chart and no preview, so
        /// both bitmaps stay null and Score keeps its initial 0.6.
        /// </summary>
        public OutputData(PreCalSolution option)
        {

            #region 用地，建筑，容积率，覆盖率
            // 用地面积
            SiteArea = MySiteManager.Instance.SiteArea;

            // 建筑面积 
            SumBuildingArea = option.CapacityBuildingArea;

            // 容积率 
            AreaRatio = option.AreaRatio;

            // 建筑覆盖率
            CoverageRatio = option.CoverageRatio;

            // 建筑底面积 
            CoverageArea = option.CoverageArea;

            // 建筑数量
            BuildingNumTotal = option.BuildingNumTotal;
            #endregion

            #region 户型列表 & 统计

            // 添加单体的户数统计
            foreach (var pb in option.BuildingList)
            {
                var singleData = new BuildingStatics();
                singleData.Tag = pb.Tag;
                singleData.BuildingArea = pb.BuildingArea;
                singleData.FloorCount = pb.FloorCount;
                singleData.BuildingNumber = pb.BuildingNum;
                singleData.ThisTypeSumArea = pb.TotalArea;
                singleData.UnitNumber = pb.UnitNum;
                BuildingDatas.Add(singleData);
            }

            // 添加户型信息
            foreach (var unitData in option.UnitList)
            {
                var unitStatic = new UnitStatics();
                unitStatic.NameTag = unitData.NameTag;
                unitStatic.UnitArea = unitData.Area;
                unitStatic.UnitNumber = unitData.TotalNum;
                unitStatic.ThisTypeSumArea = unitData.TotalArea; 

                unitStatic.UnitNumRatio = unitData.NumRatio;
                unitStatic.UnitAreaRatio = unitData.AreaRatio;
                UnitDatas.Add(unitStatic);
            }
            #endregion
        }

        /// <summary>
        /// Every key in BuildingNums must also be present in Prototypes, BuildingAreas and
        /// BuildingUnitNums. Every library unit tag must be a key in all four unit maps.
        /// </summary>
        public OutputData(CalSolution option)
        {

            #region 用地，建筑，容积率，覆盖率
            // 用地面积
            SiteArea = MySiteManager.Instance.SiteArea;

            // 建筑面积 
            SumBuildingArea = option.CapacityBuildingArea;

            // 容积率 
            AreaRatio = option.AreaRatio;

            // 建筑覆盖率
            CoverageRatio = option.CoverageRatio;

            // 建筑底面积 
            CoverageArea = option.CoverageArea;

            // 建筑数量
            BuildingNumTotal = option.BuildingNumTotal;
            #endregion

            #region 户型列表 & 统计

            // 添加单体的户数统计
            foreach (var key in option.BuildingNums.Keys)
            {
                var prototype = option.Prototypes[key];
                var singleData = new BuildingStatics();

                singleData.Tag = prototype.Tag;
                singleData.BuildingArea = prototype.Area;
                singleData.FloorCount = prototype.HeightData.FloorCount;
                singleData.BuildingNumber = option.BuildingNums[key];

                singleData.ThisTypeSumArea = option.BuildingAreas[key];

                // The cast truncates any fractional unit count toward zero.
                singleData.UnitNumber = (int)option.BuildingUnitNums[key];
                BuildingDatas.Add(singleData);
            }

            // 添加户型信息
            foreach (var unitType in EditViewModel.Instance.UnitTypeLibrary)
            {
                var key = unitType.Tag + unitType.SubTag;
                var unitStatic = new UnitStatics();
                unitStatic.NameTag = "户型" + key;

                unitStatic.UnitArea = unitType.GrossArea;

                // The key is built exactly as in GetData, without the "户型" prefix that is added
                // only to the display name.
                unitStatic.UnitNumber = (int)option.UnitNums[key];
                unitStatic.ThisTypeSumArea = option.UnitAreas[key];
                unitStatic.UnitNumRatio = option.UnitNumRatio[key];
                unitStatic.UnitAreaRatio = option.UnitAreaRatio[key];

                UnitDatas.Add(unitStatic);
            }
            #endregion
        }
    }

    public class BuildingStatics
    {
        public string Tag { get; set; }
        public double BuildingArea { get; set; }    // 单体建筑面积
        public int FloorCount { get; set; }
        public double Height { get; set; }
        public double BuildingNumber { get; set; }
        public double ThisTypeSumArea { get; set; }
        public int UnitNumber { get; set; }

        /// <summary>
        /// Needs a non-empty list. Tag, area, floor count and height come from the first building,
        /// so the group is expected to share one template. Unit counts are summed over every
        /// building and each of its prototypes as units per floor × (floors − refuge floors). For
        /// example, 4 units per floor on 18 floors with 1 refuge floor gives 68, and 3 such
        /// buildings give 204.
        /// </summary>
        public BuildingStatics(List<Building> buildings)
        {
            Tag = buildings[0].Template.Tag;
            BuildingArea = buildings[0].Template.Area;
            FloorCount = buildings[0].Template.HeightData.FloorCount;
            Height = buildings[0].Height;
            BuildingNumber = buildings.Count;
            // Uses the template's area for every building, not each building's own measured area.
            ThisTypeSumArea = BuildingNumber * BuildingArea;

            foreach (var building in buildings)
            {
                foreach (var prototype in building.Template.BuildingPrototypes)
                {
                    var heightData = prototype.HeightData;
                    UnitNumber += prototype.UnitsOneFloor.Count * (heightData.FloorCount - heightData.RefugeFloorCount);
                }
            }
        }

        public BuildingStatics() { }
    }

    public class UnitStatics
    {
        public string NameTag { get; set; }
        public double UnitArea { get; set; }
        public int UnitNumber { get; set; }
        public double ThisTypeSumArea { get; set; }
        public double UnitAreaRatio { get; set; }
        public double UnitNumRatio { get; set; }

        /// <summary>
        /// Counts units whose Tag + SubTag equals nameTag in the first building's prototypes only,
        /// then multiplies by the group size. For example, 2 matching units per floor × (18 − 1)
        /// floors × 3 buildings adds 102. Because it adds to UnitNumber, each unit type needs a
        /// fresh object.
        /// </summary>
        public void UpdateUnitNumber(string nameTag, List<Building> buildings)
        {
            var building = buildings[0];
            int num = 0;

            #region 统计每个建筑类型含有该户型的户数

            foreach (var prototype in building.Template.BuildingPrototypes)
            {
                var heightData = prototype.HeightData;
                num += prototype.UnitsOneFloor.Where(u => u.Tag + u.SubTag == nameTag).Count() * (heightData.FloorCount - heightData.RefugeFloorCount);

            }
            #endregion

            UnitNumber += num * buildings.Count;

        }

        public UnitStatics() { }
    }
}
