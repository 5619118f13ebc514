/*
 * Models one building prototype: a standard floor of units set on a building profile, with height
 * data, derived per-floor areas, a stack of floor levels, and left and right interface edges used
 * to pair two prototypes side by side. The main constructor copies the profile and units, then
 * classifies the footprint as point or linear from its edge-length ratio. It then computes areas,
 * finds the side units, and finds the interface segments, which set the connectable flags. IsPoint
 * must be set before GetInterfaceSegment runs, because that method stops early for point
 * buildings. CreateDualComposition reads the flags, unit tags and segment lengths of two
 * prototypes to list candidate pairings. Several methods read shared state from the EditViewModel
 * and MainViewModel singletons, ClearanceSettingManager, DesignOptions and RhinoDoc.ActiveDoc.
 */
using AutoPlanning.Manager;
using MyToolkit;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using ViewModel;

namespace AutoPlanning
{
    /// <summary>
    /// 建筑原型
    /// </summary>
    public class BuildingPrototype
    {
        /// <summary>
        /// 高度信息
        /// </summary>
        public HeightData HeightData { get; set; }

        /// <summary>
        /// 标签
        /// </summary>
        public string TypeTag { get; set; }
        /// <summary>
        /// CreateDualComposition uses this tag to decide whether two prototypes share a type, and
        /// UpdateDifferentTag rewrites it until no other design option uses it.
        /// </summary>
        public string Tag { get; set; }
        /// <summary>
        /// Set only through NewID, SetID or the copy constructor. SelfMirror keeps the source's ID,
        /// so a prototype and its mirror share the same ID.
        /// </summary>
        public string ID { get; private set; }
        /// <summary>
        /// Holds an empty string after the main constructor unless a base ID is passed. A copy made
        /// with newID set to true stores the source's ID here. SameBaseAs compares this value
        /// together with MutationTag.
        /// </summary>
        public string BasePrototypeID { get; private set; }
        /// <summary>
        /// Most methods dereference this without a null check. SetBaseBuildingPlane throws if it is
        /// null.
        /// </summary>
        public BuildingProfile BuildingProfile { get; set; }
        /// <summary>
        /// 标准层单层
        /// </summary>
        public List<BuildingLevel> Levels { get; set; } = new List<BuildingLevel>();
        /// <summary>
        /// 变化标识
        /// </summary>
        public MutationTag MutationTag { get; set; } = MutationTag.Original;
        private double area;
        /// <summary>
        /// 总面积
        /// </summary>
        public double Area => SingleArea * HeightData.FloorCount;
        /// <summary>
        /// 每层含公共面积
        /// </summary>
        public double SingleArea { get; set; }
        /// <summary>
        /// 每层公共面积
        /// </summary>
        public double SinglePublicAverageArea { get; set; }
        /// <summary>
        /// 每层公共面积系数
        /// </summary>
        public double SinglePublicAverageFactor { get; set; }
        /// <summary>
        /// 每层户内面积和
        /// </summary>
        public double SingleUnitInnerAreaSum { get; set; }
        /// <summary>
        /// 标准层单层户信息
        /// </summary>
        public List<MyUnit> UnitsOneFloor { get; set; } = new List<MyUnit>();
        /// <summary>
        /// 接口信息-已弃用
        /// </summary>
        [Obsolete]
        public double CorridorWidth { get; set; } = 2.1;
        /// <summary>
        /// 左接口信息
        /// </summary>
        public InterfaceUnit LeftInterfaceUnit { get; set; }
        /// <summary>
        /// 右接口信息
        /// </summary>
        public InterfaceUnit RightInterfaceUnit { get; set; }
        /// <summary>
        /// 建筑竖向外侧接口线
        /// </summary>
        public MyLine? LeftInterfaceSeg { get; set; }
        /// <summary>
        /// 建筑竖向外侧接口线
        /// </summary>
        public MyLine? RightInterfaceSeg { get; set; }
        /// <summary>
        /// 左侧接口判断
        /// </summary>
        public bool LeftConnectable { get; set; }
        /// <summary>
        /// 右侧接口判断
        /// </summary>
        public bool RightConnectable { get; set; }
        /// <summary>
        /// 立面向量（左边线，右边线，中间的）
        /// </summary>
        public List<Vector3d> FacadeExtendVector { get; set; } = new List<Vector3d>();
        /// <summary>
        /// 建筑长度绝对值判断
        /// </summary>
        public bool IsPoint { get; set; }

        public List<Polyline> MainFacadePolylines { get; set; } = new List<Polyline>();

        /// <summary>
        /// 预览位图
        /// </summary>
        public System.Drawing.Bitmap PreviewBitmap { get; set; }

        /// <summary>
        /// Leaves HeightData, BuildingProfile and ID null. Area, CalLevels and the interface
        /// methods need those to be assigned first.
        /// </summary>
        public BuildingPrototype() { }

        /// <summary>
        /// 使用editViewModel中的prototype--计划弃用
        /// </summary>
        /// <param name="buildingPrototype"></param>
        [Obsolete]
        public BuildingPrototype(EditViewModel.BuildingPrototype buildingPrototype)
        {
            // The view model's units list is assigned as the same list object rather than copied
            // element by element, unlike the other constructors.
            this.UnitsOneFloor = buildingPrototype.Units;
            this.Tag = buildingPrototype.Tag;
            this.TypeTag = buildingPrototype.TypeTag;
            this.HeightData = new HeightData(buildingPrototype.HeightData);
            // SetGeometry replaces the profile with a fresh BuildingProfile and computes areas
            // from it. IsPoint stays false on this path, so GetInterfaceSegment runs against that
            // new profile.
            this.SetGeometry();
            this.GetSideUnit();
            this.GetInterfaceSegment();

            // Corner(true,true,true) is the min-X, min-Y, min-Z corner, so Length is the world X
            // extent and Depth is the world Y extent. For example, a box spanning 0..30 by 0..12
            // gives Length 30 and Depth 12.
            BoundingBox bbox = this.BuildingProfile.RealProfile.BoundingBox;
            Point3d bcorner = bbox.Corner(true, true, true);  //world bottom
            Point3d lcorner = bbox.Corner(false, true, true);  //world bottom
            Point3d dcorner = bbox.Corner(true, false, true);  //world bottom
            this.BuildingProfile.Length = bcorner.DistanceTo(lcorner);
            this.BuildingProfile.Depth = bcorner.DistanceTo(dcorner);


        }

