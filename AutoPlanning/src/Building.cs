/*
 * Models one building block in a site layout. It keeps a template-derived footprint, a massing
 * Brep, clearance zones and conflict and sunlight flags in step as the block's locating plane
 * moves or rotates. BuildingTransform is the hub: it stores the old-to-new plane delta in
 * Transform, re-seats the template, and either applies that delta to the existing volume and
 * clearance curves or, during construction, only to the template. The MAS region moves the block
 * by a weighted sum of push-away vectors from the setback curve, neighbouring buildings and
 * obstacles, and the bound helpers pull or push it onto the setback. CheckValidation then tests
 * spacing, setback, obstacles and sunlight; the sunlight test samples points on each level and
 * shoots rays along the sun vectors held by SunlightManager. Site curves, obstacle and context
 * lists and clearance settings are read from singleton managers at call time.
 */
using MyToolkit;
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry.Intersect;
using Rhino.Geometry;
using Rhino.Collections;
using Rhino.Geometry.Collections;
using Rhino.Display;
using AutoPlanning.Manager;
using AutoPlanning.Bound;
using ViewModel;

namespace AutoPlanning
{
    /// <summary>
    /// Position is the one source of placement. Volume and the clearance curves are moved by the
    /// delta in Transform rather than rebuilt, so they match Position only while every placement
    /// change goes through BuildingTransform. Conflict checks write flags on both this building and
    /// the neighbour involved.
    /// </summary>
    public class Building
    {
        /// <summary>
        /// 建筑型体
        /// </summary>
        public BuildingProfile Profile { get; set; }
        /// <summary>
        /// 建筑模板
        /// </summary>
        public BuildingTemplate Template { get; set; }
        /// <summary>
        /// 建筑的 ID
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 建筑定位点
        /// </summary>
        public Plane Position { get; set; }
        /// <summary>
        /// 旋转角度
        /// </summary>
        public int RotateAngle { get; private set; }
        /// <summary>
        /// 建筑操作器
        /// </summary>
        public MyGumball Gumball { get; set; }
        
        /// <summary>
        /// 移动步长
        /// </summary>
        public double Step { get; set; }
        /// <summary>
        /// 移动步长
        /// </summary>
        public double NextStep { get; set; }
        /// <summary>
        /// 锚点索引
        /// </summary>
        public int AnchorIndex { get; set; } = -1;

        /// <summary>
        /// 建筑体量化后高度
        /// </summary>
        public double Height { get; set; }
        /// <summary>
        /// 建筑体量化后体量
        /// </summary>
        public Brep Volume { get; set; }
        /// <summary>
        /// 建筑体量化前间距限制线
        /// </summary>
        public Curve HighriseClearance { get; set; }
        /// <summary>
        /// Zone that a multistory neighbour's footprint must stay out of, while HighriseClearance
        /// is the one for highrise neighbours; CheckConfWithBuilding picks between them by the
        /// neighbour's IsHighrise. Both are built by GetClearance and moved with the block by
        /// ResetClearance.
        /// </summary>
        public Curve MultistoryClearance { get; set; }
        /// <summary>
        /// Strip beyond one long side of the bounding box, built only for highrise blocks and null
        /// otherwise. FlipFireClbClearance mirrors it to the opposite side and IsFlippedFireClb
        /// records the current side, so the flag and the geometry must always change together.
        /// </summary>
        public Polyline FireClimbingClearance { get; set; }

        /// <summary>
        /// 体块前退红线
        /// </summary>
        public Curve Bound { get; set; }

        /// <summary>
        /// 日照分析点
        /// 正视图中，外到内，上到下
        /// </summary>
        public List<List<Point3d>> LightSamples { get; set; }

        /// <summary>
        /// 体块左右邻居
        /// </summary>
        public List<Building> Neighbors { get; set; }
        /// <summary>
        /// 移动方向
        /// </summary>
        public Vector3d Velocity { get; set; }
        /// <summary>
        /// 移动变换
        /// </summary>
        public Transform Transform { get; set; }

        /// <summary>
        /// 是否为高层
        /// </summary>
        public bool IsHighrise { get; set; }
        /// <summary>
        /// 与红线边界发生冲突
        /// </summary>
        public bool IsConfWithBound { get; set; }
        /// <summary>
        /// 与其他建筑发生冲突
        /// </summary>
        public bool IsConfWithBuilding { get; set; }
        /// <summary>
        /// 与障碍物发生冲突
        /// </summary>
        public bool IsConfWithObstacle { get; set; }
        /// <summary>
        /// 消防登高面 0：北；1：南
        /// </summary>
        public bool IsFlippedFireClb { get; set; }
        /// <summary>
        /// 日照状态 0：不达标点；1：总点
        /// </summary>
        public List<int> LightStatus { get; set; }
        /// <summary>
        /// 是否在地块边界上
        /// </summary>
        public bool IsEdgeBuilding { get; set; }
        /// <summary>
        /// 是否通过查验
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// 激活实现
        /// </summary>
        public List<Brep> BuildingRealBreps { get; set; }
        /// <summary>
        /// 单元实现
        /// </summary>
        public List<Brep> UnitRealBreps { get; set; }
        /// <summary>
        /// 图层线
        /// </summary>
        public List<Curve> LayerLines { get; set; }

        #region 构造函数
        /// <summary>
        /// Creates a new block at WorldXY with a fresh GUID ID. BuildingTransform runs with
        /// afterInitialize false because Volume and the clearance curves do not exist yet and Reset
        /// would transform them; Initialize then builds them.
        /// </summary>
        public Building(BuildingTemplate buildingTemplate)
        {
            Template = new BuildingTemplate(buildingTemplate, false);
            BuildingTransform(Plane.WorldXY, false, false);
            Initialize();
            NewID();
        }

        /// <summary>
        /// Restores a block with a known ID at a given plane. Geometry is first built at WorldXY,
        /// then BuildingTransform(position, false) moves template, volume and clearances by the
        /// WorldXY-to-position delta without running validation, and layer lines and display breps
        /// are computed at the final place.
        /// </summary>
        public Building(BuildingTemplate buildingTemplate, string buildingId, Plane position)
        {
            Template = new BuildingTemplate(buildingTemplate, false);
            ID = buildingId;
            BuildingTransform(Plane.WorldXY, false, false);
            Initialize();
            BuildingTransform(position, false);
            CalLayerLines();
            GetDisplayBreps();
        }

        /// <summary>
        /// Rebuilds height, volume and clearances from Template without moving the block, then
        /// settles the fire-strip side and redoes layer lines and display breps. Conflict flags and
        /// IsValid are left as they were.
        /// </summary>
        public void Refresh()
        {
            Profile = Template.TemplateProfile;
            // InitHeight must come before InitVolume and InitClearance: it sets Height, IsHighrise
            // and Bound, and the clearance distances depend on IsHighrise.
            InitHeight();
            InitVolume();
            InitClearance();
            // InitClearance has just rebuilt the fire strip on its unflipped side, so the flag is
            // cleared to match before CheckFlip decides whether to mirror it.
            IsFlippedFireClb = false;
            CheckFlip();
            CalLayerLines();
            GetDisplayBreps();
        }

        /// <summary>
        /// Copy constructor: takes the source's plane, heading, flags and duplicates of its
        /// clearance curves, so later transforms of the copy act on its own curves. Neighbors and
        /// LightSamples start empty and Transform is identity, so the next incremental Reset starts
        /// from the copied pose. A non-null id is kept; null draws a new GUID.
        /// </summary>
        public Building(Building building, string id = null)
        {
            Template = new BuildingTemplate(building.Template, false);
            Profile = Template.TemplateProfile;
            Position = building.Position;
            RotateAngle = building.RotateAngle;
            if (id != null)
            {
                ID = id;
            }
            else
            {
                NewID();
            }

            IsConfWithBound = building.IsConfWithBound;
            IsConfWithBuilding = building.IsConfWithBuilding;
            IsConfWithObstacle = building.IsConfWithObstacle;
            IsEdgeBuilding = building.IsEdgeBuilding;
            // Clearances are duplicated, not rebuilt with InitClearance, so the copy keeps the
            // source's placed and possibly flipped curves.
            HighriseClearance = building.HighriseClearance.DuplicateCurve();
            MultistoryClearance = building.MultistoryClearance.DuplicateCurve();
            IsFlippedFireClb = building.IsFlippedFireClb;
            if (building.FireClimbingClearance != null)
            {
                FireClimbingClearance = building.FireClimbingClearance.Duplicate();
            }
            else
            {
                FireClimbingClearance = null;
            }
            Neighbors = new List<Building>();
            LightStatus = new List<int>();
            // Counters are copied element by element into a new list, so the two blocks'
            // LightStatus lists are separate.
            foreach(int status in building.LightStatus)
            {
                LightStatus.Add(status);
            }
            LightSamples = new List<List<Point3d>>();
            Velocity = Vector3d.Zero;
            Transform = Transform.Identity;
            // Height and Volume are recomputed from the copied template instead of duplicating the
            // source's Brep; InitHeight also reassigns Bound for the height class.
            InitHeight();
            InitVolume();
            CalLayerLines();
            GetDisplayBreps();
            // IsValid is carried over from the source; CheckValidation is not run here.
            IsValid = building.IsValid;
        }


        private void NewID()
        {
            // A fresh GUID string, so copies made without an explicit id never share the source's
            // ID.
            ID = Guid.NewGuid().ToString();
        }

        public override string ToString()
        {
            // Text form is the template Tag followed by the Position plane's own text.
            return $"{Template.Tag} at {Position}";
        }

        #endregion

        /// <summary>
        /// 初始化： WorldXY 平面
        /// </summary>
        public void Initialize(bool initClearance = true)
        {
            // Puts the block in its just-created state: conflict flags and the fire-strip flip are
            // cleared, Neighbors and LightSamples emptied, velocity zeroed, and Height and Volume
            // rebuilt. Position is not changed, so the volume is built wherever the template
            // profile currently sits. Passing false keeps the existing clearance curves instead of
            // rebuilding them.
            Profile = Template.TemplateProfile;
            IsConfWithBound = false;
            IsConfWithBuilding = false;
            IsConfWithObstacle = false;
            IsFlippedFireClb = false;
            Neighbors = new List<Building>();
            // Index 0 counts sample points that miss the sunlight standard and index 1 counts all
            // sample points; both entries must exist before the sampling and sunlight methods add
            // to them.
            LightStatus = new List<int>() { 0, 0 };
            LightSamples = new List<List<Point3d>>();
            Velocity = Vector3d.Zero;
            // Identity here keeps a following Reset from re-applying an earlier move to the
            // freshly built volume.
            Transform = Transform.Identity;

            InitHeight();
            InitVolume();
            if (initClearance)
            {
                InitClearance();
            }

        }

        private void InitHeight()
        {
            Height = Template.Height;
            // Strictly greater: a Height of 27 is multistory and 27.1 is highrise.
            IsHighrise = Height > 27;

            // Bound follows the height class: highrise blocks are kept inside SetbackHighrise, the
            // others inside SetbackMulti. Every bound test and push in the class reads this curve.
            Bound = IsHighrise? MySiteManager.Instance.MysiteObj.SetbackHighrise.Curve : MySiteManager.Instance.MysiteObj.SetbackMulti.Curve;
        }

