/*
 * Stores a building outline as a start offset plus a chain of edge vectors measured on the axes of
 * Plane, so that DrawRealProfile can rebuild the same shape wherever Plane is moved or rotated;
 * the axis-aligned bounding rectangle is kept the same way. SetProfile must come first: it keeps
 * the raw outline, builds the bounding box, Plane, offsets and edge vectors, then draws both
 * outlines and measures Length and Depth. SetBaseBuildingPlane and the SetBuildingProfilePlane
 * overloads change Plane and call DrawProfile, which redraws and passes the new plane on to
 * airshafts, sun bounds and main facade bounds. Mirror flips the X component of every local
 * vector, and SplitMainFacade walks RealProfile to append main facade control bounds and their
 * vertex index arrays.
 */
using AutoPlanning.Bound;
using MyToolkit;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoPlanning
{
    public class BuildingProfile
    {
        /// <summary>
        /// Every offset and edge vector is read as components along this plane's axes, so a new
        /// Plane moves and rotates every drawn outline at once.
        /// </summary>
        public Plane Plane { get; set;} = new Plane(Point3d.Origin, Vector3d.ZAxis);
        /// <summary>
        /// The outline exactly as passed to SetProfile, in world coordinates; it is read only to
        /// derive the bounding box and the edge vectors.
        /// </summary>
        Polyline tempProfile;
        /// <summary>
        /// Length and Depth keep these defaults only until SetProfile overwrites them with the
        /// bounding box extents.
        /// </summary>
        public double Length { set; get; } = 40;
        public double Depth { set; get; } = 13;
        public Polyline BoundingProfile { get; set; }
        /// <summary>
        /// Set in SetBoundingProfileVectors and read by CalLength and CalDepth, so those two must
        /// run after it.
        /// </summary>
        BoundingBox BoundingBox;
        /// <summary>
        /// Four edge vectors of the bounding rectangle, replayed from BoundingProfileOffsetVector
        /// by DrawBoundingProfile.
        /// </summary>
        public List<Vector3d> BoundingProfileVectors { get; private set; }
        public Vector3d BoundingProfileOffsetVector { get; private set; }
        public Polyline RealProfile { get; private set; }
        public List<Vector3d> ProfileVectors { get; private set; }
        /// <summary>
        /// Offset from Plane.Origin to the first outline vertex, read as components on Plane's
        /// axes.
        /// </summary>
        public Vector3d BaseOffsetVector { get; private set; }
        public List<MyToolkit.MyLine> Segments { get; private set; }

        /// <summary>
        /// Plane is derived from this plane plus BuildingBaseOffsetVector, whose components are
        /// taken along this plane's axes.
        /// </summary>
        public Plane BaseBuildingPlane { get; private set; }
        public Vector3d BuildingBaseOffsetVector { get; private set; } = Vector3d.Zero;
        public List<Airshaft> AirShafts { get; private set; } = new List<Airshaft>();
        public List<HalfAreaBound> HalfAreaBounds { get; private set; } = new List<HalfAreaBound>();
        public List<ZeroAreaBound> ZeroAreaBounds { get; private set; } = new List<ZeroAreaBound>();
        public List<SunCalBound> SunCalBounds { get; private set; } = new List<SunCalBound>();
        public List<MainFacadeBound> MainFacadeBounds { get; private set; } = new List<MainFacadeBound>();
        public List<MainFacadeControlBound> MainFacadeControlBounds { get; private set; } = new List<MainFacadeControlBound>();

        //主立面的，后期不改了
        public List<int[]> MainFacadeControlPtIdxs { get; private set; } = new List<int[]>();

        public BuildingProfile()
        {

        }
        /// <summary>
        /// Copies each vector and each bound through its own copy constructor, then draws
        /// RealProfile and BoundingProfile anew from the copied vectors in the copied Plane.
        /// </summary>
        public BuildingProfile(BuildingProfile buildingProfile) {
            this.Plane = new Plane(buildingProfile.Plane);
            this.BaseBuildingPlane= new Plane(buildingProfile.BaseBuildingPlane);
            tempProfile = new Polyline(buildingProfile.tempProfile);
            BoundingProfileOffsetVector= new Vector3d(buildingProfile.BoundingProfileOffsetVector);
            BaseOffsetVector = new Vector3d(buildingProfile.BaseOffsetVector);
            BuildingBaseOffsetVector = new Vector3d(buildingProfile.BuildingBaseOffsetVector);
            BoundingProfileVectors=new List<Vector3d>();
            foreach(var v in buildingProfile.BoundingProfileVectors)
            {
                this.BoundingProfileVectors.Add(new Vector3d(v));
            }
            this.AirShafts=new List<Airshaft>();
            foreach(var v in buildingProfile.AirShafts)
            {
                this.AirShafts.Add(new Airshaft(v));
            }
            foreach(HalfAreaBound halfAreaBound in buildingProfile.HalfAreaBounds)
            {
                this.HalfAreaBounds.Add(new HalfAreaBound(halfAreaBound));
            }

            foreach (ZeroAreaBound zeroAreaBound in buildingProfile.ZeroAreaBounds)
            {
                this.ZeroAreaBounds.Add(new ZeroAreaBound(zeroAreaBound));
            }

            foreach(var v in buildingProfile.SunCalBounds)
            {
                this.SunCalBounds.Add(new SunCalBound(v));
            }
            foreach (MainFacadeBound mainFacadeBound in buildingProfile.MainFacadeBounds)
            {
                this.MainFacadeBounds.Add(new MainFacadeBound(mainFacadeBound));
            }
            this.ProfileVectors = new List<Vector3d>();
            foreach(var v in buildingProfile.ProfileVectors)
            {
                this.ProfileVectors.Add(new Vector3d(v));
            }
            foreach (var mainFacadeBound in buildingProfile.MainFacadeControlBounds)
            {
                this.MainFacadeControlBounds.Add(new MainFacadeControlBound(mainFacadeBound));
            }
            foreach(var v in buildingProfile.MainFacadeControlPtIdxs)
            {
                this.MainFacadeControlPtIdxs.Add(v);
            }
            
            // Length and Depth are copied rather than recomputed, since the copy never rebuilds a
            // bounding box.
            this.Length = buildingProfile.Length;
            this.Depth = buildingProfile.Depth;
            this.DrawRealProfile();
            this.DrawBoundingProfile();
        }

        public void SetBuildingBaseOffsetVector(Vector3d vector)
        {
            this.BuildingBaseOffsetVector = new Vector3d(vector);
        }

        public void SetBuildingProfilePlane()
        {
            // Example: base origin (10,0,0), XAxis (0,1,0), YAxis (-1,0,0) and offset (2,3,0) give
            // 2*(0,1,0)+3*(-1,0,0) = (-3,2,0), so the new origin is (7,2,0).
            var vector = BuildingBaseOffsetVector.X * BaseBuildingPlane.XAxis + this.BuildingBaseOffsetVector.Y * this.BaseBuildingPlane.YAxis + this.BuildingBaseOffsetVector.Z * this.BaseBuildingPlane.ZAxis;
            var point = this.BaseBuildingPlane.Origin + vector;
            // Only the origin moves; the axes stay those of the base plane.
            this.Plane = new Plane(point, this.BaseBuildingPlane.XAxis, this.BaseBuildingPlane.YAxis);
        }

        /// <summary>
        /// Gives Count-1 open segments between consecutive vertices with no wrap-around, and needs
        /// RealProfile to be drawn already.
        /// </summary>
        public List<Line> DrawSegments()
        {
            var list = new List<Line>();
            for(int i = 0; i < this.RealProfile.Count - 1; i++)
            {
                list.Add(new Line(RealProfile[i], RealProfile[i + 1]));
            }
            return list;
        }
        /// <summary>
        /// 修改Building平面
        /// </summary>
        /// <param name="plane"></param>
        public void SetBaseBuildingPlane(Plane plane)
        {
            this.BaseBuildingPlane = new Plane(plane);

            // Plane must be derived before DrawProfile, which reads it to place every outline and
            // hands it to the child bounds.
            SetBuildingProfilePlane();
            DrawProfile();
        }
        /// <summary>
        /// 建筑轮廓以Plane世界平面XY平面为基础
        /// </summary>
        /// <param name="outline"></param>
        /// <param name="buildingPlane"></param>
        /// <param name="baseOffsetVector"></param>
        public void SetProfile(Polyline outline, Plane? buildingPlane = null, Vector3d? baseOffsetVector = null)
        {
            // tempProfile is set first because SetBoundingProfileVectors reads it, and that call
            // sets Plane before the offset below is measured from Plane.Origin.
            this.tempProfile = new Polyline(outline);
            SetBoundingProfileVectors(buildingPlane);
            // Example: an outline starting at (0,0,0) with box centre (20,6.5,0) gives
            // (-20,-6.5,0); the world difference is stored as local components, so the input is
            // reproduced exactly only when Plane's axes are the world axes.
            this.BaseOffsetVector = outline[0] - Plane.Origin;
            if (baseOffsetVector != null)
            {
                this.BaseOffsetVector = new Vector3d(baseOffsetVector.Value);
            }
            SetProfileVectors();
            // Draws RealProfile, measures Length and Depth, and draws the bounding rectangle.
            InitializeOutProfile();
        }

        /// <summary>
        /// This and the Set methods below replace the whole list with copies, so later edits to the
        /// caller's objects do not reach this profile.
        /// </summary>
        public void SetAirshaft(List<Airshaft> airshafts)
        {
            this.AirShafts = new List<Airshaft>();
            foreach (var airshaft in airshafts)
            {
                this.AirShafts.Add(new Airshaft(airshaft));
            }
        }

        public void SetHalfArea(List<HalfAreaBound> halfAreaBounds)
        {
            this.HalfAreaBounds = new List<HalfAreaBound>();
            foreach(var v in halfAreaBounds)
            {
                this.HalfAreaBounds.Add(new HalfAreaBound(v));
            }
        }

        public void SetZeroArea(List<ZeroAreaBound> zeroAreaBounds)
        {
            this.ZeroAreaBounds = new List<ZeroAreaBound>();
            foreach (var v in zeroAreaBounds)
            {
                this.ZeroAreaBounds.Add(new ZeroAreaBound(v));
            }
        }

        public void SetSunCalBound(List<SunCalBound> sunCalBounds)
        {
            this.SunCalBounds = new List<SunCalBound>();
            foreach (var sunCalBound in sunCalBounds)
            {
                this.SunCalBounds.Add(new SunCalBound(sunCalBound));
            }
        }

        public void SetMainFacadeBound(List<MainFacadeBound>mainFacadeBounds)
        {
            this.MainFacadeBounds = new List<MainFacadeBound>();
            foreach(var v in mainFacadeBounds)
            {
                this.MainFacadeBounds.Add(new MainFacadeBound(v));
            }
        }
        /// <summary>
        /// An n-point polyline yields n-1 vectors; a closed square given as 5 points yields 4,
        /// whose sum returns to the start. Z is zeroed so the rebuilt outline stays flat on Plane.
        /// </summary>
        private void SetProfileVectors()
        {
            this.ProfileVectors = new List<Vector3d>();
            for (int i = 0; i < this.tempProfile.Count - 1; i++)
            {
                var vector = this.tempProfile[i + 1] - this.tempProfile[i];
                vector.Z = 0;
                this.ProfileVectors.Add(vector);
            }
        }
        /// <summary>
        /// Needs RealProfile drawn; results are appended to MainFacadeControlBounds and
        /// MainFacadeControlPtIdxs without clearing them, so each call adds new entries.
        /// </summary>
        public void SplitMainFacade()
        {
            foreach(MainFacadeBound mainFacadeBound in this.MainFacadeBounds)
            {
                _SplitSingleFacade(mainFacadeBound);
            }
        }
        private void _SplitSingleFacade(MainFacadeBound mainFacadeBound)
        {
            List<Point3d> realProfilePts = this.RealProfile.ToList();
            List<int> idxs = new List<int>();
            // Each RealProfile edge is intersected with the facade curve at 0.001 tolerance; edges
            // with exactly one point hit are recorded, a single overlap event is ignored, and any
            // edge hit two or more times stops this facade with nothing added.
            for (int i = 0; i < realProfilePts.Count - 1; i++)
            {
                var pt1 = realProfilePts[i];
                var pt2 = realProfilePts[i + 1];
                Line line = new Line(pt1, pt2);
                var lineNurbsCurve = line.ToNurbsCurve();
                var nurisCurve = mainFacadeBound.Profile.ToNurbsCurve();
                var intersectionPts = Intersection.CurveCurve(nurisCurve, lineNurbsCurve, 0.001, 0.001);
                if (intersectionPts.Count == 1 && intersectionPts[0].IsPoint)
                {
                    idxs.Add(i);
                }
                else if (intersectionPts.Count >= 2)
                {
                    return;
                }
            }
            // Needs exactly two crossed edges that are not neighbours. Example: crossed edges 1
            // and 4 on a closed 9-point RealProfile give idx1=2, idx2=4 and pt1Idxs=[2,3,4].
            if (idxs.Count == 2 && Math.Abs(idxs[0] + 1 - idxs[1])!=0)
            {
                var idx1 = idxs[0] + 1;
                var idx2 = idxs[1];
                var pt1Idxs = Enumerable.Range(idx1, idx2 - idx1 + 1).ToArray();//idx1,...,idx2
                var idxsList = new List<int>();
                // Continuing the example: Range(4,5) gives 4..8 and Range(0,3) gives 0..2, so
                // pt2Idxs=[4,5,6,7,8,0,1,2], the other way round the ring; 8 and 0 are the same
                // point when the outline is closed.
                idxsList.AddRange(Enumerable.Range(pt1Idxs[pt1Idxs.Length - 1], realProfilePts.Count - pt1Idxs[pt1Idxs.Length - 1]));
                idxsList.AddRange(Enumerable.Range(0, pt1Idxs[0] + 1));
                var pt2Idxs = idxsList.ToArray();//idx2,...,realProfile,0..idx1
                //这下面认为第一种情况就是控制高度，第二种情况就是塔楼侧墙
                var profilePts1= new List<Point3d>();
                var profilePts2= new List<Point3d>();
                foreach(int a in pt1Idxs)
                {
                    profilePts1.Add(this.RealProfile[a]);
                }
                foreach(int b in pt2Idxs)
                {
                    profilePts2.Add(this.RealProfile[b]);
                }

                var boundPts1 = new Polyline(profilePts1);
                var boundPts2 = new Polyline(profilePts2);

                // The shorter of the two vertex chains becomes the control bound: when chain 1 is
                // longer, chain 2 is used with its end vertices trimmed, otherwise chain 1 is used
                // whole.
                if (boundPts1.Length > boundPts2.Length)
                {
                    //然后给idxs处理下，我这里是list，去掉头尾，头尾是RealProfile需要的点
                    idxsList = pt2Idxs.ToList();
                    // Example: [4,5,6,7,8,0,1,2] trimmed becomes [5,6,7,8,0,1].
                    idxsList.RemoveAt(0);
                    idxsList.RemoveAt(idxsList.Count - 1);
                    if (idxsList.Count <= 1)
                    {
                        //如果里边的数量小于等于1就没必要做了，要么是一个点。这一个点做不了，要么两个点（线段）找不到面，也做不了
                        return;
                    }
                    pt2Idxs = idxsList.ToArray();
                    MainFacadeControlPtIdxs.Add(pt2Idxs);
                    //现在的逻辑是，去掉头尾的点，可以视线范围内没有遮挡
                    //这样就需要重新制定boundPts2，首先找到那些点
                    profilePts2.Clear();
                    foreach (int a in pt2Idxs)
                    {
                        profilePts2.Add(this.RealProfile[a]);
                    }
                    //然后更改boundPts2
                    boundPts2 = new Polyline(profilePts2);
                    var boundingProfile2 = MyToolkit.Geometry_2D.MiniBoundingBox(boundPts2);
                    // The offset runs from Plane.Origin to the first point of the bound's
                    // rectangle, in world components.
                    var boundingProfileOffsetVector2 = boundingProfile2[0] - this.Plane.Origin;
                    MainFacadeControlBound mainFacadeControlBoundTower = new MainFacadeControlBound(boundingProfile2, boundingProfileOffsetVector2);
                    MainFacadeControlBounds.Add(mainFacadeControlBoundTower);
                }
                else
                {
                    // Here chain 1 is kept untrimmed, ends included.
                    this.MainFacadeControlPtIdxs.Add(pt1Idxs);
                    var boundingProfile1 = MyToolkit.Geometry_2D.MiniBoundingBox(boundPts1);
                    var boundingProfileOffsetVector1 = boundingProfile1[0] - this.Plane.Origin;
                    MainFacadeControlBound mainFacadeControlBoundTower = new MainFacadeControlBound(boundingProfile1, boundingProfileOffsetVector1);
                    MainFacadeControlBounds.Add(mainFacadeControlBoundTower);
                }
            }
        }

        /// <summary>
        /// The order matters: CalLength and CalDepth read the BoundingBox set earlier by
        /// SetBoundingProfileVectors, and DrawBoundingProfile needs the bounding vectors set there
        /// too.
        /// </summary>
        void InitializeOutProfile()
        {
            DrawRealProfile();
            CalLength();
            CalDepth();
            DrawBoundingProfile();
        }

        /// <summary>
        /// Half-area and zero-area bounds do not receive the plane here; airshafts, sun bounds and
        /// main facade bounds do.
        /// </summary>
        public void DrawProfile()
        {
            DrawRealProfile();
            DrawBoundingProfile();
            foreach(var airshaft in AirShafts)
            {
                airshaft.SetBaseBuildingPlane(Plane);
            }
            foreach(SunCalBound sunCalBound in this.SunCalBounds)
            {
                sunCalBound.SetBaseBuildingPlane(Plane);
            }
            foreach(MainFacadeBound mainFacadeBound in this.MainFacadeBounds)
            {
                mainFacadeBound.SetBaseBuildingPlane(this.Plane);
            }
        }
        /// <summary>
        /// The offset is stored as a world-space difference, while the parameterless overload reads
        /// it as components on the base plane's axes; the two agree only when the base axes are the
        /// world axes.
        /// </summary>
        public void SetBuildingProfilePlane(Plane plane)
        {
            this.Plane = plane;
            this.BuildingBaseOffsetVector = this.Plane.Origin - this.BaseBuildingPlane.Origin;
            DrawProfile();
        }

        void CalBoundingBox()
        {

        }

        /// <summary>
        /// 计算深度
        /// </summary>
        void CalDepth()
        {
            // Corner(minX, minY, minZ) flags: this spans the box along world Y, so a 40 by 13 box
            // gives Depth 13.
            var p1 = this.BoundingBox.Corner(true, true, true);
            var p2 = this.BoundingBox.Corner(true, false, true);
            Depth = p1.DistanceTo(p2);
        }

        void CalLength()
        {
            // Spans the box along world X, so the same 40 by 13 box gives Length 40.
            var p1 = this.BoundingBox.Corner(true, true, true);
            var p2 = this.BoundingBox.Corner(false, true, true);
            Length = p1.DistanceTo(p2);
        }
        void DrawBoundingProfile()
        {
            List<Point3d> point3Ds = new List<Point3d>();
            // The start point is Plane.Origin plus the offset laid along Plane's axes; each edge
            // vector is then added the same way, giving five points that close the rectangle.
            Point3d currentPoint = Plane.Origin + BoundingProfileOffsetVector.X * Plane.XAxis + BoundingProfileOffsetVector.Y * Plane.YAxis + BoundingProfileOffsetVector.Z * Plane.ZAxis;
            point3Ds.Add(currentPoint);
            foreach (var vector in BoundingProfileVectors)
            {
                var x = vector.X;
                var y = vector.Y;
                var z = vector.Z;
                currentPoint += Plane.XAxis * x + Plane.YAxis * y + Plane.ZAxis * z;
                point3Ds.Add(currentPoint);
            }
            BoundingProfile = new Polyline(point3Ds);
        }
        /// <summary>
        /// Uses the world-aligned box of tempProfile directly as BoundingProfile and resets Plane
        /// to world axes at its centre, without storing offset or edge vectors.
        /// </summary>
        void DrawBoundingProfileWithTempProfile()
        {
            var tempGeo = tempProfile.ToNurbsCurve().GetBoundingBox(true);
            var p1 = tempGeo.Corner(true, true, true);
            var p2 = tempGeo.Corner(false, true, true);
            var p3 = tempGeo.Corner(false, false, true);
            var p4 = tempGeo.Corner(true, false, true);
            var tempLine = new Polyline(new List<Point3d> { p1, p2, p3, p4, p1 });
            var origin = tempLine.CenterPoint();
            Plane = new Plane(origin, Vector3d.XAxis, Vector3d.YAxis);
            BoundingProfile = tempLine;
        }
        /// <summary>
        /// 增添TempProfile，可以改变原先的boundingProfile
        /// </summary>
        void SetBoundingProfileVectors(Plane? plane = null)
        {
            //计算包围盒，计算方式，识别最小外墙轮廓，采用矩形框选取，即boundingProfile
            //这块逻辑是，首先tempProfile做成曲线，求曲线的外接box
            //然后取出box的p1,p2,p3,p4以及中心点origin
            if (this.tempProfile == null || tempProfile.Count == 0)
            {
                throw new InvalidOperationException("未能读取外轮廓tempProfile");
            }
            // The accurate world box; all four corners are taken at minimum Z, running
            // counterclockwise seen from +Z from (minX,minY) to (minX,maxY).
            var tempGeo = tempProfile.ToNurbsCurve().GetBoundingBox(true);
            this.BoundingBox = tempGeo;
            var p1 = this.BoundingBox.Corner(true, true, true);
            var p2 = this.BoundingBox.Corner(false, true, true);
            var p3 = this.BoundingBox.Corner(false, false, true);
            var p4 = this.BoundingBox.Corner(true, false, true);
            var tempLine = new Polyline(new List<Point3d> { p1, p2, p3, p4, p1 });
            // For this rectangle the centre point is the box centre in plan.
            var origin = tempLine.CenterPoint();

            if(plane == null)
            {
                this.Plane = new Plane(origin, Vector3d.XAxis, Vector3d.YAxis);
            }
            else
            {
                this.Plane = plane.Value;
            }

            // With the default plane this is (-Length/2, -Depth/2, 0), such as (-20,-6.5,0) for a
            // 40 by 13 box.
            this.BoundingProfileOffsetVector = p1 - Plane.Origin;
            this.BoundingProfileVectors = new List<Vector3d>
            {
                p2 - p1, p3 - p2, p4 - p3, p1 - p4
            };
        }
        void DrawRealProfile()
        {
            List<Point3d> point3Ds = new List<Point3d>();
            // Same replay as DrawBoundingProfile, but from BaseOffsetVector and ProfileVectors.
            Point3d currentPoint = Plane.Origin + BaseOffsetVector.X * Plane.XAxis + BaseOffsetVector.Y * Plane.YAxis + BaseOffsetVector.Z * Plane.ZAxis;
            point3Ds.Add(currentPoint);
            foreach (var vector in ProfileVectors)
            {
                var x = vector.X;
                var y = vector.Y;
                var z = vector.Z;
                currentPoint += Plane.XAxis * x + Plane.YAxis * y + Plane.ZAxis * z;
                point3Ds.Add(currentPoint);
            }
            RealProfile = new Polyline(point3Ds);
        }

        /// <summary>
        /// Redraws RealProfile first so the segments follow the current Plane; the modulo joins the
        /// last vertex back to the first, giving Count segments where DrawSegments gives Count-1.
        /// </summary>
        public void GetEdgeSegments()
        {
            DrawRealProfile();//首先更新建筑轮廓
            this.Segments = new List<MyLine>();
            for(int i = 0; i < this.RealProfile.Count; i++)
            {
                var pt0 = this.RealProfile[i];
                var pt1 = this.RealProfile[(i + 1) % this.RealProfile.Count];
                MyPoint MyPt0 = new MyPoint(pt0.X, pt0.Y, pt0.Z);
                MyPoint MyPt1 = new MyPoint(pt1.X, pt1.Y, pt1.Z);
                this.Segments.Add(new MyLine(MyPt0, MyPt1));
            }
        }
        /// <summary>
        /// Negating X of every local vector reflects the shapes across the plane through
        /// Plane.Origin spanned by Plane's Y and Z axes; the vertex order is kept, so the winding
        /// direction reverses.
        /// </summary>
        public void Mirror()
        {
            this.BaseOffsetVector = new Vector3d(this.BaseOffsetVector.X * -1, this.BaseOffsetVector.Y, this.BaseOffsetVector.Z);
            for(int i = 0; i < this.ProfileVectors.Count; i++)
            {
                this.ProfileVectors[i]= new Vector3d(this.ProfileVectors[i].X *-1, this.ProfileVectors[i].Y, this.ProfileVectors[i].Z);
            }
            this.BoundingProfileOffsetVector= new Vector3d(this.BoundingProfileOffsetVector.X* -1, this.BoundingProfileOffsetVector.Y, this.BoundingProfileOffsetVector.Z);
            //镜像BoundingProfile和它的向量
            for(int i = 0; i < this.BoundingProfileVectors.Count; i++)
            {
                this.BoundingProfileVectors[i]= new Vector3d(this.BoundingProfileVectors[i].X*-1, this.BoundingProfileVectors[i].Y, this.BoundingProfileVectors[i].Z);
            }
            //镜像天井和它的向量
            foreach(Airshaft airshaft in AirShafts)
            {
                // Each child bound mirrors its own local data; DrawProfile below then redraws the
                // outlines and passes Plane on.
                airshaft.MirrorInBuilding();
            }
            //半面积
            foreach(HalfAreaBound halfAreaBound in HalfAreaBounds)
            {
                halfAreaBound.MirrorInBuilding();
            }
            //零面积
            foreach(ZeroAreaBound zeroAreaBound in this.ZeroAreaBounds)
            {
                zeroAreaBound.MirrorInBuilding();
            }
            //日照分析外墙
            foreach(SunCalBound sunCalBound in this.SunCalBounds)
            {
                sunCalBound.MirrorInBuilding();
            }
            foreach(MainFacadeBound mainFacadeBound in this.MainFacadeBounds)
            {
                mainFacadeBound.MirrorInBuilding();
            }
            DrawProfile();
        }

        /// <summary>
        /// Adds the building outline and every airshaft outline to the active Rhino document and
        /// returns their ids, which the caller needs to remove them later.
        /// </summary>
        public void DrawInRhino(out List<Guid> drawIds)
        {
            drawIds = new List<Guid>();
            var nurbsCurve = this.RealProfile.ToNurbsCurve();
            var guidBuilding = Rhino.RhinoDoc.ActiveDoc.Objects.AddCurve(nurbsCurve);
            drawIds.Add(guidBuilding);
            foreach (var airshaft in this.AirShafts)
            {
                var nurbsCurveTemp = airshaft.Profile.ToNurbsCurve();
                var guidTempBuilding = Rhino.RhinoDoc.ActiveDoc.Objects.AddCurve(nurbsCurveTemp);
                drawIds.Add(guidTempBuilding);
            }
            Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Airshaft curves come first and the building outline last, so callers can rely on the
        /// final item being the outline.
        /// </summary>
        public List<Curve> AllCurves()
        {
            List<Curve> curves = new List<Curve>();
            foreach(Airshaft airshaft in this.AirShafts)
            {
                var curve = airshaft.Profile.ToNurbsCurve();
                curves.Add(curve);
            }
            curves.Add(this.RealProfile.ToNurbsCurve());
            return curves;
        }
    }
}