        /// <summary>
        /// 建筑原型的构造函数----避免传递对象引用关系
        /// </summary>
        /// <param name="units">户型</param>
        /// <param name="buildingProfile">建筑轮廓</param>
        /// <param name="tag">标签</param>
        public BuildingPrototype(List<MyUnit> units, BuildingProfile buildingProfile, string tag, string typeTag, string id = null, string baseId = null)
        {
            // The profile and every unit go through their copy constructors. Each unit's base
            // plane is then set from this prototype's own profile plane, not from the caller's
            // profile.
            this.BuildingProfile = new BuildingProfile(buildingProfile);
            this.UnitsOneFloor = new List<MyUnit>();
            foreach (var u in units)
            {
                var newUnit = new MyUnit(u);
                newUnit.SetBaseBuildingPlane(new MyPlane(this.BuildingProfile.Plane));
                this.UnitsOneFloor.Add(newUnit);
            }
            this.Tag = tag;
            this.TypeTag = typeTag;
            this.HeightData = new HeightData();

            // 首先判断是不是点式楼，在计算其他之前，因为计算其他的会用到这个判断
            // 经过判定，如果轮廓最长和最短边比值大于1.414，则认为其为线式楼。
            double lengthRatio = BuildingProfileShapeRatio(this.BuildingProfile);
            // Example: a bounding profile with edges 30, 12, 30, 12 gives a ratio of 2.5, so the
            // building stays linear; edges 20, 16 give 1.25, so it becomes a point building. A
            // ratio of 0 (no profile points, or a zero-length edge) leaves IsPoint false.
            if (lengthRatio < 1.414 && lengthRatio != 0)
            {
                this.IsPoint = true;
            }
            // Areas are computed first. GetSideUnit must then run before GetInterfaceSegment,
            // because the latter reads the LeftInterfaceUnit and RightInterfaceUnit it sets.
            this.CalArea();
            this.GetSideUnit();
            this.GetInterfaceSegment();
            // A null id makes NewID generate a new GUID string.
            this.NewID(id);
            this.BasePrototypeID = string.Empty;
            if (baseId != null)
            {
                this.BasePrototypeID = baseId;
            }
            //rhino建筑底面(可能是错误的)坐标系没有传递，先使用objpush
            this.SetBaseBuildingPlane(Plane.WorldXY);

            // Runs last, after the profile has been moved onto the world XY plane.
            this.BuildingProfile.SplitMainFacade();
        }

        /// <summary>
        /// Copies flags, SingleArea, height data, profile, units and interface data. Interface
        /// detection is not rerun, so the connectable flags and segments are carried over exactly
        /// as they were in the source.
        /// </summary>
        public BuildingPrototype(BuildingPrototype buildingPrototype, bool newID = false)
        {
            this.IsPoint = buildingPrototype.IsPoint;
            this.SingleArea = buildingPrototype.SingleArea;
            this.Tag = buildingPrototype.Tag;
            this.TypeTag = buildingPrototype.TypeTag;
            this.MutationTag = buildingPrototype.MutationTag;
            this.LeftConnectable = buildingPrototype.LeftConnectable;
            this.RightConnectable = buildingPrototype.RightConnectable;
            // When newID is false the copy keeps both identifiers. When it is true, the copy gets
            // a fresh GUID and records the source's ID as its base ID.
            if (!newID)
            {
                this.ID = buildingPrototype.ID;
                this.BasePrototypeID = buildingPrototype.BasePrototypeID;

            }
            else
            {
                this.NewID();
                this.BasePrototypeID = buildingPrototype.ID;
            }
                
            this.HeightData = new HeightData(buildingPrototype.HeightData);
            // Levels are rebuilt from the copied HeightData. This only needs HeightData, which is
            // why it can run before the profile is copied.
            this.CalLevels();

            this.BuildingProfile = new BuildingProfile(buildingPrototype.BuildingProfile);
            foreach (var u in buildingPrototype.UnitsOneFloor)
            {
                var unit = new MyUnit(u);
                // Units are appended to the empty list created by the property initializer.
                unit.SetBaseBuildingPlane(new MyPlane(this.BuildingProfile.Plane));
                this.UnitsOneFloor.Add(unit);
            }
            // Interface units and segments are copied only when present; otherwise they stay null
            // on the copy.
            if (buildingPrototype.LeftInterfaceUnit != null)
            {
                this.LeftInterfaceUnit = new InterfaceUnit(buildingPrototype.LeftInterfaceUnit);
            }
            if (buildingPrototype.RightInterfaceUnit != null)
            {
                this.RightInterfaceUnit = new InterfaceUnit(buildingPrototype.RightInterfaceUnit);
            }
            if (buildingPrototype.LeftInterfaceSeg != null)
            {
                this.LeftInterfaceSeg = new MyLine(buildingPrototype.LeftInterfaceSeg.Value);
            }
            if (buildingPrototype.RightInterfaceSeg != null)
            {
                this.RightInterfaceSeg = new MyLine(buildingPrototype.RightInterfaceSeg.Value);
            }

            // The bitmap is the same object in the source and the copy, not a duplicate.
            this.PreviewBitmap = buildingPrototype.PreviewBitmap;

        }

        public void NewID(string id = null)
        {
            if (id == null)
            {
                this.ID = Guid.NewGuid().ToString();
            }
            else
            {
                this.ID = id;
            }
        }
        /// <summary>
        /// 设置ID--重要方法，先慎用
        /// </summary>
        /// <param name="id"></param>
        public void SetID(string id)
        {
            // Unlike NewID, this never generates a value and leaves BasePrototypeID untouched.
            this.ID = id;
        }

        public void SetBaseID(string id)
        {
            this.BasePrototypeID = id;
        }