        /// <summary>
        /// Makes a planar face from the real profile and extrudes it along a vertical line of
        /// length Height, capped, so Volume is a closed solid; a null extrusion throws.
        /// </summary>
        private void InitVolume()
        {
            // 激活体量
            Polyline polyline = Profile.RealProfile;
            Curve plineCrv = polyline.ToPolylineCurve().ToNurbsCurve();

            // Only the first planar Brep is used, so a profile yielding several regions
            // contributes just one to the volume.
            Brep surface = Brep.CreatePlanarBreps(plineCrv, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)[0];

            Line extrudeLine = new Line(Position.Origin, Vector3d.ZAxis, Height);
            NurbsCurve extrudeCurve = extrudeLine.ToNurbsCurve();
            BrepFace surfaceFace = surface.Faces[0];
            Brep massing = surfaceFace.CreateExtrusion(extrudeCurve, true);
            if (massing == null)
            {
                throw new InvalidOperationException("Volume Initialize Error.");
            }

            Volume = massing;
        }

        public void InitLightSamples()
        {
            // Both counters restart at zero and the rows are cleared, so repeated calls from
            // CheckLightValidation do not pile up points.
            LightStatus = new List<int>() { 0, 0 };
            LightSamples.Clear();

            // 如果是独栋
            if(Template.CompositionTag == "独栋")
            {
                // The "独栋" tag samples only the first prototype. It uses default points along the
                // first bounding-profile edge when the profile has no SunCalBounds, and otherwise
                // the midpoints of the bound cuts.
                BuildingPrototype prototype = Template.BuildingPrototypes[0];
                if(prototype.BuildingProfile == null)
                {
                    throw new InvalidOperationException("No usable BuildingProfile found");
                }
                BuildingProfile profile = prototype.BuildingProfile;
                if (profile.SunCalBounds.Count == 0)
                {
                    List<Point3d> samplePts = DefaultPlanarSunCalSamplePoints(prototype);
                    GetSunCalSampleForAllFloors(prototype, samplePts);
                }
                else
                {
                    GetSunCalSamplePointsInBound(prototype);
                }
            }
            else if (Template.CompositionTag == "双拼")
            {
                // For "双拼" both prototypes are sampled; points for the same level land in the same
                // LightSamples row. The four conditions below are mutually exclusive, so exactly
                // one branch runs, chosen by which profiles carry SunCalBounds. Tags other than
                // these two leave LightSamples empty.
                List<BuildingPrototype> prototypes = Template.BuildingPrototypes;
                if (prototypes[0].BuildingProfile == null ||
                    prototypes[1].BuildingProfile == null)
                {
                    throw new InvalidOperationException("No usable BuildingProfile found");
                }
                // 如果两个板块都没有日照检测上下限
                if (prototypes[0].BuildingProfile.SunCalBounds.Count == 0 &&
                    prototypes[1].BuildingProfile.SunCalBounds.Count == 0)
                {
                    GetSunCalSampleForAllFloors(prototypes[0], DefaultPlanarSunCalSamplePoints(prototypes[0]));
                    GetSunCalSampleForAllFloors(prototypes[1], DefaultPlanarSunCalSamplePoints(prototypes[1]));
                }
                // 如果第一个板块有日照检测上下限
                if (prototypes[0].BuildingProfile.SunCalBounds.Count > 0 && 
                    prototypes[1].BuildingProfile.SunCalBounds.Count == 0)
                {
                    GetSunCalSamplePointsInBound(prototypes[0]);
                    List<Point3d> samplePts = DefaultPlanarSunCalSamplePoints(prototypes[1]);
                    GetSunCalSampleForAllFloors(prototypes[1], samplePts);
                }
                // 如果第二个板块有日照检测上下限
                if (prototypes[0].BuildingProfile.SunCalBounds.Count == 0 && 
                    prototypes[1].BuildingProfile.SunCalBounds.Count > 0)
                {
                    List<Point3d> samplePts = DefaultPlanarSunCalSamplePoints(prototypes[0]);
                    GetSunCalSampleForAllFloors (prototypes[0], samplePts);
                    GetSunCalSamplePointsInBound(prototypes[1]);
                }
                // 如果都有
                if (prototypes[0].BuildingProfile.SunCalBounds.Count > 0 && 
                    prototypes[1].BuildingProfile.SunCalBounds.Count > 0)
                {
                    GetSunCalSamplePointsInBound(prototypes[0]);
                    GetSunCalSamplePointsInBound(prototypes[1]);
                }
            }
        }      

        /// <summary>
        /// Re-applies Position to the template first, so the outline that is cut lies at the
        /// block's current placement. Each kept cut line contributes its midpoint as the plan
        /// position of a sample column.
        /// </summary>
        private void GetSunCalSamplePointsInBound(BuildingPrototype buildingPrototype)
        {
            // 转化为东西的正视图
            ResetTemplate();

            List<Point3d> samplePts = new List<Point3d>();
            List<Line> sunCalLines = new List<Line>();
            sunCalLines = SingleCompositionPlanarSunCalLinesInBound(buildingPrototype);
            foreach (Line line in sunCalLines)
            {
                // Example: crossings at (0,0) and (4,0) give a sample at (2,0); its Z is replaced
                // later by the level elevation.
                Point3d midPt = (line.From + line.To) / 2;
                samplePts.Add(midPt);
            }

            GetSunCalSampleForAllFloors(buildingPrototype, samplePts);
        }

        /// <summary>
        /// Intersects each SunCalBounds profile with the building outline and keeps a line only
        /// when there are exactly two crossings. Bounds that miss, touch once or cut more often are
        /// dropped, so a prototype can get fewer columns than bounds. A missing profile or outline
        /// throws.
        /// </summary>
        private List<Line> SingleCompositionPlanarSunCalLinesInBound(BuildingPrototype buildingPrototype)
        {
            List<Line> lines = new List<Line>();

            if (buildingPrototype.BuildingProfile == null)
            {
                throw new InvalidOperationException("No usable BuildingProfile found");
            }
            BuildingProfile profile = buildingPrototype.BuildingProfile;
            Polyline plline = profile.RealProfile;
            if (plline == null)
            {
                throw new InvalidOperationException("No usable BuildingProfile Points found");
            }
            Curve plLineCrv = plline.ToNurbsCurve();

            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            // 找到所在截点
            for (int i = 0; i < profile.SunCalBounds.Count; i++)
            {
                Curve sunCalCrv = profile.SunCalBounds[i].Profile.ToNurbsCurve();
                CurveIntersections curveIntersections = Intersection.CurveCurve(plLineCrv, sunCalCrv, tol, tol);
                if (curveIntersections.Count == 2)
                {
                    // PointA lies on the first curve passed to CurveCurve, the building outline,
                    // so the samples sit on the facade line rather than on the bound curve.
                    Point3d p1 = curveIntersections[0].PointA;
                    Point3d p2 = curveIntersections[1].PointA;
                    lines.Add(new Line(p1, p2));
                }
            }

            return lines;
        }

        /// <summary>
        /// Spreads one sample per unit along the segment from BoundingProfile[0] to
        /// BoundingProfile[1]. DivideByCount(unitCount*2, true) returns unitCount*2+1 points
        /// including both ends, and the odd indices are the middle of each unit's share. Example: 2
        /// units on a 20-long edge give points at 0, 5, 10, 15 and 20, and samples at 5 and 15.
        /// </summary>
        private List<Point3d> DefaultPlanarSunCalSamplePoints(BuildingPrototype prototype)
        {
            List<Point3d> samplePts = new List<Point3d>();

            int unitCount = prototype.UnitsOneFloor.Count;
            BuildingProfile profile = prototype.BuildingProfile;
            PolylineCurve boundPl = new PolylineCurve(new Point3d[] { profile.BoundingProfile[0], profile.BoundingProfile[1] });

            Point3d[] pts;
            _ = boundPl.DivideByCount(unitCount * 2, true, out pts);

            for(int i = 0; i < pts.Length; i++)
            {
                if (i % 2 != 0)
                {
                    samplePts.Add(pts[i]);
                }
            }

            return samplePts;
        }

        /// <summary>
        /// Lifts each plan sample to every level. The base is SiteHeight+InOutHeight+StiltHeight
        /// plus SunlightManager's reference height, and each level adds its own Height. Example: 0
        /// + 0.45 + 0 + 0.9 gives 1.35 for level 0, and a 3.0 level puts level 1 at 4.35. Row i
        /// always belongs to level i; an existing row (from the other "双拼" prototype) is appended
        /// to.
        /// </summary>
        private void GetSunCalSampleForAllFloors(BuildingPrototype prototype, List<Point3d> samplePts)
        {
            HeightData heightData = Template.HeightData;
            double height = heightData.SiteHeight + heightData.InOutHeight + heightData.StiltHeight;
            height += SunlightManager.Instance.ReferencedPositionHeight;

            for (int i = 0; i < prototype.Levels.Count; i++)
            {
                List<Point3d> pts = new List<Point3d>();
                BuildingLevel lv = prototype.Levels[i];
                // Refuge floors still get a row, empty when new, so row indices stay aligned with
                // level indices.
                if (lv.Type == LevelType.RefugeFloor)
                {
                    if (LightSamples.Count > i)
                    {
                        LightSamples[i].AddRange(pts);
                    }
                    else
                    {
                        LightSamples.Add(pts);
                    }
                }
                else
                {
                    for (int k = 0; k < samplePts.Count; k++)
                    {
                        // Only X and Y of the plan sample are kept; Z becomes the running level
                        // elevation.
                        Point3d pt = new Point3d(samplePts[k].X, samplePts[k].Y, height);
                        pts.Add(pt);
                    }
                    if (LightSamples.Count > i)
                    {
                        LightSamples[i].AddRange(pts);
                    }
                    else
                    {
                        LightSamples.Add(pts);
                    }
                }
                // The total grows by the plan sample count once per level pass, and the failing
                // count in index 0 is compared against it later.
                LightStatus[1] += samplePts.Count;
                height += lv.Height;
            }
        }

        /// <summary>
        /// 确认建筑体量邻近限制线
        /// </summary>
        public void InitClearance()
        {
            // The three builders do not depend on each other, but all read Profile and IsHighrise,
            // so InitHeight must already have run.
            InitHighriseClearance();
            InitMultistoryClearance();
            InitFireClimbingClearance();
        }

        /// <summary>
        /// 确认建筑体量邻近限制线 - 高层
        /// </summary>
        private void InitHighriseClearance()
        {
            // 认为是高层
            double dist = IsHighrise ? ClearanceSettingManager.Instance.DistanceBetweenHighriseBuildings : ClearanceSettingManager.Instance.DistanceBetweenMultistoryHighriseBuildings;

            // HighriseClearance is the zone a highrise neighbour must avoid, so its spacing
            // depends on the pair: highrise-to-highrise when this block is highrise,
            // multistory-to-highrise otherwise.
            HighriseClearance = GetClearance(dist);
        }

        /// <summary>
        /// 确认建筑体量邻近限制线 - 多层
        /// </summary>
        private void InitMultistoryClearance()
        {
            // Counterpart for a multistory neighbour: multistory-to-highrise spacing when this
            // block is highrise, multistory-to-multistory otherwise.
            double dist = IsHighrise ? ClearanceSettingManager.Instance.DistanceBetweenMultistoryHighriseBuildings : ClearanceSettingManager.Instance.DistanceBetweenMultistoryBuildings;


            MultistoryClearance = GetClearance(dist);
        }