        public void SetHeightData(HeightData heightData)
        {
            // A copy of the argument is stored, so later edits to the caller's object do not reach
            // this prototype. Calculate runs before CalLevels, so the level stack is built from
            // the calculated data.
            this.HeightData = new HeightData(heightData);
            this.HeightData.Calculate();
            this.CalLevels();
        }

        public void ResetBuildingInput()
        {
            // These assignments write into the existing HeightData object rather than a copy, so
            // any other reference to that same instance sees the new values. HeightData must be
            // non-null.
            HeightData.BottomFloorCount = EditViewModel.Instance.BottomFloorCount;
            HeightData.FloorCount = Convert.ToInt32(EditViewModel.Instance.FloorCount);
            HeightData.BottomFloorHeight = EditViewModel.Instance.BottomFloorHeight;
            HeightData.StandardFloorHeight = EditViewModel.Instance.StandardFloorHeight;
            HeightData.RefugeFloorHeight = EditViewModel.Instance.RefugeFloorHeight;
            HeightData.SiteHeight = EditViewModel.Instance.SiteHeight;
            HeightData.InOutHeight = EditViewModel.Instance.InOutHeight;
            HeightData.StiltHeight = EditViewModel.Instance.StiltHeight;
            HeightData.CoreHeight = EditViewModel.Instance.CoreHeight;
            HeightData.CraneHeight = EditViewModel.Instance.CraneHeight;
            HeightData.RoofHeight = EditViewModel.Instance.RoofHeight;
            this.HeightData.Calculate();
            this.CalLevels();
            // A new ID is issued after the reset, so the prototype no longer matches its previous
            // ID.
            NewID();
        }
        /// <summary>
        /// 设置建筑的底面坐标轴
        /// </summary>
        /// <param name="plane"></param>
        public void SetBaseBuildingPlane(Plane plane, bool isInit = true)
        {
            if (this.BuildingProfile == null)
            {
                throw new ArgumentNullException("No BuildingProfile found when setting baseBuildingPlane");
            }
            // The profile is re-based first. Each unit then takes a copy of the profile's updated
            // plane, so this order matters.
            this.BuildingProfile.SetBaseBuildingPlane(plane);
            foreach (var unit in this.UnitsOneFloor)
            {
                unit.SetBaseBuildingPlane(new MyPlane(this.BuildingProfile.Plane));
            }
            // Passing isInit as false only moves the geometry and keeps the existing side units,
            // segments and flags.
            if (isInit)
            {
                this.GetSideUnit();
                this.GetInterfaceSegment();
            }
        }

        /// <summary>
        /// 计算建筑轮廓边界线最长边与最短边的比值(线式判断)，新增传参。
        /// </summary>
        /// <param name="buildingProfile"></param>
        /// <returns></returns>
        private double BuildingProfileShapeRatio(BuildingProfile buildingProfile)
        {
            // Measures each edge between consecutive points, Count-1 edges in all. A closed
            // polyline whose last point repeats the first is therefore measured once per side.
            // With a single point the loop does not run, max stays 0, and the method returns 0.
            var profile = buildingProfile.BoundingProfile;
            double min = double.MaxValue;
            double max = 0;
            double ratio = 0;
            if (profile != null && profile.Count > 0)
            {
                for (int i = 0; i < profile.Count - 1; i++)
                {
                    double tmp = profile[i].DistanceTo(profile[i + 1]);
                    if (tmp < min)
                    {
                        min = tmp;
                    }
                    if (tmp > max)
                    {
                        max = tmp;
                    }
                }
            }
            // The ratio stays 0 whenever no edge was measured or the shortest edge has zero
            // length.
            if (min != 0 && max != 0)
            {
                ratio = max / min;
            }
            return ratio;
        }
        /// <summary>
        /// 计算建筑各种面积
        /// </summary>
        private void CalArea()
        {
            // The order is fixed by data flow: public area = SingleArea minus the inner sum,
            // factor = public area divided by the inner sum, and gross area = inner area times (1
            // + factor). Example: SingleArea 500 and inner sum 400 give public area 100 and factor
            // 0.25, so a unit with inner area 100 gets a gross area of 125.
            this.CalSingleArea();
            this.SumUnitsInnerArea();
            this.CalPublicAverageArea();
            this.CalPublicAverageFactor();
            this.CalUnitGrossArea();
        }
        /// <summary>
        /// 计算单层总面积
        /// </summary>
        private void CalSingleArea()
        {
            // 计算单层总面积
            if (this.BuildingProfile?.RealProfile != null)
            {
                // Example: a profile area of 600, minus one airshaft with Area 4 and AreaFactor 1,
                // gives 596. A half-area bound of 10 then gives 591. A unit whose outline covers
                // 120 with an inner area of 105 then gives 576.
                double area = AreaMassProperties.Compute(this.BuildingProfile.RealProfile.ToNurbsCurve()).Area;
                
                // 计算空窗区域，总面积减去空窗面积
                foreach (var airshaft in this.BuildingProfile.AirShafts)
                {
                    area -= airshaft.Area / airshaft.AreaFactor;
                }

                // 计算半面积区域，总面积减去半面积区域
                foreach (var bound in this.BuildingProfile.HalfAreaBounds)
                {
                    // Half-area bounds count at 50%, so half of each bound's area is removed.
                    // Zero-area bounds below are removed in full.
                    area -= AreaMassProperties.Compute(bound.Profile.ToNurbsCurve()).Area * 0.5;
                }

                // 计算零面积区域，总面积减去零面积区域
                foreach (var bound in this.BuildingProfile.ZeroAreaBounds)
                {
                    area -= AreaMassProperties.Compute(bound.Profile.ToNurbsCurve()).Area;
                }

                // 计算单个户型面积，总面积减去户型角点范围面积，在加上户内面积
                // FOR一张条式图的码，按每层算和按每一户算其实差别貌似不大，除非在户型条件边线上有墙穿过。
                foreach (var unit in this.UnitsOneFloor)
                {
                    // Each unit's outline area is swapped for its own InnerArea. RealUnitPoints
                    // must form a closed planar loop, because AreaMassProperties.Compute returns
                    // null for curves it cannot measure.
                    var tmpPointList = new List<Point3d>();
                    foreach (var point in unit.RealUnitPoints)
                    {
                        Point3d tmp = new Point3d(point.X, point.Y, point.Z);
                        tmpPointList.Add(tmp);
                    }
                    Polyline polyline = new Polyline(tmpPointList);
                    var unitPolygonArea = AreaMassProperties.Compute(polyline.ToNurbsCurve()).Area;
                    area -= unitPolygonArea;
                    area += unit.InnerArea;
                }
                this.SingleArea = area;
            }
        }

        /// <summary>
        /// 获取每户GFA
        /// </summary>
        private void CalUnitGrossArea()
        {
            foreach (var unit in this.UnitsOneFloor)
            {
                // Reads SinglePublicAverageFactor, so it must run after CalPublicAverageFactor.
                unit.GrossArea = unit.InnerArea * (1 + SinglePublicAverageFactor);
            }
        }

        /// <summary>
        /// 计算每户户内面积和
        /// </summary>
        private void SumUnitsInnerArea()
        {
            this.SingleUnitInnerAreaSum = 0;
            foreach (var unit in this.UnitsOneFloor)
            {
                this.SingleUnitInnerAreaSum += unit.InnerArea;
            }
        }

        /// <summary>
        /// 计算单层公摊面积
        /// </summary>
        private void CalPublicAverageArea()
        {
            this.SinglePublicAverageArea = this.SingleArea - this.SingleUnitInnerAreaSum;
        }

        /// <summary>
        /// 计算单层公共面积系数
        /// </summary>
        private void CalPublicAverageFactor()
        {
            this.SinglePublicAverageFactor = this.SinglePublicAverageArea / this.SingleUnitInnerAreaSum;
        }
        /// <summary>
        /// 镜像信息
        /// </summary>
        /// <returns></returns>
        public BuildingPrototype SelfMirror()
        {
            // The mirror is built by the copy constructor without a new ID, so it keeps this
            // prototype's ID and base ID and differs by MutationTag.
            var mirrorResult = new BuildingPrototype(this);
            if (mirrorResult.BuildingProfile != null) { 
                // The profile is mirrored first. Each unit and every room in it is then mirrored
                // within the building, so all parts stay aligned.
                mirrorResult.BuildingProfile.Mirror();
                for (int i = 0; i < mirrorResult.UnitsOneFloor.Count; i++)
                {
                    mirrorResult.UnitsOneFloor[i].MirrorInBuilding();
                    for (int j = 0; j < mirrorResult.UnitsOneFloor[i].Rooms.Count; j++)
                    {
                        mirrorResult.UnitsOneFloor[i].Rooms[j].MirrorInBuilding();
                    }
                }
            }
            mirrorResult.MutationTag = MutationTag.Mirror;
            // Left and right swap after mirroring, so side units and interface segments are
            // detected again. For a point building, GetInterfaceSegment just clears both flags.
            mirrorResult.GetSideUnit();
            mirrorResult.GetInterfaceSegment();
            return mirrorResult;
        }

        /// <summary>
        /// 返回默认建筑轮廓--1EF5边边墙
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public Polyline ProfileA()
        {
            // Builds a closed world-XY outline starting at the origin. Its width is the sum of all
            // unit lengths and its height is the first unit's depth plus CorridorWidth. At least
            // one unit is required.
            double width = 0;
            foreach (var unit in UnitsOneFloor)
            {
                width += unit.Length;
            }

            Point3d p1 = Point3d.Origin;
            Point3d p2 = p1 + Vector3d.XAxis * width;
            Point3d p3 = p2 + Vector3d.YAxis * (UnitsOneFloor[0].Depth + this.CorridorWidth);
            // The points from p4 to p9 climb and return to the top edge with a net X offset of 8.4
            // and a net Y offset of 0 (3.3 - 1.9 - 1.4). Because of the (width - 8.4) / 2 inset,
            // that protrusion is centred on the top edge.
            double tmp = (width - 8.4) / 2;
            Point3d p4 = p3 - Vector3d.XAxis * tmp;

            Point3d p5 = p4 + Vector3d.YAxis * 3.3;
            Point3d p6 = p5 - Vector3d.XAxis * 2.4;
            Point3d p7 = p6 - Vector3d.YAxis * 1.9;
            Point3d p8 = p7 - Vector3d.XAxis * 6;
            Point3d p9 = p8 - Vector3d.YAxis * 1.4;

            Point3d p10 = p1 + Vector3d.YAxis * (UnitsOneFloor[0].Depth + this.CorridorWidth);
            var polyLine = new Polyline(new List<Point3d>()
            {
                p1,p2,p3,p4,p5,p6,p7,p8,p9,p10,p1
            });
            return polyLine;
        }

        /// <summary>
        /// 返回默认建筑轮廓--1J凹槽式
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public Polyline ProfileB()
        {
            // Traces a 25.2 by 19.5 outline counter-clockwise from the origin. The top edge steps
            // down 2.7 and then 1.5 into a recess and climbs back symmetrically. The horizontal
            // runs 6.9 + 1.5 + 8.4 + 1.5 + 6.9 add up to 25.2, so p12 lands at (0, 19.5).
            Point3d p1 = Point3d.Origin;
            Point3d p2 = p1 + Vector3d.XAxis * 25.2;
            Point3d p3 = p2 + Vector3d.YAxis * 19.5;
            Point3d p4 = p3 - Vector3d.XAxis * 6.9;
            Point3d p5 = p4 - Vector3d.YAxis * 2.7;
            Point3d p6 = p5 - Vector3d.XAxis * 1.5;
            Point3d p7 = p6 - Vector3d.YAxis * 1.5;
            Point3d p8 = p7 - Vector3d.XAxis * 8.4;
            Point3d p9 = p8 + Vector3d.YAxis * 1.5;
            Point3d p10 = p9 - Vector3d.XAxis * 1.5;
            Point3d p11 = p10 + Vector3d.YAxis * 2.7;
            Point3d p12 = p11 - Vector3d.XAxis * 6.9;

            var polyLine = new Polyline(new List<Point3d>()
            {
                p1,p2,p3,p4,p5,p6,p7,p8,p9,p10,p11,p12,p1
            });
            return polyLine;

        }