        /// <summary>
        /// 得到遮挡部分
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        private Curve GetClearance(double d)
        {
            // Unions three kinds of pieces into one closed curve: the fire-spacing zone at
            // distance d, the sunlight bands (which do not use d) and, when UsingTrapezoid is on,
            // two corner trapezoids.
            bool usingTrapezoid = ClearanceSettingManager.Instance.UsingTrapezoid;

            List<Curve> fireClearance = GetFireClearance(d);
            List<Curve> sunlightClearance = GetSunlightClearance();
            List<Curve> trapezoidClearance = new List<Curve>();
            if (usingTrapezoid)
            {
                trapezoidClearance = GetTrapezoidClearance(d);
            }

            return MergeClearances(fireClearance, sunlightClearance, trapezoidClearance);
        }

        /// <summary>
        /// 确认消防登高面限制线，仅高层
        /// </summary>
        private void InitFireClimbingClearance()
        {
            // Builds a rectangle beyond the edge from bbox[3] to bbox[2], starting
            // FirefightZoneDistance out along Position.YAxis and FirefightZoneWidth deep. Example
            // at WorldXY with bbox[3] (0,12), bbox[2] (40,12), distance 5 and width 10: corners
            // (0,17), (40,17), (40,27), (0,27), closed back to (0,17). Multistory blocks get null,
            // which every conflict check skips.
            if (!IsHighrise)
            {
                FireClimbingClearance = null;
                return;
            }

            Polyline bbox = Profile.BoundingProfile;
            double zoneDist = ClearanceSettingManager.Instance.FirefightZoneDistance;
            double zoneWidth = ClearanceSettingManager.Instance.FirefightZoneWidth;
            Point3d pt0 = bbox[3] + Position.YAxis * zoneDist;
            Point3d pt1 = bbox[2] + Position.YAxis * zoneDist;
            Point3d pt2 = pt1 + Position.YAxis * zoneWidth;
            Point3d pt3 = pt0 + Position.YAxis * zoneWidth;

            FireClimbingClearance = new Polyline(new Point3d[] { pt0, pt1, pt2, pt3, pt0 });
        }

        /// <summary>
        /// 获取消防间距轮廓线
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        private List<Curve> GetFireClearance(double d)
        {
            // Chooses the fire-spacing shape. Templates with several prototypes, single non-point
            // prototypes and point buildings with fewer than 20 outline vertices use the rounded
            // offset of the bounding box. Other point buildings use the disc union around the
            // convex hull, falling back to the box on OperationCanceledException. A template with
            // no prototypes gets an empty list.
            List<Curve> fireClearance = new List<Curve>();

            if (Template.BuildingPrototypes.Count > 1)
            {
                fireClearance = _GetFireClearanceBBox(d);
            }
            else if (Template.BuildingPrototypes.Count == 1)
            {
                if (!Template.BuildingPrototypes[0].IsPoint)
                {
                    fireClearance = _GetFireClearanceBBox(d);
                }
                else
                {
                    if (Profile.RealProfile.Count < 20)
                    {
                        fireClearance = _GetFireClearanceBBox(d);
                    }
                    else
                    {
                        try
                        {
                            fireClearance = _GetFireClearanceConvexHull(d);
                        }
                        catch (OperationCanceledException)
                        {
                            fireClearance = _GetFireClearanceBBox(d);
                        }
                    }
                }
            }

            return fireClearance;
        }