        /// <summary>
        /// 依照A方式设置basePlane
        /// </summary>
        [Obsolete]
        private void SetUnitBaseInA()
        {
            // The first plane origin sits at half the first unit's length and depth. Each
            // following origin moves by the previous unit's full length. Example: lengths 10 and
            // 12 give origins at x = 5 and x = 15.
            MyPoint modelSpaceOrigin = new MyPoint(
                UnitsOneFloor[0].Length / 2, UnitsOneFloor[0].Depth / 2, 0);//modelSpace原点
            for (int i = 0; i < UnitsOneFloor.Count; i++)
            {
                MyPlane basePlane = new MyPlane(modelSpaceOrigin, MyVector.RhinoX, MyVector.RhinoY, MyVector.RhinoZ);
                UnitsOneFloor[i].SetUnitPlane(basePlane);
                modelSpaceOrigin += new MyVector(UnitsOneFloor[i].Length, 0, 0);
            }
        }

        /// <summary>
        /// 依照B方式设置basePlane
        /// </summary>
        [Obsolete]
        private void SetUnitBaseInB()
        {

        }

        /// <summary>
        /// 计算建筑边界线(RhinoCurve)，传参现已弃用
        /// </summary>
        private void SetGeometry()
        {
            // Discards any existing profile, so the areas computed next come from an empty
            // BuildingProfile.
            this.BuildingProfile = new BuildingProfile();
            this.CalArea();
        }

        /// <summary>
        /// 获取户型的左右接触面（供计算接口和判断是否只能点式用）
        /// </summary>
        public void GetSideUnit()
        {
            // The placeholders keep their defaults when no edge qualifies. In that case the
            // interface units below are assigned only if those fresh MyUnit objects report rooms.
            MyUnit leftUnit = new MyUnit();
            MyUnit rightUnit = new MyUnit();
            MyLine leftEdge = new MyLine();
            MyLine rightEdge = new MyLine();
            double leftMin = double.MaxValue;
            double rightMax = double.MinValue;
            foreach (var mu in UnitsOneFloor)
            {
                mu.GetEdgeSegments();
                foreach (var units in mu.EdgeSegments)
                {
                    // Only segments longer than 3 count, and only vertical ones: the X values of
                    // both ends must differ by at most 0.001. Strict comparisons keep the first
                    // edge found on ties. A single vertical edge can be both the leftmost and the
                    // rightmost.
                    if (units.Length <= 3) //接口距离理应大于一定值
                        continue;
                    if (Math.Abs(units.From.X - units.To.X) <= 0.001) //竖向接口边
                    {
                        double tmp = units.From.X;
                        if (tmp < leftMin)
                        {
                            leftMin = tmp;
                            leftUnit = mu;
                            leftEdge = units;
                        }
                        if (tmp > rightMax)
                        {
                            rightMax = tmp;
                            rightUnit = mu;
                            rightEdge = units;
                        }
                    }
                }
            }
            // When the chosen unit has no rooms, the previous interface unit is left in place
            // rather than cleared.
            if (leftUnit.Rooms != null && leftUnit.Rooms.Count > 0)
            {
                this.LeftInterfaceUnit = new InterfaceUnit(leftUnit);
                this.LeftInterfaceUnit.InterfaceEdge = leftEdge;
            }
            if (rightUnit.Rooms != null && rightUnit.Rooms.Count > 0)
            {
                this.RightInterfaceUnit = new InterfaceUnit(rightUnit);
                this.RightInterfaceUnit.InterfaceEdge = rightEdge;
            }

        }
        /// <summary>
        /// 获取接口线
        /// </summary>
        public void GetInterfaceSegment()
        {
            //可以判断如果增长值绝对值为0，说明此时建筑是点式。
            if (IsPoint)
            {
                // Point buildings get both flags cleared, and any existing interface segments are
                // left as they were.
                this.RightConnectable = false;
                this.LeftConnectable = false;
                return;
            }

            if (this.BuildingProfile != null)
            {
                // Profile segments are refreshed before matching. If no parallel segment is found
                // for a side, that side keeps its earlier segment and flag.
                this.BuildingProfile.GetEdgeSegments();
                MyLine? tmpMyLine;
                if (this.RightInterfaceUnit != null &&
                    FindNearestParallelLine(this.RightInterfaceUnit.InterfaceEdge, this.BuildingProfile.Segments, out tmpMyLine))
                {
                    this.RightInterfaceSeg = tmpMyLine;
                    this.RightConnectPossibility();
                }
                if (this.LeftInterfaceUnit != null &&
                    FindNearestParallelLine(this.LeftInterfaceUnit.InterfaceEdge, this.BuildingProfile.Segments, out tmpMyLine))
                {
                    this.LeftInterfaceSeg = tmpMyLine;
                    this.LeftConnectPossibility();
                }
            }
        }