        /// <summary>
        /// 获取消防间距轮廓线 - 凸包
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        /// <exception cref="OperationCanceledException"></exception>
        private List<Curve> _GetFireClearanceConvexHull(double d)
        {
            // Places a disc of radius d at each convex-hull vertex, unions the discs and keeps the
            // result as the zone. A hull that does not come back as a polyline also throws
            // OperationCanceledException, which GetFireClearance catches to use the box instead.
            if(MyToolkit.Geometry_2D.GetConvexHull(Profile.RealProfile).TryGetPolyline(out Polyline convex))
            {
                List<Curve> offsetCurves = new List<Curve>();
                foreach (Point3d point in convex)
                {
                    Circle baseCircle = new Circle(point, d);
                    offsetCurves.Add(baseCircle.ToNurbsCurve());
                }
                Curve[] boolOut = Curve.CreateBooleanUnion(offsetCurves, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                // An empty union hands over to the caller's fallback, as a failed hull does.
                if (boolOut.Length == 0)
                    throw new OperationCanceledException("Offset Failed! ");
                Curve output = boolOut[0];
                // When the union leaves several pieces, the one with the longest perimeter stands
                // for the zone and the others are dropped.
                foreach(Curve c in boolOut)
                {
                    if (c.GetLength() > output.GetLength()) { output = c; }
                }

                return new List<Curve>() { output };
            }
            throw new OperationCanceledException("Offset Failed! ");
        }

        /// <summary>
        /// 获取消防间距轮廓线 - 多个多段线偏置并布尔
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        private List<Curve> _GetFireClearanceMultiCircle(double d)
        {
            // Same disc-union construction over every vertex of the real outline, but a failed
            // union returns an empty list instead of throwing.
            List<Curve> offsetCurves = new List<Curve>();
            foreach(Point3d point in Profile.RealProfile)
            {
                Circle baseCircle = new Circle(point, d);
                offsetCurves.Add(baseCircle.ToNurbsCurve());
            }

            Curve[] boolOut = Curve.CreateBooleanUnion(offsetCurves, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            if(boolOut.Length > 0)
            {
                Curve output = boolOut[0];
                foreach (Curve c in boolOut)
                {
                    if (c.GetLength() > output.GetLength()) { output = c; }
                }

                return new List<Curve>() { output };
            }
            return new List<Curve>();
        }

        /// <summary>
        /// 获取消防间距轮廓线 - 包围盒
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        private List<Curve> _GetFireClearanceBBox(double d)
        {
            List<Curve> bboxOffsetCrvs = new List<Curve>();

            Polyline plineBBox = Profile.BoundingProfile;
            PolylineCurve pLineBboxcrv = plineBBox.ToPolylineCurve();

            // Offsets the closed bounding box by d in the Position plane with rounded corners and
            // tolerance 0.001, and keeps every curve Offset returns.
            bboxOffsetCrvs.AddRange(pLineBboxcrv.Offset(Position, d, 0.001, CurveOffsetCornerStyle.Round).ToList());

            return bboxOffsetCrvs;

        }

        /// <summary>
        /// 消防登高面计算方向求反
        /// </summary>
        private void FlipFireClbClearance()
        {
            // Mirrors the strip across the plane through Position.Origin whose normal is
            // Position.YAxis, moving it to the opposite long side. Example with origin (20,6): a
            // strip spanning Y 17 to 27 ends up spanning Y -5 to -15. Applying it twice restores
            // the strip, and callers change IsFlippedFireClb on each call so the flag tracks the
            // side.
            if (FireClimbingClearance != null)
            {
                Plane plane = Position;
                Transform transform = Transform.Mirror(plane.Origin, plane.YAxis);
                FireClimbingClearance.Transform(transform);
            }
        }

        private List<Curve> GetSunlightClearance()
        {
            List<Curve> sunlightClearance = new List<Curve>();

            // Uses the main-facade construction when the profile lists MainFacadeBounds, and the
            // bounding-box bands otherwise.
            if(Profile.MainFacadeBounds.Count == 0)
            {
                sunlightClearance = _GetSunlightClearanceBBox();
            }
            else
            {
                sunlightClearance = _GetSunlightClearanceMainFacade();
            }

            return sunlightClearance;
        }

        private List<Curve> _GetSunlightClearanceMainFacade()
        {
            // A highrise block takes the largest of a fixed interval, a factor times Height and a
            // factor times Profile.Length; a multistory block takes the larger of the interval and
            // a factor times Height. Example highrise: interval 20, factor 0.4 with Height 60
            // (24), width factor 1.0 with Length 15 (15), result 24.
            double parallelDist = IsHighrise ? Math.Max(Math.Max(ClearanceSettingManager.Instance.ParallelHighriseInterval, ClearanceSettingManager.Instance.ParallelHighriseFactor * Height), ClearanceSettingManager.Instance.ParallelHighriseWidthFactor * Profile.Length) : Math.Max(ClearanceSettingManager.Instance.ParallelMultistoryInterval, ClearanceSettingManager.Instance.ParallelMultistoryFactor * Height);
            double verticalDist = IsHighrise ? Math.Max(Math.Max(ClearanceSettingManager.Instance.VerticalHighriseInterval, ClearanceSettingManager.Instance.VerticalHighriseFactor * Height), ClearanceSettingManager.Instance.VerticalHighriseWidthFactor * Profile.Length) : Math.Max(ClearanceSettingManager.Instance.VerticalMultistoryFactor * Height, ClearanceSettingManager.Instance.VerticalMultistoryInterval); ;

            // 获得主立面，寻找主立面的主要方向
            List<Curve> ret = new List<Curve>();

            // Each facade becomes a band: its control vertices in order, the same vertices shifted
            // dist along vec in reverse order, then back to the first vertex.
            for (int i = 0; i < Profile.MainFacadeControlBounds.Count; i++)
            {
                MainFacadeControlBound facade = Profile.MainFacadeControlBounds[i];
                int[] controlPtIndices = Profile.MainFacadeControlPtIdxs[i];
                Vector3d vec = facade.GetOffsetDirection(Position);
                // 与Yaxis夹角线判断
                double dist = 0;
                Vector3d axis0 = Vector3d.YAxis;
                Vector3d axis1 = Vector3d.XAxis;
                double prod0 = Vector3d.Multiply(vec, axis0);
                double prod1 = Vector3d.Multiply(vec, axis1);
                // The direction is classed by its world components against cos 45°, about 0.707:
                // (0.6,0.8) has a Y part of 0.8 and takes parallelDist, (0.9,0.3) takes
                // verticalDist. A direction near neither axis ends the loop, so later facades get
                // no band.
                if(Math.Abs(prod0) >= Math.Cos(Math.PI / 4))
                {
                    dist = parallelDist;
                }
                else if(Math.Abs(prod1) >= Math.Cos(Math.PI / 4))
                {
                    dist = verticalDist;
                }
                else
                {
                    break;
                }
                List<Point3d> pts = new List<Point3d>();
                List<Point3d> facadePts = new List<Point3d>();

                foreach (int i0 in controlPtIndices)
                {
                    facadePts.Add(Profile.RealProfile[i0]);
                }
                pts.AddRange(facadePts);
                // startPt is taken before the list is reversed, so the band closes on the first
                // facade vertex.
                Point3d startPt = facadePts[0];
                facadePts.Reverse();

                List<Point3d> offFacadePts = new List<Point3d>();
                foreach(var facadePt in facadePts)
                {
                    offFacadePts.Add(facadePt + vec * dist);
                }
                pts.AddRange(offFacadePts);
                pts.Add(startPt);

                PolylineCurve pLineCrv = new Polyline(pts).ToPolylineCurve();
                ret.Add(pLineCrv);
            }

            // A north band at parallelDist is always added, so the result has one curve per
            // processed facade plus this one.
            ret.Add(_GetNorthFacadeBound(parallelDist));

            return ret;
        }

        /// <summary>
        /// Builds a band north of the outline. It finds the vertices at the smallest and largest
        /// world X within model tolerance and takes the highest-Y vertex on each side. It then
        /// splits the outline into the two vertex runs between those indices, keeps the run whose
        /// center lies further north, and closes it against a copy shifted d along world +Y.
        /// </summary>
        private Curve _GetNorthFacadeBound(double d)
        {
            List<int> pt0Idxs = new List<int>();
            List<int> pt1Idxs = new List<int>();
            double[] xVals = new double[Profile.RealProfile.Count];
            double[] yVals = new double[Profile.RealProfile.Count];

            for (int i = 0; i < Profile.RealProfile.Count; i++)
            {
                xVals[i] = Profile.RealProfile[i].X;
                yVals[i] = Profile.RealProfile[i].Y;
            }

            double xMin = xVals.Min();
            double xMax = xVals.Max();

            for (int i = 0; i < Profile.RealProfile.Count; i++)
            {
                if (Math.Abs(xVals[i] - xMin) < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                {
                    pt0Idxs.Add(i);
                }

                if (Math.Abs(xVals[i] - xMax) < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                {
                    pt1Idxs.Add(i);
                }
            }

            // yMax and yMin start below any Y, so the highest vertex on each side replaces the
            // default indices 0 and 2 wherever the profile lies.
            int idx0 = 0;
            int idx1 = 2;
            double yMax = double.MinValue;
            double yMin = double.MinValue;

            foreach (int idx in pt0Idxs)
            {
                if(Profile.RealProfile[idx].Y > yMax)
                {
                    yMax = Profile.RealProfile[idx].Y;
                    idx0 = idx;
                }
            }

            foreach (int idx in pt1Idxs)
            {
                if (Profile.RealProfile[idx].Y > yMin)
                {
                    yMin = Profile.RealProfile[idx].Y;
                    idx1 = idx;
                }
            }

            List<Point3d> oPts = new List<Point3d>();
            // extPl is the run between the two indices, both included. oPts is the complementary
            // run: from the larger index to the end of the list, then from 0 up to the smaller
            // index. Example: 8 vertices with idx0 2 and idx1 6 give extPl 2..6 and oPts 6, 7, 0,
            // 1, 2.
            Polyline extPl = new Polyline(Profile.RealProfile.GetRange(Math.Min(idx0, idx1), Math.Abs(idx1 - idx0) + 1).ToList());
            oPts.AddRange(Profile.RealProfile.GetRange(Math.Max(idx0, idx1), Profile.RealProfile.Count - Math.Max(idx0, idx1)).ToList());
            oPts.AddRange(Profile.RealProfile.GetRange(0, Math.Min(idx0, idx1) + 1).ToList());
            Polyline offSetPl = new Polyline(oPts);

            List<Point3d> pLinePts = new List<Point3d>();
            // The run whose center point has the larger Y is taken as the north facade.
            if(offSetPl.CenterPoint().Y > extPl.CenterPoint().Y)
            {
                pLinePts = oPts;
            }
            else
            {
                pLinePts = pLinePts = extPl.GetRange(0, extPl.Count).ToList();
            }

            // The shift is along world +Y whatever the block's rotation, unlike the bounding-box
            // bands, which use Position.YAxis.
            Vector3d dir = Vector3d.YAxis;

            List<Point3d> pts = new List<Point3d>();
            foreach(Point3d point in pLinePts)
            {
                pts.Add(point + dir * d);
            }
            // Reversing the shifted points makes the polygon walk out along the facade and back
            // along its offset, so it does not cross itself before closing at the first point.
            pts.Reverse();
            pLinePts.AddRange(pts);
            pLinePts.Add(pLinePts[0]);

            return new Polyline(pLinePts).ToNurbsCurve();
        }

        private List<Curve> _GetSunlightClearanceBBox()
        {
            Polyline boundring = Profile.BoundingProfile;
            List<Curve> ret = new List<Curve>();
            double parallelDist = ParallelDist();
            double verticalDist = VerticalDist();

            int idx = 0;
            int lastIdx = boundring.Count - 1;
            double minOrigin = Double.MaxValue;
            // lastIdx leaves out the repeated closing vertex, and the modulo below wraps over the
            // distinct corners only; the start is the corner with the smallest X+Y.
            for (int j = 0; j < lastIdx; j++)
            {
                double cost = boundring[j].X + boundring[j].Y;
                if (cost < minOrigin)
                {
                    minOrigin = cost;
                    idx = j;
                }

            }
            // Example: a 40 by 12 box listed (0,0),(40,0),(40,12),(0,12),(0,0) gives idx 0, pt1
            // (40,0), pt2 (40,12) and pt3 (0,12).
            Point3d pt0 = boundring[idx];
            Point3d pt1 = boundring[(idx + 1) % lastIdx];
            Point3d pt2 = boundring[(idx + 2) % lastIdx];
            Point3d pt3 = boundring[(idx + 3) % lastIdx];
            // An edge pt2–pt3 of at least 16 gets parallelDist and a shorter one gets
            // verticalDist. In the example that edge is 40 long, so the band runs from (40,12) and
            // (0,12) out parallelDist along Position.YAxis.
            double lineDist = pt2.DistanceTo(pt3) >= 16 ? parallelDist : verticalDist;
            Point3d pt21 = pt2;
            Point3d pt31 = pt3;
            Point3d pt32 = pt31 + Position.YAxis * lineDist;
            Point3d pt22 = pt21 + Position.YAxis * lineDist;

            ret.Add(new PolylineCurve(new Point3d[] { pt21, pt31, pt32, pt22, pt21 }));

            // Side bands are added only when edge pt1–pt2 is at least 16 long: one shifted +XAxis
            // from pt1–pt2 and one shifted −XAxis from pt3–pt0, each verticalDist wide. In the 40
            // by 12 example that edge is 12, so only the north band is returned.
            double pLen = pt1.DistanceTo(pt2);
            double invertDist = verticalDist;
            if (pLen >= 16)
            {
                Point3d pt22Invert = pt1;
                Point3d pt21Invert = pt2;
                Point3d pt31Invert = pt21Invert + Position.XAxis * invertDist;
                Point3d pt32Invert = pt22Invert + Position.XAxis * invertDist;
                ret.Add(new PolylineCurve(new Point3d[] { pt22Invert, pt21Invert, pt31Invert, pt32Invert, pt22Invert }));

                Point3d pt20Invert = pt3;
                Point3d pt21Invert1 = pt0;
                Point3d pt31Invert1 = pt21Invert1 - Position.XAxis * invertDist;
                Point3d pt32Invert1 = pt20Invert - Position.XAxis * invertDist;
                ret.Add(new PolylineCurve(new Point3d[] { pt20Invert, pt21Invert1, pt31Invert1, pt32Invert1, pt20Invert }));
            }

            return ret;
        }

        /// <summary>
        /// 获取平行建筑间距，南向
        /// </summary>
        /// <returns></returns>
        private double ParallelDist()
        {
            double d = 0;

            // A City of "杭州" uses HangzhouParallelDist; any other value, null included, uses
            // DefaultParallelDist.
            if(LocationManager.Instance.City == "杭州")
            {
                d = HangzhouParallelDist();
            }
            else
            {
                d = DefaultParallelDist();
            }

            return d;
        }

        /// <summary>
        /// 获取垂直建筑间距，东西向
        /// </summary>
        /// <returns></returns>
        private double VerticalDist()
        {
            // There is no city-specific variant for this direction.
            return DefaultVerticalDist();
        }

        private double DefaultParallelDist()
        {
            // Same rule as parallelDist in _GetSunlightClearanceMainFacade. Multistory example:
            // interval 6 and factor 1.0 with Height 18 give 18.
            var val = IsHighrise ? Math.Max(Math.Max(ClearanceSettingManager.Instance.ParallelHighriseInterval, ClearanceSettingManager.Instance.ParallelHighriseFactor * Height), ClearanceSettingManager.Instance.ParallelHighriseWidthFactor * Profile.Length) : Math.Max(ClearanceSettingManager.Instance.ParallelMultistoryInterval, ClearanceSettingManager.Instance.ParallelMultistoryFactor * Height);
            return val;

        }

        private double HangzhouParallelDist()
        {
            // Profile.Length serves as the depth in the formula below.
            double houseDepth = this.Profile.Length;

            double spacing = 0;
            if (IsHighrise)
            {
                // A highrise block takes the smaller of a depth-based spacing,
                // ((Height−24)×0.3+depth)×0.9, and factor×Height, but never less than
                // 0.9×interval. Example with Height 60, depth 12, factor 0.5 and interval 20:
                // depth spacing 20.52, height spacing 30, floor 18, result 20.52.
                double minSpacing = ClearanceSettingManager.Instance.ParallelHighriseInterval * 0.9;

                double depthSpacing = ((Height - 24) * 0.3 + houseDepth) * 0.9;

                double heightSpacing = ClearanceSettingManager.Instance.ParallelHighriseFactor * Height;

                spacing = Math.Min(depthSpacing, heightSpacing);

                spacing = Math.Max(spacing, minSpacing);
            }
            else
            {
                // Multistory blocks use the same rule as DefaultParallelDist.
                spacing = Math.Max(ClearanceSettingManager.Instance.ParallelMultistoryInterval, ClearanceSettingManager.Instance.ParallelMultistoryFactor * Height);
            }

            return spacing;
        }

        private double DefaultVerticalDist()
        {
            // A highrise block takes the largest of the vertical interval, factor×Height and width
            // factor×Profile.Length; a multistory block takes the larger of factor×Height and the
            // interval.
            var val = IsHighrise ? Math.Max(Math.Max(ClearanceSettingManager.Instance.VerticalHighriseInterval, ClearanceSettingManager.Instance.VerticalHighriseFactor * Height), ClearanceSettingManager.Instance.VerticalHighriseWidthFactor * Profile.Length) : Math.Max(ClearanceSettingManager.Instance.VerticalMultistoryFactor * Height, ClearanceSettingManager.Instance.VerticalMultistoryInterval); ;
            return val;

        }

        private List<Curve> GetTrapezoidClearance(double d)
        {
            Polyline boundring = Profile.BoundingProfile;
            List<Curve> ret = new List<Curve>();
            // Multistory blocks here use a flat 1.2×Height instead of the configured multistory
            // settings; for example, Height 18 gives 21.6.
            double parallelDist = IsHighrise ? Math.Max(ClearanceSettingManager.Instance.ParallelHighriseInterval, ClearanceSettingManager.Instance.ParallelHighriseFactor * Height) : 1.2 * Height;
            int idx = 0;
            int lastIdx = boundring.Count - 1;
            double minOrigin = Double.MaxValue;
            for (int j = 0; j < lastIdx; j++)
            {
                double cost = boundring[j].X + boundring[j].Y;
                if (cost < minOrigin)
                {
                    minOrigin = cost;
                    idx = j;
                }

            }
            // Takes the edge from corner idx+2 to idx+3, labelled as in _GetSunlightClearanceBBox,
            // and adds a quadrilateral at each end. Each piece reaches d along ±XAxis and d up
            // along YAxis, then slopes back to a point parallelDist along YAxis. Example with
            // corners (40,12) and (0,12), d 13 and parallelDist 21.6:
            // (40,12),(53,12),(53,25),(40,33.6) and (0,12),(−13,12),(−13,25),(0,33.6).
            Point3d pt0 = boundring[(idx + 2) % lastIdx];
            Point3d pt1 = boundring[(idx + 3) % lastIdx];

            Point3d pt21 = pt0;
            Point3d pt22 = pt0 + Position.XAxis * d;
            Point3d pt23 = pt0 + Position.XAxis * d + Position.YAxis * d;
            Point3d pt24 = pt0 + Position.YAxis * parallelDist;
            ret.Add(new PolylineCurve(new Point3d[] { pt21, pt22, pt23, pt24, pt21 }));

            Point3d pt2 = pt1;
            Point3d pt2Neg = pt1 - Position.XAxis * d;
            Point3d pt2a = pt1 - Position.XAxis * d + Position.YAxis * d;
            Point3d pt2b = pt1 + Position.YAxis * parallelDist;
            ret.Add(new PolylineCurve(new Point3d[] { pt2, pt2Neg, pt2a, pt2b, pt2 }));

            return ret;
        }

        private Curve MergeClearances(List<Curve> fireClearance, List<Curve> sunlightClearance, List<Curve> trapezoidClearance)
        {
            List<Curve> list = new List<Curve>();
            list.AddRange(fireClearance);
            list.AddRange(sunlightClearance);
            list.AddRange(trapezoidClearance);
            double tol = 1e-3;
            // All pieces are unioned with tolerance 1e-3 and only the first curve of the union
            // result is returned.
            var res = Curve.CreateBooleanUnion(list, tol).ToList()[0];
            return res;
        }

        /// <summary>
        /// 查询是否为点式类型
        /// </summary>
        /// <returns></returns>
        public bool IsPointBuilding()
        {
            // True only for the "独栋" tag with a first prototype flagged IsPoint; every other tag
            // returns false.
            if(Template.CompositionTag == "独栋")
            {
                if (Template.BuildingPrototypes[0].IsPoint)
                {
                    return true;
                }
            }
            return false;
        }

        #region MAS
        /// <summary>
        /// 跑了一次MAS
        /// </summary>
        public void MASRun()
        {
            // One step: the block moves by the Velocity from the previous step, then the next
            // Velocity is computed. On the first call after Initialize, Velocity is zero, so the
            // block stays put and only the direction is computed.
            Move();
            CalVec();
        }

        /// <summary>
        /// 沿速度矢量方向移动
        /// </summary>
        private void Move()
        {
            // The plane is translated by Velocity×Step with its axes kept. isEnded false moves the
            // volume and clearances but skips SetOutput, so layer lines, display breps and IsValid
            // are not refreshed by this step.
            Plane newPlane = new Plane(Position.Origin + Velocity * Step, Position.XAxis, Position.YAxis);
            BuildingTransform(newPlane, false);
        }

        /// <summary>
        /// 计算合矢量
        /// </summary>
        private void CalVec()
        {
            // Weighted sum of three unit pushes: bound 1, buildings 0.5, obstacles 0.3. Example:
            // bound (1,0,0) and buildings (0,1,0) give (1,0.5,0), about (0.894,0.447,0) once
            // normalised. Without any conflict Velocity stays zero.
            List<double> vecWeight = new List<double>() { 1, 0.5, 0.3 };

            Velocity = Vector3d.Zero;
            Vector3d vecBound = CalVecBound();
            Vector3d vecBuilding = CalVecBuilding();
            Vector3d vecObstacle = Vector3d.Zero;

            // The obstacle push is skipped when the site has no obstacles.
            if (MySiteManager.Instance.ObstacleList.Count != 0)
            {
                vecObstacle = CalVecObstacle();
            }

            Velocity += vecBound * vecWeight[0];
            Velocity += vecBuilding * vecWeight[1];
            Velocity += vecObstacle * vecWeight[2];

            if (Velocity.Length != 0)
            {
                // Z is dropped before normalising, so motion stays in the horizontal plane.
                Velocity = new Vector3d(Velocity.X, Velocity.Y, 0);
                Velocity = Velocity / Velocity.Length;
            }
        }

        /// <summary>
        /// 计算与地块边界冲突的方向矢量
        /// </summary>
        /// <returns></returns>
        private Vector3d CalVecBound()
        {
            // Uses the average out point from CheckConfWithBound. If that point is outside Bound,
            // the push points to its closest point on Bound; if the average falls inside, the push
            // points away from Bound. Zero when there is no conflict, or when the point already
            // lies on Bound.
            Vector3d ret = Vector3d.Zero;

            if (CheckConfWithBound(out Point3d point))
            {
                Bound.ClosestPoint(point, out double t);
                if (Bound.Contains(point, Plane.WorldXY, 1e-3) == PointContainment.Outside)
                {
                    ret = Bound.PointAt(t) - point;
                }
                else
                {
                    ret = point - Bound.PointAt(t);
                }

                if (ret.Length != 0)
                {
                    ret /= ret.Length;
                }
            }

            return ret;
        }

        /// <summary>
        /// 计算与其他建筑冲突的方向矢量
        /// </summary>
        /// <returns></returns>
        private Vector3d CalVecBuilding()
        {
            // Sums unit vectors pointing from each conflicting neighbour's origin to this one. A
            // neighbour on the same origin adds +X so the sum is not zero. Example: conflicting
            // neighbours offset (−10,0) and (0,−10) from this origin give (1,1,0), normalised to
            // about (0.707,0.707,0).
            Vector3d ret = Vector3d.Zero;

            if (Neighbors.Count != 0)
            {
                // The flag is cleared only when there are neighbours, and each conflict found
                // below sets it again on both buildings.
                IsConfWithBuilding = false;
                foreach (Building other in Neighbors)
                {
                    // The test runs both ways because each block applies its own clearance for the
                    // other's height class.
                    if (CheckConfWithBuilding(other) || other.CheckConfWithBuilding(this))
                    {
                        Vector3d v = Position.Origin - other.Position.Origin;
                        if (v.Length == 0)
                        {
                            v = Vector3d.XAxis;
                        }
                        else
                        {
                            v /= v.Length;
                        }
                        ret += v;
                    }
                }

                if (ret.Length != 0)
                {
                    ret /= ret.Length;
                }

            }

            return ret;
        }

        /// <summary>
        /// 计算与障碍物冲突的方向矢量
        /// </summary>
        /// <returns></returns>
        private Vector3d CalVecObstacle()
        {
            // Uses only the first obstacle hit, rebuilt to 12 control points of degree 2 before
            // the closest-point and containment tests. If the block origin is inside the obstacle,
            // the push points to the nearest obstacle edge; if it is outside, the push points away
            // from the obstacle.
            Vector3d ret = Vector3d.Zero;
            Point3d center = Position.Origin;
            if (CheckConfWithObstacle(out Guid? id))
            {
                Curve obstacle = GetObstacleByID(id);
                NurbsCurve o = obstacle.Rebuild(12, 2, false);

                o.ClosestPoint(center, out double t);
                if (o.Contains(center, Plane.WorldXY, 1e-3) == PointContainment.Inside)
                {
                    ret = o.PointAt(t) - center;
                }
                else
                {
                    ret = center - o.PointAt(t);
                }

                if (ret.Length != 0)
                {
                    ret /= ret.Length;
                }
            }

            return ret;
        }
        /// <summary>
        /// Linear scan that returns the curve of the last obstacle with a matching ID, or null.
        /// CalVecObstacle only calls it with an ID that CheckConfWithObstacle has just found.
        /// </summary>
        private Curve GetObstacleByID(Guid? id)
        {
            Curve curve = null;
            foreach (var obstacle in MySiteManager.Instance.ObstacleList)
            {
                if (obstacle.ID == id)
                {
                    curve = obstacle.Curve;
                }
            }
            return curve;
        }

        #endregion

        #region 检测是否在图内
        /// <summary>
        /// 检测与红线、消防登高面是否冲突
        /// </summary>
        /// <param name="point">出界点</param>
        /// <returns></returns>
        private bool CheckConfWithBound(out Point3d point)
        {
            // Works in two stages. First, the real outline's vertices are tested against Bound;
            // only when none is outside are the fire strip's vertices tested against the site
            // redline projected to WorldXY. The out point is the average of the offending
            // vertices, and the closed strip repeats its first vertex, so that corner counts
            // twice. IsConfWithBound is set to the result, and point is Origin when false.
            List<Point3d> outPts = new List<Point3d>();

            foreach (var pt in Profile.RealProfile)
            {
                if (Bound.Contains(pt, Plane.WorldXY, 0.001) == PointContainment.Outside)
                {
                    outPts.Add(pt);
                }
            }

            if (outPts.Count > 0)
            {
                point = Point3d.Origin;
                foreach (var op in outPts)
                {
                    point = point + op;
                }
                point = point / outPts.Count;

                IsConfWithBound = true;
                return true;
            }
            else
            {
                // The fire strip is checked against the site redline rather than the setback
                // curve.
                Curve crv = Curve.ProjectToPlane(MySiteManager.Instance.MysiteObj.SiteRedline.Curve, Plane.WorldXY);

                if (FireClimbingClearance != null)
                {
                    foreach (Point3d pt in FireClimbingClearance)
                    {
                        if (crv.Contains(pt, Plane.WorldXY, 0.001) == PointContainment.Outside)
                        {
                            outPts.Add(pt);
                        }
                    }
                }

                if (outPts.Count > 0)
                {
                    point = Point3d.Origin;
                    foreach (var op in outPts)
                    {
                        point = point + op;
                    }
                    point = point / outPts.Count;

                    IsConfWithBound = true;
                    return true;
                }

                IsConfWithBound = false;
                point = Point3d.Origin;
                return false;
            }
        }

        /// <summary>
        /// 检验与消防登高面
        /// </summary>
        /// <returns></returns>
        private bool CheckFlip()
        {
            // Keeps the fire strip's side in line with nearby site redlines: a block whose origin
            // lies within 23 of a north redline curve gets the strip flipped, and otherwise it
            // ends up unflipped. Returns false only when no redline is near and the strip was
            // already unflipped.
            var southRedlines = MySiteManager.Instance.MysiteObj.SiteRedlineSouth;
            var northRedlines = MySiteManager.Instance.MysiteObj.SiteRedlineNorth;
            Point3d pt = Position.Origin;
            double dist = 23;

            // Near any curve in SiteRedlineSouth, a flipped zone is restored to its unflipped
            // side, and the north curves are not looked at, so the zone stays put when both are
            // near.
            foreach (Curve item in southRedlines)
            {
                item.ClosestPoint(pt, out double t);
                if (pt.DistanceTo(item.PointAt(t)) < dist)
                {
                    if (IsFlippedFireClb)
                    {
                        IsFlippedFireClb = false;
                        FlipFireClbClearance();
                    }
                    return true;
                }
            }

            foreach (Curve item in northRedlines)
            {
                pt = Position.Origin;
                item.ClosestPoint(pt, out double t);
                if (pt.DistanceTo(item.PointAt(t)) < dist)
                {
                    if (IsFlippedFireClb == false)
                    {
                        IsFlippedFireClb = true;
                        FlipFireClbClearance();
                    }
                    return true;
                }
            }

            // With no redline near, a flipped strip is mirrored back, so the default side is
            // restored.
            if (IsFlippedFireClb)
            {
                IsFlippedFireClb = false;
                FlipFireClbClearance();
                return true;
            }

            return false;
        }

        /// <summary>
        /// 检测是否与其他建筑冲突
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        private bool CheckConfWithBuilding(Building other)
        {
            // Uses this block's clearance for the other's height class. A conflict is found when
            // any vertex of the other outline lies inside the zone or the outline crosses its
            // boundary, and the same two tests are then made against this block's fire strip.
            // Flags on both buildings are set on a hit and never cleared here.
            Curve curve = other.IsHighrise ? HighriseClearance : MultistoryClearance;
            foreach (Point3d point in other.Profile.RealProfile)
            {
                if (curve.Contains(point, Plane.WorldXY, 0.001) == PointContainment.Inside)
                {
                    IsConfWithBuilding = true;
                    other.IsConfWithBuilding = true;
                    return true;
                }
            }
            // The crossing test catches outlines that cut the zone without any vertex inside, such
            // as a long edge passing over a corner of the zone.
            if (Intersection.CurveCurve(other.Profile.RealProfile.ToNurbsCurve(), curve, 0.001, 0.001).Count > 0)
            {
                IsConfWithBuilding = true;
                other.IsConfWithBuilding = true;
                return true;
            }

            if (FireClimbingClearance != null)
            {
                Curve clbCrv = FireClimbingClearance.ToNurbsCurve();

                foreach (Point3d pt in other.Profile.RealProfile)
                {
                    if (clbCrv.Contains(pt, Plane.WorldXY, 0.001) == PointContainment.Inside)
                    {
                        IsConfWithBuilding = true;
                        other.IsConfWithBuilding = true;
                        return true;
                    }
                }

                if (Intersection.CurveCurve(other.Profile.RealProfile.ToNurbsCurve(), clbCrv, 0.001, 0.001).Count > 0)
                {
                    IsConfWithBuilding = true;
                    other.IsConfWithBuilding = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 检测是否与障碍物冲突
        /// </summary>
        /// <param name="id">冲突的障碍物的 ID </param>
        /// <returns></returns>
        private bool CheckConfWithObstacle(out Guid? id)
        {
            // Scans obstacles in list order and stops at the first whose curve contains a vertex
            // of the real outline or of the fire strip; id names that obstacle. When all miss,
            // IsConfWithObstacle is cleared and id is null.
            foreach (ReferencedCurve ob in MySiteManager.Instance.ObstacleList)
            {
                Curve obstacle = ob.Curve;
                foreach (Point3d pt in Profile.RealProfile)
                {
                    if (obstacle.Contains(pt, Plane.WorldXY, 0.001) == PointContainment.Inside)
                    {
                        IsConfWithObstacle = true;
                        id = ob.ID;
                        return true;
                    }
                }

                if (FireClimbingClearance != null)
                {
                    foreach (Point3d pt in FireClimbingClearance)
                    {
                        if (obstacle.Contains(pt, Plane.WorldXY, 0.001) == PointContainment.Inside)
                        {
                            IsConfWithObstacle = true;
                            id = ob.ID;
                            return true;
                        }
                    }
                }
            }

            IsConfWithObstacle = false;
            id = null;
            return false;
        }

        #endregion

        #region 辅助函数 - Privite
        /// <summary>
        /// 与地块前退红线的位置、规律更新
        /// 位于地块上bool为真
        /// </summary>

        public void GoToBound(Polyline convexHull)
        {
            Polyline boundingProfile = Template.TemplateProfile.BoundingProfile;
            double d0 = boundingProfile[0].DistanceTo(boundingProfile[1]);
            double d1 = boundingProfile[1].DistanceTo(boundingProfile[2]);
            double percent = 0.4;
            // The tolerance is 40% of the bounding box's shorter side; a 40 by 12 box gives 4.8.
            double tol = (d0 < d1 ? d0 : d1) * percent;

            Point3d ptOnConvexHull = Point3d.Unset;
            foreach (Point3d point in boundingProfile)
            {
                ptOnConvexHull = convexHull.ClosestPoint(point);
                if (point.DistanceTo(ptOnConvexHull) < tol)
                {
                    IsEdgeBuilding = true;
                    break;
                }
                // Marks the block as an edge block when any corner lies within the tolerance of
                // the given convex hull or of Bound; ClosestPoint with a maximum distance returns
                // false beyond it. Without a close corner, IsEdgeBuilding ends false and the block
                // does not move.
                IsEdgeBuilding = Bound.ClosestPoint(point, out double t, tol);
                if (IsEdgeBuilding)
                {
                    break;
                }
            }

            if (IsEdgeBuilding)
            {
                OutwardPushToBound();
            }
        }

        /// <summary>
        /// Inside Bound and more than 1 away from it: the block snaps onto the bound. Inside and
        /// within 1: it is left alone. Any vertex outside: it is pushed back in.
        /// </summary>
        private void FixToBound()
        {
            var offsetTol = 1;
            if (InsideBound())
            {
                var dist = InsideBoundDistance();
                if (dist > offsetTol)
                {
                    InnerPushToBound();
                }
            }
            else
            {
                OutwardPushToBound();
            }
        }

        private bool InsideBound()
        {
            // True when no vertex of the template's real outline is outside Bound; points on the
            // boundary count as inside.
            bool isInside = true;
            foreach (Point3d point in Template.TemplateProfile.RealProfile)
            {
                if (Bound.Contains(point, Plane.WorldXY, 0.001) == PointContainment.Outside)
                {
                    isInside = false;
                    break;
                }
            }

            return isInside;
        }

        private double InsideBoundDistance()
        {
            // Shortest distance between Bound and the outline, or 0 when ClosestPoints fails.
            var dist = 0.0;
            var plCrv = Template.TemplateProfile.RealProfile.ToNurbsCurve();
            if (Bound.ClosestPoints(plCrv, out Point3d pt0, out Point3d pt1))
            {
                dist = pt0.DistanceTo(pt1);
            }
            return dist;
        }

        /// <summary>
        /// Finds the bounding-box corner nearest to Bound, records its index in AnchorIndex, and
        /// moves the block by the corner-to-bound vector so that corner lands on Bound.
        /// </summary>
        private void InnerPushToBound()
        {
            Polyline bbxPl = Template.TemplateProfile.BoundingProfile;
            Point3d closetPt = Point3d.Unset;
            double dist = Double.MaxValue;
            Vector3d vector = Vector3d.Unset;

            for (int i = 0; i < bbxPl.Count; ++i)
            {
                Point3d pt = bbxPl[i];

                Bound.ClosestPoint(pt, out double t);
                closetPt = Bound.PointAt(t);

                double len = pt.DistanceTo(closetPt);
                if (len < dist)
                {
                    dist = len;
                    vector = closetPt - pt;
                    AnchorIndex = i;
                }
            }

            // An empty box leaves the vector Unset; zero keeps the new plane valid.
            if (vector == Vector3d.Unset)
            {
                vector = Vector3d.Zero;
            }


            Plane newPlane = new Plane(Position.Origin + vector, Position.XAxis, Position.YAxis);
            BuildingTransform(newPlane, false);
        }

        /// <summary>
        /// 移动回图内
        /// </summary>
        private void OutwardPushToBound()
        {
            // Moves the block once so the average of its outside bounding-box corners lands on
            // Bound, then runs RealProfileMoveInward for the outline-based correction. With no
            // corner outside, it goes straight to that loop.
            Polyline bbxPl = Template.TemplateProfile.BoundingProfile;
            Point3d sum = Point3d.Origin;
            List<Point3d> outPts = new List<Point3d>();

            foreach (Point3d pt in bbxPl)
            {
                if (Bound.Contains(pt, Plane.WorldXY, 0.001) == PointContainment.Outside)
                {
                    outPts.Add(pt);
                    sum += pt;
                }
            }
            if (outPts.Count > 0)
            {
                Point3d average = sum / outPts.Count;

                MoveBasedOnClosestPointOnBound(average);

                RealProfileMoveInward();
                return;
            }

            RealProfileMoveInward();
        }

        /// <summary>
        /// Repeats two steps: average the outline vertices outside Bound, then move by the vector
        /// to the bound. It stops when none is outside or after 101 passes, whichever comes first;
        /// the cap also ends it when the outline cannot get fully inside.
        /// </summary>
        private void RealProfileMoveInward()
        {
            bool isOver = true;

            int restrictCount = 0;
            int maxShift = 100;

            while (isOver)
            {
                if (restrictCount > maxShift)
                {
                    break;
                }

                isOver = OutsidePointAverage(out Point3d outsidePts);
                if (isOver)
                {
                    MoveBasedOnClosestPointOnBound(outsidePts);
                }
                restrictCount++;
            }
        }

        /// <summary>
        /// A point outside is moved onto its closest bound point, and a point inside is moved
        /// further in, away from the bound. When the point sits on Bound (move shorter than 0.001),
        /// the block moves one unit toward Bound's area centroid instead, so the push loop still
        /// makes progress.
        /// </summary>
        private void MoveBasedOnClosestPointOnBound(Point3d startingPoint)
        {
            Bound.ClosestPoint(startingPoint, out double t);
            Point3d boundClosePt = Bound.PointAt(t);

            Vector3d vec = Vector3d.Unset;

            if (Bound.Contains(startingPoint, Plane.WorldXY, 0.001) == PointContainment.Inside)
            {
                vec = (startingPoint - boundClosePt);
            }
            else
            {
                vec = (boundClosePt - startingPoint);
            }
            if (vec.Length < 0.001)
            {
                boundClosePt = AreaMassProperties.Compute(Bound).Centroid;
                vec = boundClosePt - startingPoint;
                vec /= vec.Length;
            }
            Plane moveOutPlane = new Plane(Position.Origin + vec, Position.XAxis, Position.YAxis);
            BuildingTransform(moveOutPlane, false);
        }

        /// <summary>
        /// Averages the template outline vertices that lie outside Bound; returns false with Origin
        /// when none is outside.
        /// </summary>
        private bool OutsidePointAverage(out Point3d averagePoint)
        {
            averagePoint = Point3d.Origin;
            int outCount = 0;
            var isOver = false;


            foreach (Point3d pt in Template.TemplateProfile.RealProfile)
            {
                if (Bound.Contains(pt, Plane.WorldXY, 0.001) == PointContainment.Outside)
                {
                    outCount++;
                    averagePoint = averagePoint + pt;
                }
            }

            if (outCount > 0)
            {
                averagePoint = averagePoint / outCount;
                isOver = true;
            }
            return isOver;
        }

        #endregion

        #region 弃用方向判定
        /// <summary>
        /// Trial-moves a copy of this block along the part of vector tangent to Bound at the anchor
        /// corner. If the copy leaves Bound, the copy is moved by a NextStep move plus a back
        /// vector, or its near corners are slid onto Bound. If the copy stays inside, this block
        /// adopts the trial plane through TransformPlane, which changes only Position, Transform
        /// and RotateAngle.
        /// </summary>
        private Vector3d AnchorVector(Vector3d vector)
        {
            var returnVector = Vector3d.Unset;

            Point3d anchorPoint = Template.TemplateProfile.BoundingProfile[AnchorIndex];
            // 1.找到该点位置的移动方向（切线或法线）
            Bound.ClosestPoint(anchorPoint, out double paramT);
            Vector3d tanAtAnchor = Bound.TangentAt(paramT);
            Vector3d projVecAnchor = ProjectVector(vector, tanAtAnchor);

            // 2.试走一步，计算是否出界
            Building instance = new Building(this);
            // The copy moves by projVecAnchor×Step, the same step length a regular Move uses.
            Plane tempPlane = new Plane(Position.Origin + projVecAnchor * Step, Position.XAxis, Position.YAxis);
            instance.BuildingTransform(tempPlane, false);

            // 3.出界：则寻求解决方案
            if (instance.CheckConfWithBound(out Point3d pt_out))
            {
                // 3.1.找到最近点的后退距离
                Vector3d backVec = instance.BackVector(projVecAnchor);

                // 3.2.计算融合后合矢量
                Vector3d newVec = Vector3d.Zero;
                if (backVec != Vector3d.Unset)
                {
                    newVec = projVecAnchor * NextStep + backVec;
                }

                // 3.3.若合矢量为零，采用贴边策略
                if (newVec.Length == 0)
                {
                    tempPlane = Position;
                    instance.BuildingTransform(tempPlane, false);

                    var segmentBboxPts = instance.SortBbxPointsToBoundDistance(instance.Template.TemplateProfile.BoundingProfile);
                    var bbxPts = segmentBboxPts.Item1;
                    var pts_TValues = segmentBboxPts.Item2;
                    var pts_idx = segmentBboxPts.Item3;

                    // Corners are visited nearest-first; the anchor corner and corners more than 5
                    // from Bound are skipped.
                    for (int j = 0; j < pts_idx.Count; ++j)
                    {
                        if (pts_idx[j] != AnchorIndex)
                        {
                            Point3d anchorPts = bbxPts[j];
                            double anchorT = pts_TValues[j];
                            Vector3d anchorVec = anchorPts - Bound.PointAt(anchorT);
                            if (anchorVec.Length > 5)
                            {
                                continue;
                            }
                            tempPlane = new Plane(instance.Position.Origin + anchorVec,
                                instance.Position.XAxis, instance.Position.YAxis);
                            instance.BuildingTransform(tempPlane, false);

                            tanAtAnchor = Bound.TangentAt(anchorT);
                            projVecAnchor = ProjectVector(vector, tanAtAnchor);
                            tempPlane = new Plane(instance.Position.Origin + projVecAnchor * NextStep,
                                instance.Position.XAxis, instance.Position.YAxis);
                            instance.BuildingTransform(tempPlane, false);
                            instance.CheckConfWithBound(out Point3d _);
                        }

                    }

                }
                // 3.3.2.否则采用梯度方向
                else
                {
                    tempPlane = new Plane(Position.Origin + newVec,
                               Position.XAxis, Position.YAxis);
                    instance.BuildingTransform(tempPlane, false);
                }

            }
            else
            {
                TransformPlane(tempPlane);
            }

            return returnVector;
        }

        /// <summary>
        /// For each bounding-box corner outside Bound, casts a line from it along −curVector and
        /// takes its first crossing with Bound. The result is a vector from such a corner to its
        /// crossing, or Unset when no corner is outside.
        /// </summary>
        private Vector3d BackVector(Vector3d curVector)
        {
            Polyline bbxPl = Template.TemplateProfile.BoundingProfile;

            Vector3d vec = Vector3d.Unset;
            double distMax = 0;

            foreach (Point3d pt in bbxPl)
            {
                if (Bound.Contains(pt, Plane.WorldXY, 0.001) == PointContainment.Outside)
                {
                    Line ln = new Line(pt, -curVector, Double.MaxValue);
                    Point3d newPoint = Point3d.Unset;
                    CurveIntersections intersections = Intersection.CurveCurve(Bound, ln.ToNurbsCurve(), RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                    if (intersections.Count > 0)
                    {
                        newPoint = intersections[0].PointA;
                    }
                    if (newPoint.DistanceTo(pt) > distMax)
                    {
                        vec = newPoint - pt;
                    }
                }
            }

            return vec;
        }

        /// <summary>
        /// Returns the bounding-box corner nearest to Bound, its index, the matching point on Bound
        /// and its curve parameter, and stores the index in AnchorIndex. An empty polyline gives
        /// Unset points, index 0 and parameter 0.
        /// </summary>
        private (Point3d outPt, int anchorIdx, Point3d boundPt, double boundT)
            ClosestPointOnBound(Polyline buildingBbx)
        {
            Point3d outPt = Point3d.Unset;

            Point3d closetPt = Point3d.Unset;

            double affectiveBoundT = 0;

            int closetIdx = 0;

            double minDist = Double.MaxValue;

            for (int i = 0; i < buildingBbx.Count; ++i)
            {
                Point3d pt = buildingBbx[i];

                Bound.ClosestPoint(pt, out double t);
                Point3d testPoint = Bound.PointAt(t);

                double distance = pt.DistanceTo(testPoint);

                if (distance < minDist)
                {
                    minDist = distance;
                    closetPt = new Point3d(testPoint);
                    outPt = new Point3d(pt);
                    affectiveBoundT = t;
                    closetIdx = i;
                }
            }

            AnchorIndex = closetIdx;
            return (outPt, closetIdx, closetPt, affectiveBoundT);
        }

        private (List<Point3d> sortedPts, List<double> tParams, List<int> cornerIndices)
            SortBbxPointsToBoundDistance(Polyline buildingBbx)
        {
            // Pairs each corner with its closest-point parameter on Bound and its index, then
            // sorts by distance to Bound, nearest first. The three returned lists share that
            // order; a closed box lists its first corner twice, once as index 0 and once as the
            // last index.
            var pts_tvalue_idx = buildingBbx.Select((p, index) =>
                               new IndexedBoundPoint<Point3d, double, int>(p, ClosestPointTOnCurve(p), index))
                               .ToList()
                               .OrderBy(x => x.point.DistanceTo(Bound.PointAt(x.T)))
                               .ToList();
            var sortedPt = new List<Point3d>();
            var TofClosestPts = new List<double>();
            var pt_idx = new List<int>();
            foreach (var item in pts_tvalue_idx)
            {
                sortedPt.Add(item.point);
                TofClosestPts.Add(item.T);
                pt_idx.Add(item.Index);
            }

            return (sortedPt, TofClosestPts, pt_idx);
        }

        private double ClosestPointTOnCurve(Point3d testPoint)
        {
            // The bool result of ClosestPoint is not checked, so t is whatever the call leaves
            // when it fails.
            Bound.ClosestPoint(testPoint, out double t);
            return t;
        }

        private Vector3d ProjectVector(Vector3d v1, Vector3d v2)
        {
            // Projection of v1 onto v2: (v1·v2/|v2|²)·v2. Example: v1 (3,4,0) onto v2 (2,0,0)
            // gives 6/4 = 1.5, so the result is (3,0,0). A zero v2 makes the factor NaN or
            // infinite.
            double scallar = v1 * v2 / (v2.SquareLength);
            return v2 * scallar;
        }
        #endregion

        #region 建筑变换函数
        /// <summary>
        /// Central placement change. TransformPlane stores the old-to-new delta in Transform and
        /// adopts the plane. afterInitialize true runs Reset, which re-seats the template, applies
        /// the delta to Volume and the clearances and rechecks the fire-strip side; false only
        /// re-seats the template, for use before those objects exist. isEnded true then recomputes
        /// layer lines, display breps and validity.
        /// </summary>
        public void BuildingTransform(Plane plane, bool isEnded = true, bool afterInitialize = true)
        {
            TransformPlane(plane);
            if (afterInitialize)
            {
                Reset();
            }
            else
            {
                ResetTemplate();
            }
            if (isEnded)
            {
                SetOutput();
            }
        }
        /// <summary>
        /// 设置基于锚点的旋转角度，以角度制输入
        /// </summary>
        /// <param name="angle"></param>
        public Transform SetRotation(double angle)
        {
            // Sets an absolute heading, not an increment: a horizontal plane at the current origin
            // is rotated by angle degrees about Z and adopted through BuildingTransform with full
            // output. The returned transform maps the old plane to the new one and can be applied
            // to other geometry tied to the block. Example: 90 degrees becomes π/2 radians.
            Point3d origin = Position.Origin;
            double rad = angle * Math.PI / 180;
            Plane plane = new Plane(origin, Vector3d.ZAxis);
            plane.Rotate(rad, Vector3d.ZAxis);

            Transform transform = Transform.PlaneToPlane(Position, plane);

            //更新建筑
            BuildingTransform(plane);
            return transform;
        }
        /// <summary>
        /// 重置所有
        /// </summary>
        private void Reset()
        {
            // The template is re-seated first, volume and clearances get the same delta, and
            // CheckFlip runs last because it may mirror the fire strip that was just moved.
            ResetTemplate();
            ResetVolume();
            ResetClearance();
            CheckFlip();
        }

        /// <summary>
        /// 重置模板
        /// </summary>
        private void ResetTemplate()
        {
            //模板变形
            Template.SetBuildingBasePlane(Position);
        }

        /// <summary>
        /// 重置体量
        /// </summary>
        private void ResetVolume()
        {
            // Incremental: the delta is applied to Volume as it stands, so Volume must already sit
            // at the previous Position.
            Volume.Transform(Transform);
        }

        /// <summary>
        /// 重置间距线
        /// </summary>
        private void ResetClearance()
        {
            // Every clearance curve gets the same delta; only highrise blocks have a fire strip to
            // move.
            HighriseClearance.Transform(Transform);
            MultistoryClearance.Transform(Transform);
            if (FireClimbingClearance != null)
            {
                FireClimbingClearance.Transform(Transform);
            }
        }

        private void TransformPlane(Plane plane)
        {
            // Transform is computed before Position is replaced, because it maps from the old
            // plane.
            Transform = Transform.PlaneToPlane(Position, plane);
            Position = plane;
            CalculateRotateAngle();
        }

        /// <summary>
        /// 根据定位平面计算旋转角度（角度制）
        /// </summary>
        private void CalculateRotateAngle()
        {
            // Signed angle from world X to the plane's X axis, in degrees; the sign of the cross
            // product's Z tells counterclockwise from clockwise. Example: an X axis of (0,1,0)
            // gives +90 and (0,−1,0) gives −90.
            Vector3d xAxis = Position.XAxis;
            double angle = Vector3d.VectorAngle(Vector3d.XAxis, xAxis) * 180 / Math.PI;
            if (Vector3d.CrossProduct(Vector3d.XAxis, xAxis).Z < 0)
            {
                angle = -angle;
            }
            // Convert.ToInt32 rounds to the nearest integer with halves going to even, so 45.5
            // becomes 46 and 44.5 becomes 44.
            RotateAngle = Convert.ToInt32(angle);
        }
        #endregion

        #region 建筑输出
        public void SetOutput()
        {
            // Recomputes what is displayed, then CheckValidation, which also rebuilds the sunlight
            // samples.
            CalLayerLines();
            GetDisplayBreps();
            CheckValidation();
        }
        /// <summary>
        /// 计算图层线信息
        /// </summary>
        private void CalLayerLines()
        {
            // One copy of each prototype outline per level, lifted to that level's floor
            // elevation. The first sits at SiteHeight+InOutHeight+StiltHeight, and each later one
            // is higher by the previous level's Height. Example with a base of 0.45 and 3.0
            // levels: 0.45, 3.45, 6.45. Prototypes without a real outline are skipped.
            var lines = new List<Curve>();
            foreach (var i in Template.BuildingPrototypes)
            {
                if (i.BuildingProfile.RealProfile != null)
                {
                    NurbsCurve baseProfile = i.BuildingProfile.RealProfile.Duplicate().ToNurbsCurve();
                    HeightData heightData = i.HeightData;
                    double height = heightData.SiteHeight + heightData.InOutHeight + heightData.StiltHeight;

                    foreach (BuildingLevel item in i.Levels)
                    {
                        Curve line = (Curve)baseProfile.Duplicate();
                        line.Translate(new Vector3d(0, 0, height));
                        lines.Add(line);
                        height += item.Height;
                    }
                }
            }

            LayerLines = lines;
        }

        private void GetDisplayBreps()
        {
            // Only BuildingRealBreps is rebuilt; UnitRealBreps is not set here.
            GetBuildingRealBreps();
        }

        /// <summary>
        /// 计算可激活显示的单体建筑体量实体
        /// </summary>
        private void GetBuildingRealBreps()
        {
            // For each prototype, builds planar faces from its outline and airshaft outlines at
            // SiteHeight+InOutHeight+StiltHeight, so nested airshafts become holes. Each face is
            // then extruded up by ArchHeight−(InOutHeight+StiltHeight), which puts the top at
            // SiteHeight+ArchHeight. Example: ArchHeight 30 with InOutHeight 0.45 and StiltHeight
            // 0 extrudes 29.55. A failed extrusion throws.
            BuildingRealBreps = new List<Brep>();
            foreach (BuildingPrototype i in Template.BuildingPrototypes)
            {
                if (i.BuildingProfile.RealProfile != null)
                {
                    List<Curve> curvesForSurface = new List<Curve>();
                    HeightData heightData = i.HeightData;
                    double totalHeight = heightData.SiteHeight + heightData.InOutHeight + heightData.StiltHeight;

                    foreach (AutoPlanning.Bound.Airshaft airshaft in i.BuildingProfile.AirShafts)
                    {
                        NurbsCurve curve = airshaft.Profile.ToNurbsCurve();
                        curve.Translate(new Vector3d(0, 0, totalHeight));
                        curvesForSurface.Add(curve);
                    }
                    NurbsCurve baseProfile = i.BuildingProfile.RealProfile.ToNurbsCurve();
                    baseProfile.Translate(new Vector3d(0, 0, totalHeight));
                    curvesForSurface.Add(baseProfile);


                    Brep[] surfaces = Brep.CreatePlanarBreps(curvesForSurface, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

                    var massH = heightData.ArchHeight - (heightData.InOutHeight + heightData.StiltHeight);
                    foreach (Brep surface in surfaces)
                    {
                        Line extrudeLine = new Line(i.BuildingProfile.Plane.Origin, Vector3d.ZAxis, massH);
                        NurbsCurve extrudeCurve = extrudeLine.ToNurbsCurve();
                        BrepFace surfaceFace = surface.Faces[0];
                        Brep massing = surfaceFace.CreateExtrusion(extrudeCurve, true);
                        if (massing == null)
                        {
                            throw new InvalidOperationException("Building Display Error.");
                        }

                        BuildingRealBreps.Add(massing);
                    }
                }

            }
        }
        #endregion

        #region 建筑查验
        /// <summary>
        /// 建筑查验：间距、红线、障碍物、日照
        /// </summary>
        public void CheckValidation()
        {
            // IsValid starts true and each check can only clear it. All four checks run even after
            // a failure, so every conflict flag is refreshed.
            IsValid = true;

            CheckBuildingValidation();
            CheckBoundValidation();
            CheckObstacleValidation();
            CheckLightValidation();
        }
        private bool CheckBuildingValidation()
        {
            // Cleared first, so it ends true only when a conflict was found. The loop stops at the
            // first neighbour that conflicts in either direction and marks both blocks invalid.
            IsConfWithBuilding = false;
            foreach (Building other in Neighbors)
            {
                if (CheckConfWithBuilding(other))
                {
                    IsValid = false;
                    other.IsValid = false;
                    return false;
                }

                if (other.CheckConfWithBuilding(this))
                {
                    IsValid = false;
                    other.IsValid = false;
                    return false;
                }
            }

            return true;
        }
        private bool CheckBoundValidation()
        {
            // This call also refreshes IsConfWithBound.
            if (CheckConfWithBound(out Point3d _))
            {
                IsValid = false;
                return false;
            }

            return true;
        }
        private bool CheckObstacleValidation()
        {
            // With no obstacles, IsConfWithObstacle is left as it was.
            if (MySiteManager.Instance.ObstacleList.Count != 0)
            {
                if (CheckConfWithObstacle(out Guid? id))
                {
                    IsValid = false;
                    return false;
                }
            }

            return true;
        }
        private bool CheckLightValidation()
        {
            InitLightSamples();
            AnalyzeLight();
            // Any failing sample makes the block invalid. With no samples the ratio is 0/0, which
            // is NaN, and NaN > 0 is false, so such a block passes.
            if ((double)LightStatus[0] / LightStatus[1] > (0))
            {
                IsValid = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 采用日照算法计算现状日照达标程序。（非临时调用）
        /// </summary>
        private void AnalyzeLight()
        {
            // Runs only when the block has neighbours; otherwise the failing count stays 0. Each
            // sample is scored by the longest unbroken run of clear sun vectors, or by their
            // total, as SunlightManager.IsContinuous selects. isBreak takes the value of a level's
            // last sample, and true ends the scan of further levels.
            if (Neighbors.Count > 0)
            {
                List<Vector3d> lights = SunlightManager.Instance.SunLightList;

                for (int i = 0; i < LightSamples.Count; i++)
                {
                    bool isBreak = true;

                    for (int j = 0; j < LightSamples[i].Count; j++)
                    {
                        Point3d pt = LightSamples[i][j];

                        if (SunlightManager.Instance.IsContinuous)
                        {
                            isBreak = SunlightTimeContinuousCalculation(pt, lights);
                        }
                        else
                        {
                            isBreak = SunlightTimeAggregationCalculation(pt, lights);
                        }
                    }

                    if (isBreak)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 连续日照时间
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="lights"></param>
        /// <returns></returns>
        private bool SunlightTimeContinuousCalculation(Point3d pt, List<Vector3d> lights)
        {
            // Counts the longest run of consecutive sun vectors with a clear view and fails when
            // it is below twice StandardHours. Example with StandardHours 2: clear, clear,
            // blocked, clear, clear, clear has a longest run of 3, below 4, so LightStatus[0]
            // rises and false is returned.
            bool isBreak = true;

            int maxHour = 0;
            int eachHour = 0;

            for (int k = 0; k < lights.Count; k++)
            {
                Vector3d light = lights[k];
                if (IsValidLight(pt, light))
                {
                    eachHour += 1;
                    if (eachHour > maxHour)
                    {
                        maxHour = eachHour;
                    }
                }
                else
                {
                    eachHour = 0;
                }
            }

            if (maxHour < SunlightManager.Instance.StandardHours * 2)
            {
                LightStatus[0] += 1;
                isBreak = false;
            }
            return isBreak;
        }

        /// <summary>
        /// 累计日照时间
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="lights"></param>
        /// <returns></returns>
        private bool SunlightTimeAggregationCalculation(Point3d pt, List<Vector3d> lights)
        {
            // Counts every clear sun vector regardless of order; the example sequence from the
            // continuous rule totals 5 and passes the threshold of 4.
            bool isBreak = true;

            int totalHour = 0;

            for (int k = 0; k < lights.Count; k++)
            {
                Vector3d light = lights[k];
                if (IsValidLight(pt, light))
                {
                    totalHour += 1;
                }
            }

            if (totalHour < SunlightManager.Instance.StandardHours * 2)
            {
                LightStatus[0] += 1;
                isBreak = false;
            }
            return isBreak;
        }

        /// <summary>
        /// 检测光线
        /// </summary>
        /// <param name="p">起始点</param>
        /// <param name="l">光线方向</param>
        /// <returns></returns>
        private bool IsValidLight(Point3d p, Vector3d l)
        {
            // Only neighbours whose origin Y is at most this block's can block light, together
            // with every Brep in ResiBuildingList and OtherBuildingList. The first blocking Brep
            // ends the test.
            foreach (Building other in Neighbors)
            {
                if (other.Position.OriginY <= this.Position.OriginY)
                {
                    Brep volume = other.Volume;
                    if (!IsValidLightWithBrep(p, l, volume))
                    {
                        return false;
                    }
                }
            }

            var buildings = new List<ReferencedBrep>();

            buildings.AddRange(MySiteManager.Instance.ResiBuildingList);
            buildings.AddRange(MySiteManager.Instance.OtherBuildingList);

            foreach (ReferencedBrep i in buildings)
            {
                Brep item = i.Brep;
                if (!IsValidLightWithBrep(p, l, item))
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsValidLightWithBrep(Point3d p, Vector3d l, Brep brep)
        {
            // The ray runs from the sample point opposite to l, and any hit on the Brep counts
            // that sun vector as blocked.
            var ray = new Ray3d(p, -l);
            var bgList = new List<Brep> { brep };
            Point3d[] hitPoint = Intersection.RayShoot(ray, bgList, 1);
            if (hitPoint.Length != 0)
            {
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// 获取与另一建筑之间的尺寸标注，超过最大距离时为空
        /// </summary>
        /// <param name="building"></param>
        /// <param name="maxDistance"></param>
        /// <returns></returns>
        public LinearDimension GetlinearDimension(Building building, double maxDistance)
        {
            // Measures the gap line between the two real outlines. Returns null when either
            // outline is null or the gap exceeds maxDistance; otherwise returns a dimension along
            // that line, with 1 passed as AddLinearDimension's second argument.
            LinearDimension dimension = null;
            Polyline profile = Profile.RealProfile;
            Polyline otherProfile = building.Profile.RealProfile;
            if (profile != null && otherProfile != null)
            {
                Line distLine = MyToolkit.Geometry_2D.CheckDistanceLine(profile.ToPolylineCurve(), otherProfile.ToPolylineCurve());
                if (distLine.Length <= maxDistance)
                {
                    dimension = MyToolkit.Geometry_2D.AddLinearDimension(distLine, 1);
                }
            }
            return dimension;
        }

        /// <summary>
        /// 在 Rhino 中临时绘制建筑轮廓
        /// </summary>
        /// <returns></returns>
        public Guid TempDrawInRhino()
        {
            // Adds the template outline as an object in the active document and returns its ID;
            // the object stays in the document until something deletes it by that ID.
            return RhinoDoc.ActiveDoc.Objects.AddCurve(Template.TemplateProfile.RealProfile.ToNurbsCurve());
        }

        /// <summary>
        /// 替换属性
        /// </summary>
        /// <param name="building"></param>
        /// <param name="id"></param>
        public void ReplaceBuildingData(Building building, string id)
        {
            // Takes another block's template, flags, clearances and counters but keeps this
            // block's place. The current plane is saved, everything is copied at the other's
            // Position with Transform set to identity, and BuildingTransform then moves template,
            // volume and clearances back to the saved plane and runs SetOutput. Neighbors is
            // emptied, so that SetOutput finds no neighbour conflicts.
            var recordPlane = new Plane(Position);

            Template = new BuildingTemplate(building.Template, true);
            Profile = Template.TemplateProfile;
            Position = building.Position;
            ID = id;
            IsConfWithBound = building.IsConfWithBound;
            IsConfWithBuilding = building.IsConfWithBuilding;
            IsConfWithObstacle = building.IsConfWithObstacle;
            IsEdgeBuilding = building.IsEdgeBuilding;
            HighriseClearance = building.HighriseClearance.DuplicateCurve();
            MultistoryClearance = building.MultistoryClearance.DuplicateCurve();
            IsFlippedFireClb = building.IsFlippedFireClb;
            if (building.FireClimbingClearance != null)
            {
                FireClimbingClearance = building.FireClimbingClearance.Duplicate();
            }
            else
            {
                FireClimbingClearance = null;
            }
            Neighbors = new List<Building>();
            LightStatus = new List<int>();
            foreach (int status in building.LightStatus)
            {
                LightStatus.Add(status);
            }
            LightSamples = new List<List<Point3d>>();
            Velocity = Vector3d.Zero;
            Transform = Transform.Identity;
            InitHeight();
            InitVolume();
            CalLayerLines();
            GetDisplayBreps();
            IsValid = building.IsValid;

            BuildingTransform(recordPlane);


        }
    }
    /// <summary>
    /// A point with its parameter on the bound and its index among the corners.
    /// </summary>
    public class IndexedBoundPoint<T1, T2, T3>
    {
        /// <summary>
        /// Plain public fields; Index keeps the corner's position in the source polyline after
        /// sorting.
        /// </summary>
        public T1 point;
        public T2 T;
        public T3 Index;

        /// <summary>
        /// Stores the three values as given.
        /// </summary>
        public IndexedBoundPoint(T1 point, T2 t, T3 index)
        {
            this.point = point;
            this.T = t;
            this.Index = index;
        }
    }
}