        /// <summary>
        /// Treats a line as vertical when its X span is under 0.0001. Candidates are measured from
        /// the reference line's midpoint. Example: a vertical edge from (0,0) to (0,10), against
        /// vertical profile segments at x = -0.2 and x = 30, picks the one at -0.2. The method
        /// returns false for an empty list or when nothing is parallel.
        /// </summary>
        private bool FindNearestParallelLine(MyLine myLine1, List<MyLine> lines, out MyLine? nearestLine)
        {
            // 计算线段1的斜率
            double slope1 = (myLine1.To.Y - myLine1.From.Y) / (myLine1.To.X - myLine1.From.X);
            nearestLine = null;
            double minDistance = double.MaxValue;
            double epsilon = 0.0001; // 容差

            foreach (MyLine line in lines)
            {
                // 判断斜率是否存在
                if (Math.Abs(line.To.X - line.From.X) < epsilon)
                {
                    // 如果线段2与线段1有一个是竖直的，另一个也需要是竖直的
                    if (Math.Abs(myLine1.To.X - myLine1.From.X) >= epsilon)
                        continue;
                }
                else
                {
                    // 计算线段2的斜率
                    double slope2 = (line.To.Y - line.From.Y) / (line.To.X - line.From.X);

                    // 斜率不同则不是平行线
                    if (Math.Abs(slope1 - slope2) > double.Epsilon)
                        continue;
                }

                // 判定线段间距离并选择最短线段
                double dist = myLine1.MidPoint.ToSegmentDistance(line);
                if (dist < minDistance)
                {
                    minDistance = dist;
                    nearestLine = line;
                }
            }

            // 是否成功找到平行线
            if (nearestLine != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public List<DualComposition> CreateDualComposition(BuildingPrototype otherBuildingPrototype)
        {
            List<DualComposition> result = new List<DualComposition>();

            // A point building on either side yields an empty list.
            if(IsPoint || otherBuildingPrototype.IsPoint)
            {
                return result;
            }
            double totalHeight = HeightData.TotalHeight;
            int maxWidthLimitation = GetWidthLimit(totalHeight);
            // Example: profile lengths 30 and 28 sum to 58, which passes a limit of 60 but fails a
            // limit of 50. A limit of 0 turns this check off.
            if ((BuildingProfile.Length + otherBuildingPrototype.BuildingProfile.Length) > maxWidthLimitation && maxWidthLimitation > 0)
            {
                return result;
            }
            // Equal tags mean the other prototype is of the same type. Each branch here returns,
            // so the general checks below are skipped whenever one of these flag combinations
            // applies.
            if (Tag == otherBuildingPrototype.Tag)
            {
                if (LeftConnectable && otherBuildingPrototype.RightConnectable)
                {
                    if (LeftInterfaceUnit.Tag == otherBuildingPrototype.RightInterfaceUnit.Tag)//原有条件和右接口条件为同一个，直接拼接
                    {
                        var combination = new DualComposition(otherBuildingPrototype.Tag, otherBuildingPrototype.RightInterfaceUnit.Tag, MutationTag.Original,
                            Tag, LeftInterfaceUnit.Tag, MutationTag.Original);
                        result.Add(combination);
                        return result;
                    }
                    else//原有条件和右接口条件为不同一个
                    {
                        var combination1 = new DualComposition(Tag, RightInterfaceUnit.Tag, MutationTag.Original, otherBuildingPrototype.Tag, otherBuildingPrototype.RightInterfaceUnit.Tag, MutationTag.Mirror);
                        var combination2 = new DualComposition(Tag, LeftInterfaceUnit.Tag, MutationTag.Mirror, otherBuildingPrototype.Tag, otherBuildingPrototype.LeftInterfaceUnit.Tag, MutationTag.Original);
                        result.Add(combination1);
                        result.Add(combination2);
                        return result;
                    }
                }
                else if (!LeftConnectable && otherBuildingPrototype.RightConnectable)
                {
                    var combination = new DualComposition(Tag, RightInterfaceUnit.Tag, MutationTag.Original, otherBuildingPrototype.Tag, otherBuildingPrototype.RightInterfaceUnit.Tag, MutationTag.Mirror);
                    result.Add(combination);
                    return result;
                }
                else if (LeftConnectable && !otherBuildingPrototype.RightConnectable)
                {
                    var combination = new DualComposition(Tag, LeftInterfaceUnit.Tag, MutationTag.Mirror, otherBuildingPrototype.Tag, otherBuildingPrototype.LeftInterfaceUnit.Tag, MutationTag.Original);
                    result.Add(combination);
                    return result;
                }
            }
            // The remaining checks do not return early, so their results accumulate: up to six
            // pairings in all. Each check needs equal interface unit tags and interface segment
            // lengths within 0.001. A connectable flag set by GetInterfaceSegment implies that
            // side's segment has a value.
            if (LeftConnectable && otherBuildingPrototype.RightConnectable && LeftInterfaceUnit.Tag == otherBuildingPrototype.RightInterfaceUnit.Tag)
            {
                // 接口线专门计算
                if (Math.Abs(LeftInterfaceSeg.Value.Length-otherBuildingPrototype.RightInterfaceSeg.Value.Length)<0.001)
                {
                    var combination1 = new DualComposition(
                            otherBuildingPrototype.Tag,
                            otherBuildingPrototype.RightInterfaceUnit.Tag, MutationTag.Original,
                            Tag,
                            LeftInterfaceUnit.Tag, MutationTag.Original);
                    result.Add(combination1);
                }
            }
            //右接口条件，对方左接口条件
            if (RightConnectable && otherBuildingPrototype.LeftConnectable && RightInterfaceUnit.Tag == otherBuildingPrototype.LeftInterfaceUnit.Tag)
            {
                // 接口线专门计算
                if (Math.Abs(RightInterfaceSeg.Value.Length - otherBuildingPrototype.LeftInterfaceSeg.Value.Length) < 0.001)
                {
                    var combination1 = new DualComposition(
                            Tag,
                            RightInterfaceUnit.Tag, MutationTag.Original,
                            otherBuildingPrototype.Tag,
                            otherBuildingPrototype.LeftInterfaceUnit.Tag, MutationTag.Original);
                    result.Add(combination1);
                }
            }
            // Two right interfaces can only meet if one building is mirrored. Both choices of
            // which building to mirror are added.
            if (RightConnectable && otherBuildingPrototype.RightConnectable && RightInterfaceUnit.Tag == otherBuildingPrototype.RightInterfaceUnit.Tag)
            {
                // 接口线专门计算
                if (Math.Abs(RightInterfaceSeg.Value.Length - otherBuildingPrototype.RightInterfaceSeg.Value.Length) < 0.001)
                {
                    // 开始组装
                    var combination1 = new DualComposition(
                            otherBuildingPrototype.Tag,
                            otherBuildingPrototype.RightInterfaceUnit.Tag, MutationTag.Original,
                            Tag,
                            RightInterfaceUnit.Tag, MutationTag.Mirror);
                    var combination2 = new DualComposition(
                            Tag,
                            RightInterfaceUnit.Tag,
                            MutationTag.Original,
                            otherBuildingPrototype.Tag,
                            otherBuildingPrototype.RightInterfaceUnit.Tag,
                            MutationTag.Mirror);
                    result.Add(combination1);
                    result.Add(combination2);
                }
            }
            // Two left interfaces can only meet if one building is mirrored. Again both choices
            // are added.
            if (LeftConnectable && otherBuildingPrototype.LeftConnectable && LeftInterfaceUnit.Tag == otherBuildingPrototype.LeftInterfaceUnit.Tag)
            {
                // 接口线专门计算
                if (Math.Abs(LeftInterfaceSeg.Value.Length - otherBuildingPrototype.LeftInterfaceSeg.Value.Length) < 0.001)
                {
                    var combination1 = new DualComposition(
                            Tag,
                            LeftInterfaceUnit.Tag,
                            MutationTag.Mirror,
                            otherBuildingPrototype.Tag,
                            otherBuildingPrototype.LeftInterfaceUnit.Tag, MutationTag.Original);
                    var combination2 = new DualComposition(
                        otherBuildingPrototype.Tag,
                        otherBuildingPrototype.LeftInterfaceUnit.Tag,
                        MutationTag.Mirror,
                        Tag,
                        LeftInterfaceUnit.Tag, MutationTag.Original);
                    result.Add(combination1);
                    result.Add(combination2);
                }
            }
            return result;
        }

        /// <summary>
        /// 设置高度
        /// </summary>
        public void SetHeight()
        {
            // Builds a new HeightData directly from the view model singletons and rebuilds the
            // levels. Unlike SetHeightData, this does not call Calculate here and does not change
            // the ID.
            this.HeightData = new HeightData(MainViewModel.Instance.IsHeightControl,
                           Convert.ToInt32(EditViewModel.Instance.FloorCount),
                           EditViewModel.Instance.BottomFloorCount,
                           EditViewModel.Instance.BottomFloorHeight,
                           EditViewModel.Instance.StandardFloorHeight,
                           EditViewModel.Instance.RefugeFloorHeight,
                           EditViewModel.Instance.SiteHeight,
                           EditViewModel.Instance.InOutHeight,
                           EditViewModel.Instance.StiltHeight,
                           EditViewModel.Instance.CoreHeight,
                           EditViewModel.Instance.CraneHeight,
                           EditViewModel.Instance.RoofHeight);
            this.CalLevels();
        }

        private void LeftConnectPossibility()
        {
            // A side counts as connectable when its segment exists and crosses none of the
            // profile's sun-calculation bounds, using the active document's absolute tolerance.
            // The first crossing found ends the loop. An open RhinoDoc.ActiveDoc is required.
            if (this.LeftInterfaceSeg != null)
            {
                this.LeftConnectable = true;
                var tmpLine = this.LeftInterfaceSeg.Value.ToRhinoLine().ToNurbsCurve();
                foreach (var sunCalBound in this.BuildingProfile.SunCalBounds)
                {
                    if (Intersection.CurveCurve(tmpLine, sunCalBound.Profile.ToNurbsCurve(), RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance).Count > 0)
                    {
                        this.LeftConnectable = false;
                        break;
                    }
                }
            }
            else
            {
                this.LeftConnectable = false;
            }
        }

        private int GetWidthLimit(double buildingHeight)
        {
            int result = 0;
            // Item1 of each tuple is the lower height bound and Item2 the width limit. The low
            // band's lower bound is never read.
            var lhwUpper = ClearanceSettingManager.Instance.LowHeightWidthLimit.Item2;
            var mhwUpper = ClearanceSettingManager.Instance.MidHeightWidthLimit.Item2;
            var hhwUpper = ClearanceSettingManager.Instance.HighHeightWidthLimit.Item2;
            var mhwLower = ClearanceSettingManager.Instance.MidHeightWidthLimit.Item1;
            var hhwLower = ClearanceSettingManager.Instance.HighHeightWidthLimit.Item1;
            // Band edges belong to the lower band. With illustrative bounds of 27 (mid) and 54
            // (high), heights of 27, 40 and 80 select the low, mid and high limits respectively.
            if (buildingHeight <= mhwLower)
            {
                result = lhwUpper;
            }
            else
            {
                if (buildingHeight > mhwLower && buildingHeight <= hhwLower)
                {
                    result = mhwUpper;
                }
                else
                {
                    result = hhwUpper;
                }
            }

            return result;
        }

        private void RightConnectPossibility()
        {
            // Mirrors LeftConnectPossibility for the right side, with the same tolerance rule and
            // early exit.
            if (this.RightInterfaceSeg != null)
            {
                this.RightConnectable = true;
                var tmpLine = this.RightInterfaceSeg.Value.ToRhinoLine().ToNurbsCurve();
                foreach (var sunCalBound in this.BuildingProfile.SunCalBounds)
                {
                    if (Intersection.CurveCurve(tmpLine, sunCalBound.Profile.ToNurbsCurve(), RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance).Count > 0)
                    {
                        this.RightConnectable = false;
                        break;
                    }
                }
            }
            else
            {
                this.RightConnectable = false;
            }
        }

        public void CalLevels()
        {
            this.Levels = new List<BuildingLevel>();
            // Levels start above the entrance height plus the stilt height. Each level records its
            // base elevation, its own height, a 1-based floor number and a level type. Example:
            // InOut 0.3, Stilt 0, one bottom floor of 4.5 and standard floors of 3 give level 1 at
            // base 0.3 and level 2 at base 4.8.
            double totalHeight = this.HeightData.InOutHeight + this.HeightData.StiltHeight;
            double floorNumber = 0;
            // The total count is bottom + standard + refuge floors. The type of each floor above
            // the bottom floors is decided by IsRefuge, so RefugeFloorCount adds only to the total
            // count.
            for (int i = 0; i < this.HeightData.BottomFloorCount + this.HeightData.StandardFloorCount + this.HeightData.RefugeFloorCount; i++)
            {
                BuildingLevel levelBuilder;
                if (i < this.HeightData.BottomFloorCount)
                {
                    floorNumber++;
                    double levelHeight = this.HeightData.BottomFloorHeight;
                    totalHeight += levelHeight;
                    var levelType = LevelType.BottomFloor;
                    levelBuilder = new BuildingLevel(totalHeight - levelHeight, levelHeight, floorNumber, levelType);
                }
                else
                {
                    floorNumber++;
                    double levelHeight;
                    LevelType levelType;
                    // Passing the refuge height asks whether a refuge-height floor starting at the
                    // current elevation would straddle a multiple of 50.
                    if (this.IsRefuge(totalHeight, this.HeightData.RefugeFloorHeight))
                    {
                        levelHeight = this.HeightData.RefugeFloorHeight;
                        levelType = LevelType.RefugeFloor;
                    }
                    else
                    {
                        levelHeight = this.HeightData.StandardFloorHeight;
                        levelType = LevelType.StandardFloor;
                    }
                    totalHeight += levelHeight;

                    levelBuilder = new BuildingLevel(totalHeight - levelHeight, levelHeight, floorNumber, levelType);
                }
                this.Levels.Add(levelBuilder);
            }
        }

        /// <summary>
        /// 判断是不是避难层
        /// </summary>
        /// <param name="heightTotal">当前已拼出的楼高</param>
        /// <param name="levelHeight">当前楼层高度</param>
        /// <returns></returns>
        private bool IsRefuge(double heightTotal, double levelHeight)
        {
            // Buildings with an ArchHeight of 100 or less never get refuge floors.
            if (this.HeightData.ArchHeight <= 100)
            {
                return false;
            }
            double currentHeight = 0;
            double ArchHeightDeviation = 50;
            // Tests multiples of 50 up to and including the first one at or above ArchHeight. With
            // ArchHeight 120, that means 50, 100 and 150. A multiple counts only if it lies
            // strictly inside the floor: a floor from 48.5 with height 4.5 contains 50, while a
            // floor starting exactly at 50 does not.
            while (currentHeight < this.HeightData.ArchHeight)
            {
                currentHeight += ArchHeightDeviation;
                if (heightTotal < currentHeight && currentHeight < (heightTotal + levelHeight))
                {
                    return true;
                }
            }
            //其他情况
            return false;
        }

        public bool SameBaseAs(BuildingPrototype buildingPrototype)
        {
            // Two prototypes whose base IDs are both empty and whose MutationTags match also
            // compare as the same base.
            if (this.BasePrototypeID == buildingPrototype.BasePrototypeID && this.MutationTag == buildingPrototype.MutationTag)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 更新建筑标签
        /// </summary>
        public void UpdateDifferentTag()
        {
            // Repeats until no other design option uses the tag. Example: "A9" becomes "A10", and
            // "B" becomes "B1" and then "B2". Leading zeros are lost in the increment, so "A09"
            // becomes "A10".
            while (this.TagIsTaken()) //检查是否重复，重复则加一
            {
                var match = System.Text.RegularExpressions.Regex.Match(this.Tag, @"\d+$");
                if (match.Success)
                {
                    int number = int.Parse(match.Value);
                    number += 1;
                    this.Tag = System.Text.RegularExpressions.Regex.Replace(this.Tag, @"\d+$", number.ToString());
                }
                else
                {
                    this.Tag += "1";
                }
            }
        }

        private bool TagIsTaken()
        {
            // The current design option is skipped. Only the first child generation of each other
            // option is checked, so each of those options needs at least one generation.
            for (int i = 0; i < DesignOptions.Options.Count; i++)
            {
                if (i != MainViewModel.Instance.CurrentDesignIndex)
                {
                    if (DesignOptions.Options[i].ChildGeneration[0].UsingPrototypeTag(this))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void DrawInRhino(bool selfClean = false)
        {
            var guids = new List<Guid>();

            // Every added object's Guid is collected so that selfClean can remove the same objects
            // afterwards.
            this.BuildingProfile.DrawInRhino(out var tmpGuids);
            guids.AddRange(tmpGuids);

            foreach (var unit in this.UnitsOneFloor)
            {
                var tmpPointList = new List<Point3d>();
                foreach (var point in unit.RealUnitPoints)
                {
                    tmpPointList.Add(new Point3d(point.X, point.Y, point.Z));
                }
                var guid = RhinoDoc.ActiveDoc.Objects.AddCurve(new Polyline(tmpPointList).ToNurbsCurve());
                guids.Add(guid);
                foreach (var room in unit.Rooms)
                {
                    var tmpPointList1 = new List<Point3d>();
                    foreach (var point in room.RealRoomPoints)
                    {
                        tmpPointList1.Add(new Point3d(point.X, point.Y, point.Z));
                    }
                    guid = RhinoDoc.ActiveDoc.Objects.AddCurve(new Polyline(tmpPointList1).ToNurbsCurve());
                    guids.Add(guid);
                }
            }
            RhinoDoc.ActiveDoc.Views.Redraw();
            // With selfClean set, the curves are shown for one redraw and then deleted. This gives
            // a momentary preview without leaving objects in the document.
            if (selfClean == true)
            {
                foreach (var guid in guids)
                {
                    RhinoDoc.ActiveDoc.Objects.Delete(guid, true);
                }
            }

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Returns the same curves that DrawInRhino adds, without touching the document. The order
        /// is profile curves first, then each unit's outline followed by its rooms.
        /// </summary>
        public List<Curve> DetailPlanCurve()
        {
            List<Rhino.Geometry.Curve> result = new List<Rhino.Geometry.Curve>();

            var allBoundCurve = this.BuildingProfile.AllCurves();
            result.AddRange(allBoundCurve);

            foreach (var unit in this.UnitsOneFloor)
            {
                var tmpPointList = new List<Point3d>();
                foreach (var point in unit.RealUnitPoints)
                {
                    tmpPointList.Add(new Point3d(point.X, point.Y, point.Z));
                }
                result.Add(new Polyline(tmpPointList).ToNurbsCurve());

                foreach (var room in unit.Rooms)
                {
                    List<Point3d> tmpPointList1 = new List<Point3d>();
                    foreach (var point in room.RealRoomPoints)
                    {
                        tmpPointList1.Add(new Point3d(point.X, point.Y, point.Z));
                    }
                    result.Add(new Polyline(tmpPointList1).ToNurbsCurve());
                }
            }
            return result;
        }
    }


}
