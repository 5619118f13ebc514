/*
 * Models one unit outline as a corner list and rebuilds its placed points from a local plane.
 * Stored corners (BaseUnitPoints) become consecutive edge vectors (ProfileVectors).
 * DrawUnitProfile then starts at UnitPlane's origin plus UnitBaseOffsetVector, both read along the
 * plane's axes, and adds each edge vector in turn to fill RealUnitPoints. The unit plane is
 * derived from a building plane plus BuildingBaseOffsetVector, so a change to the building plane,
 * the offset or the mirroring needs the plane reset before the redraw. Imported units are grouped
 * in a shared library by tag and by a translated point comparison, which sets BaseUnitID.
 */
using MyToolkit;
using Newtonsoft.Json;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ViewModel
{
    /// <summary>
    /// Geometry is held three ways that must stay in step: BaseUnitPoints as given, ProfileVectors
    /// derived from them, and RealUnitPoints drawn from the plane, the offset and the profile
    /// vectors; changing one without rerunning Initialize or DrawUnitProfile leaves RealUnitPoints
    /// stale.
    /// </summary>
    public class MyUnit
        {
        [Obsolete]
        public double Length 
        { 
            get { return length; }
            // Changing Length recomputes the stored area as length times depth and overwrites any
            // value set through InnerArea; length 10 and depth 6 give 60.
            set
            { 
                if(length != value )
                { 
                    length= value;
                    area = length * depth;
                }
            }
        }
        [Obsolete]
        public double Depth 
        { 
            get { return depth; }
            // Same recompute as Length, so whichever of the two is set last gives the final
            // product.
            set
            {
                if ( depth != value )
                { 
                    depth= value;
                    area = length * depth;
                }
            }
        }
        public double InnerArea 
        { 
            get { 
                return area; 
            } 
            // Writes the same field that Length and Depth recompute, so a later Length or Depth
            // change replaces this value.
            set 
            {
                if (area != value )
                    area = value;
            } 
        }
        public double GrossArea { get; set; }
        public string Tag { get; set; }
        public string SubTag { get; set; }
        public AreaRange AreaRange { get; set; }
        public MutationTag MutateTag { get; set; }
        public GenerationTag GenerationTag { get; set; }
        /// <summary>
        /// Stays null unless the imported-unit constructor or the copy constructor sets it.
        /// </summary>
        public string UnitID { get; private set; }
        /// <summary>
        /// Holds the UnitID of the library unit this one matched, or its own UnitID when it became
        /// a new library entry.
        /// </summary>
        public string BaseUnitID { get; private set; }

        /// <summary>
        /// Expected to repeat its first point at the end, as the rectangle constructor builds it;
        /// ProfileVectors come from its consecutive pairs.
        /// </summary>
        public List<MyPoint> BaseUnitPoints { get; private set; }
        /// <summary>
        /// Holds one point more than ProfileVectors when built by DrawUnitProfile; UpdateTransform
        /// rebuilds it from BaseUnitPoints instead.
        /// </summary>
        public List<MyPoint> RealUnitPoints { get; private set; }
        public List<MyVector> ProfileVectors { get; set; }

        public MyPlane UnitPlane { get; private set; }
        /// <summary>
        /// Start corner relative to UnitPlane's origin, measured along the plane's axes rather than
        /// in world coordinates.
        /// </summary>
        public MyVector UnitBaseOffsetVector { get; set; }
        /// <summary>
        /// UnitPlane's origin relative to BaseBuildingPlane's origin, read along the building
        /// plane's axes by SetUnitPlane().
        /// </summary>
        public MyVector BuildingBaseOffsetVector { get; private set; }
        public MyPlane BaseBuildingPlane { get; private set; }

        public List<MyRoom> Rooms { get; set; }

        public List<MyLine> EdgeSegments { get; set; }

        private double length;
        private double depth;
        private double area;
        public static int lastId = 0;

        public MyUnit()
        {
        }

        /// <summary>
        /// Builds a length-by-depth rectangle on the given plane and sets no UnitID. With no
        /// baseOffset the start corner sits at minus half the length and minus half the depth:
        /// length 10 and depth 6 give (-5, -3, 0), which centres the rectangle on the plane origin.
        /// </summary>
        [Obsolete]
        public MyUnit(double length, double depth, MyPlane plane, string tag, string subTag, MyVector? baseOffset = null, MutationTag? mutationTag = null)
        {
            this.Length = length;
            this.Depth = depth;
            this.Tag = tag;
            this.SubTag= subTag;
            this.MutateTag = MutationTag.Original;
            this.GenerationTag = GenerationTag.Native;
            if (mutationTag != null)
                this.MutateTag = (MutationTag)mutationTag;

            // 1. 初始化
            this.Rooms = new List<MyRoom> ();
            this.UnitPlane = new MyPlane(plane);
            if (baseOffset == null)
                this.UnitBaseOffsetVector = new MyVector(-length / 2, -depth / 2, 0);
            else
                this.UnitBaseOffsetVector = new MyVector( baseOffset.Value );
            this.BaseBuildingPlane = MyPlane.Original;
            // Here the offset is the plain world difference of the two origins.
            this.BuildingBaseOffsetVector = this.UnitPlane.Origin - this.BaseBuildingPlane.Origin;

            // 2. 用 length,depth 定義出長方體 profile corner
            MyPoint p1 = (UnitPlane.Origin + UnitPlane.XAxis * UnitBaseOffsetVector.DeltaX + UnitPlane.YAxis*UnitBaseOffsetVector.DeltaY + UnitPlane.ZAxis *UnitBaseOffsetVector.DeltaZ);//與 brep editor 使用同樣的 local plane
            // p0 and p5 both copy p1, so the five corners close the loop and yield four edge
            // vectors.
            MyPoint p0 = new MyPoint(p1);
            MyPoint p2 = p1 + UnitPlane.XAxis * length;
            MyPoint p3 = p2 + UnitPlane.YAxis * depth;
            MyPoint p4 = p1 + UnitPlane.YAxis * depth;
            MyPoint p5 = new MyPoint(p1);
            List<MyPoint> pList = new List<MyPoint> {p0, p2, p3, p4, p5 };
            this.SetUnitProfileCorner(pList);
            //3. 初始化 一定要 set ProfileVector , 移除暫時用不到的2項屬性 (RealUnitPoints在這邊雖然會先計算,但在 Editing 時因為 transform , 所以幾何點要在初始化之後再更新)
            this.Initialize(true);
        }

        /// <summary>
        /// Deep-copies geometry and rooms, and copies identity, so the copy shares UnitID with its
        /// source. Length and Depth recompute the area, but InnerArea is set afterwards, so the
        /// source's area is what remains.
        /// </summary>
        public MyUnit(MyUnit myUnit)
        {
            this.Length = myUnit.Length;
            this.Depth = myUnit.Depth;
            this.Tag = myUnit.Tag;
            this.SubTag = myUnit.SubTag;
            this.MutateTag = myUnit.MutateTag;
            this.GenerationTag= myUnit.GenerationTag;
            this.InnerArea = myUnit.InnerArea;
            this.GrossArea = myUnit.GrossArea;
            this.UnitID = myUnit.UnitID;
            this.BaseUnitID = myUnit.BaseUnitID;

            this.Rooms = new List<MyRoom>();
            foreach (var room in myUnit.Rooms)
            {
                Rooms.Add(new MyRoom(room));
            }

            this.UnitPlane = new MyPlane(myUnit.UnitPlane);
            this.BuildingBaseOffsetVector = new MyVector(myUnit.BuildingBaseOffsetVector);
            this.BaseBuildingPlane = new MyPlane(myUnit.BaseBuildingPlane);
            this.UnitBaseOffsetVector = new MyVector(myUnit.UnitBaseOffsetVector);
            
            this.SetUnitProfileCorner(myUnit.BaseUnitPoints);

            // Existing edge vectors are kept: rebuilding them from BaseUnitPoints would drop a
            // mirror, since SelfMirrorByYAxis edits ProfileVectors but not BaseUnitPoints. The
            // source's ProfileVectors must not be null here.
            if(myUnit.ProfileVectors.Count > 0)
            {
                this.ProfileVectors = new List<MyVector>();
                foreach (var p in myUnit.ProfileVectors)
                {
                    this.ProfileVectors.Add(new MyVector(p));
                }

                this.Initialize(false);

            }else
            { 
                this.Initialize();
            }
        }


        /// <summary>
        /// NaN length or depth leaves that field at zero, so the area comes only from innerArea.
        /// The plane is placed from buildingBaseOffset on the default building plane before the
        /// corners are stored, and a new GUID is issued when no id is given.
        /// </summary>
        public MyUnit(List<MyPoint> points, MyVector buildingBaseOffset, double innerArea, string tag , string subTag = "", double length=double.NaN, double depth=double.NaN, 
                      MutationTag ? mutationTag= null, MyVector? baseOffset = null, string? id= null, string? baseUnitId = null)
        {
            if(!double.IsNaN(length))
                this.Length = length;
            if(!double.IsNaN(depth)) 
                this.Depth = depth;
            this.InnerArea = innerArea;
            this.Tag = tag;
            this.SubTag = subTag;
            this.MutateTag = MutationTag.Original;
            this.GenerationTag= GenerationTag.Imported;
            if (mutationTag != null)
                this.MutateTag = (MutationTag)mutationTag;
            // 1. 初始化
            this.Rooms = new List<MyRoom>();
            this.BuildingBaseOffsetVector = new MyVector(buildingBaseOffset);
            this.BaseBuildingPlane = MyPlane.Original;
            if (baseOffset == null)
            {
                //拿第一個點
                MyPoint avgPoint = new MyPoint(points.Average(p => p.X), points.Average(p => p.Y) , points.Average(p => p.Z));
                MyVector offsetVector = points[0] - avgPoint;
                this.UnitBaseOffsetVector = new MyVector(offsetVector);
            }  
            else
                this.UnitBaseOffsetVector = new MyVector(baseOffset.Value);
            // Rooms is still empty here, so this call only sets the plane.
            this.SetUnitPlane();
            //// 2. 用 points 定義出長方體 profile corner
            this.SetUnitProfileCorner(points);
            ////3. 初始化 一定要 set ProfileVector , 移除暫時用不到的2項屬性 (RealUnitPoints在這邊雖然會先計算,但在 Editing 時因為 transform , 所以幾何點要在初始化之後再更新)
            this.Initialize();
            if (id == null)
                this.NewID();
            else
                this.UnitID = id;
            if (baseUnitId != null)
                this.BaseUnitID = baseUnitId;
        }


        /// <summary>
        /// 為 unit 新編一次號碼
        /// </summary>
        private void NewID()
        {
            this.UnitID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// 初始化 Unit profile (corner 及 每段邊) 
        /// 
        /// Unit 內的其他屬性，在 Unit 建構後， 設定另外的Method
        /// 
        /// </summary>
        public void Initialize(bool setProfileVectors = true)
        {
            // 1. setProfileVector在情境一下時，需要, 且 setUnitPlane可以拿掉； seetProfileVector 會影響 realunitPoints
            if(setProfileVectors)
                this.SetProfileVectors();
            // The redraw runs in both cases; with setProfileVectors false the existing vectors
            // must already be present, since DrawUnitProfile walks them.
            this.DrawUnitProfile();
        }

        /// <summary>
        /// Appends copies to the current Rooms rather than replacing them, so calling it twice adds
        /// the rooms twice.
        /// </summary>
        public void SetRoom(List<MyRoom> rooms)
        {
            foreach (var room in rooms)
            {
                this.Rooms.Add(new MyRoom(room));
            }
        }

        /// <summary>
        /// A unit matching a library entry with the same tag takes that entry's UnitID as
        /// BaseUnitID and is not added; only the first match counts. Otherwise it refers to itself
        /// and becomes a new entry.
        /// </summary>
        public static void AddUnitToImportedUnitLibrary(MyUnit myUnit)
        {
            bool matched = false;
            foreach (var unit in EditViewModel.Instance.ImportedUnitLibrary)
            {
                if (unit.Tag == myUnit.Tag)
                {
                    matched = myUnit.CompareUnitWithSameTag(unit);
                    if (matched)
                    {
                        myUnit.BaseUnitID = string.Copy(unit.UnitID);
                        break;
                    }
                }
            }

            if (matched is false)
            {
                myUnit.BaseUnitID = string.Copy(myUnit.UnitID);
                EditViewModel.Instance.ImportedUnitLibrary.Add(myUnit);
            }

        }

        /// <summary>
        /// Compares shape up to translation only: this unit's points are shifted by the difference
        /// of the two plane origins, so with origins (0,0,0) and (20,0,0) a point (1,2) is compared
        /// as (21,2). Rotated or mirrored copies match only if their shifted points coincide.
        /// </summary>
        public bool CompareUnitWithSameTag(MyUnit other)
        {
            //0. Tag 一定要相同才能在這邊比較

            //1. 2 Unit 數量一致
            if (this.RealUnitPoints.Count != other.RealUnitPoints.Count)
                return false;
            //2. 檢查對應的點位一樣
            MyVector moveVector = other.UnitPlane.Origin - this.UnitPlane.Origin;
            List<MyPoint> list1SortedByMove = new List<MyPoint>();
            foreach (var point in this.RealUnitPoints)
            {
                list1SortedByMove.Add(point + moveVector);
            }

            // Both lists are sorted by X then Y, rounded to the tolerance below, so that the order
            // points were drawn in and rounding noise do not matter; Z is not part of the sort.
            List<MyPoint> list1 = other.RealUnitPoints.OrderBy(p => Math.Round(p.X, 2)).ThenBy(p => Math.Round(p.Y, 2)).ToList();
            List<MyPoint> list2 = list1SortedByMove.OrderBy(p => Math.Round(p.X, 2)).ThenBy(p => Math.Round(p.Y, 2)).ToList();
            var tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            tolerance = 0.01;
            // Any point further than 0.01 from its counterpart at the same sorted position rejects
            // the match.
            for (int i = 0;i < list1.Count; i++)
            {
                if (!(list1[i].EqualWithinTolerance(list2[i], tolerance)))
                    return false;
            }

            return true;    
        }

        /// <summary>
        /// Edge vectors are read along the plane axes, so rotating UnitPlane rotates the outline.
        /// With origin (0,0,0), world axes, offset (-5,-3,0) and edges
        /// (10,0,0),(0,6,0),(-10,0,0),(0,-6,0), the points are (-5,-3),(5,-3),(5,3),(-5,3),(-5,-3).
        /// </summary>
        public void DrawUnitProfile()
        {
            this.RealUnitPoints = new List<MyPoint>();
            MyPoint p1 = this.UnitPlane.Origin   + this.UnitBaseOffsetVector.DeltaX * this.UnitPlane.XAxis + this.UnitBaseOffsetVector.DeltaY * this.UnitPlane.YAxis+ this.UnitBaseOffsetVector.DeltaZ * this.UnitPlane.ZAxis;
            RealUnitPoints.Add(p1);
            foreach (var profile in this.ProfileVectors)
            {
               double deltaX = profile.DeltaX;
               double deltaY = profile.DeltaY;
               double deltaZ = profile.DeltaZ;
               p1 = p1 + UnitPlane.XAxis * deltaX + UnitPlane.YAxis * deltaY + UnitPlane.ZAxis * deltaZ;

               RealUnitPoints.Add(new MyPoint(p1)); 
            }

        }

        /// <summary>
        /// Only copies the points; ProfileVectors and RealUnitPoints change only when Initialize
        /// runs afterwards.
        /// </summary>
        public void SetUnitProfileCorner(List<MyPoint> points)
        {

            //這邊不算，單純拿來更新 

            this.BaseUnitPoints = new List<MyPoint>();
            foreach (var p in points)
            {
                BaseUnitPoints.Add(new MyPoint(p));
            }


        }

        private void SetProfileVectors()
        {
            this.ProfileVectors = new List<MyVector>();
            // n corners give n-1 vectors, and fewer than two corners give none.
            for (int i = 0; i < this.BaseUnitPoints.Count - 1; i++) //最後一個點等於 第一個點，所以-1
            {
                MyVector profile = this.BaseUnitPoints[i + 1] - this.BaseUnitPoints[i];
                this.ProfileVectors.Add(profile);
            }
        }

        /// <summary>
        /// Copies the building's axes onto the unit plane, so any separate unit rotation is
        /// replaced. Every room is then given the new plane.
        /// </summary>
        private void SetUnitPlane()
        {
            //1. 先轉換 Offset Vector
            MyVector offset = this.BuildingBaseOffsetVector.DeltaX * this.BaseBuildingPlane.XAxis + BuildingBaseOffsetVector.DeltaY * this.BaseBuildingPlane.YAxis + BuildingBaseOffsetVector.DeltaZ * this.BaseBuildingPlane.ZAxis ;
            
            //2 找出新 origin 
            MyPoint newOrigin = this.BaseBuildingPlane.Origin + offset;
            this.UnitPlane = new MyPlane(newOrigin, this.BaseBuildingPlane.XAxis, this.BaseBuildingPlane.YAxis, this.BaseBuildingPlane.ZAxis);
            foreach (var room in this.Rooms)
            {
                room.SetBaseUnitPlane(this.UnitPlane);
            }
        }

        /// <summary>
        /// The plane is recomputed from the unchanged building offset and the outline is redrawn,
        /// so the unit moves with the building.
        /// </summary>
        public void SetBaseBuildingPlane(MyPlane plane)
        {
            this.BaseBuildingPlane = new MyPlane(plane);
            this.SetUnitPlane();
            this.DrawUnitProfile();
        }

        /// <summary>
        /// Only stores the offset; UnitPlane and RealUnitPoints stay as they are until
        /// SetUnitPlane() and a redraw run.
        /// </summary>
        public void SetBuildingBaseOffset(MyVector offsetVector)
        {
            this.BuildingBaseOffsetVector = new MyVector (offsetVector);
        }

        /// <summary>
        /// 先設定 local unitPlane，再計算 偏移向量，用在 unit framing editing 時，reset unit plane
        /// 這邊不計算 與 baseBuilding plane 的相對 offset，因為 framing editing 時 builidng 不會改變，而在經過 framing editing 後 UnitPlane 改變時就要重新計算 unitBaseOffset 與 基地平面的 offset vector 
        /// </summary>
        /// <param name="plane"></param>
        public void SetUnitPlane(MyPlane plane)
        {
            this.UnitPlane = new MyPlane(plane);
            // The building offset is taken again from the new origin, along the building plane's
            // axes as SetUnitPlane() reads it, but UnitBaseOffsetVector stays the same, so the
            // outline moves with the plane.
            MyVector offset = this.UnitPlane.Origin - this.BaseBuildingPlane.Origin;
            MyVector x = this.BaseBuildingPlane.XAxis, y = this.BaseBuildingPlane.YAxis, z = this.BaseBuildingPlane.ZAxis;
            // Each component is the dot product of the world offset with one building axis:
            // building origin (0,0,0) with world axes and unit origin (3,4,0) give (3,4,0). This
            // inverts SetUnitPlane() when those axes are unit length and perpendicular.
            this.BuildingBaseOffsetVector = new MyVector(offset.DeltaX * x.DeltaX + offset.DeltaY * x.DeltaY + offset.DeltaZ * x.DeltaZ,
                offset.DeltaX * y.DeltaX + offset.DeltaY * y.DeltaY + offset.DeltaZ * y.DeltaZ,
                offset.DeltaX * z.DeltaX + offset.DeltaY * z.DeltaY + offset.DeltaZ * z.DeltaZ);
            // Unlike SetUnitPlane(), this does not pass the new plane to the rooms.
            this.DrawUnitProfile();
        }

        /// <summary>
        /// Replaces only the plane: no offset is recomputed, no room is updated, and RealUnitPoints
        /// stay as drawn until a later redraw.
        /// </summary>
        public void ChildWaySetUnitPlane(MyPlane plane)
        {
            this.UnitPlane = new MyPlane (plane);
        }
        /// <summary>
        /// Bypasses the plane, the offset and ProfileVectors entirely; a later DrawUnitProfile
        /// replaces this result.
        /// </summary>
        public void UpdateTransform(MyTransform transform)
        {
            this.RealUnitPoints = new List<MyPoint>();
            foreach (var p in this.BaseUnitPoints)
            {
                var realP = new MyPoint(p);
                realP.Transform(transform);
                this.RealUnitPoints.Add(realP);
            }
        }
        /// <summary>
        /// Joins each point to the next and the last back to the first, so n points give n
        /// segments.
        /// </summary>
        public void GetEdgeSegments()
        {
            this.EdgeSegments = new List<MyLine>();
            for (int i = 0; i < this.RealUnitPoints.Count; i++)
            {
                EdgeSegments.Add(new MyLine(RealUnitPoints[i], RealUnitPoints[(i+1) % RealUnitPoints.Count]));
            }
        }

        /// <summary>
        /// Negating X of the start offset and of every edge vector mirrors the outline across the
        /// plane's Y axis: offset (-5,-3,0) becomes (5,-3,0) and edge (10,0,0) becomes (-10,0,0),
        /// so the span from -5 to 5 is redrawn from 5 to -5.
        /// </summary>
        public void SelfMirrorByYAxis()
        {
            //單體 unit本身做 mirror 科沒有 building偏移量變化
            this.UnitBaseOffsetVector = new MyVector (this.UnitBaseOffsetVector.DeltaX * -1, UnitBaseOffsetVector.DeltaY, UnitBaseOffsetVector.DeltaZ);
            for(int i=0; i<this.ProfileVectors.Count; i++)
            {
                this.ProfileVectors[i] = new MyVector (ProfileVectors[i].DeltaX * -1, this.ProfileVectors[i].DeltaY, ProfileVectors[i].DeltaZ);
            }
            
            // Toggles between Original and Mirror, so mirroring twice returns Original; any other
            // tag becomes Original.
            if(this.MutateTag == MutationTag.Original)
                this.MutateTag = MutationTag.Mirror;
            else
                this.MutateTag = MutationTag.Original;
            // The unit keeps its own axes; only its origin follows the building offset.
            MyPlane unitAxes = this.UnitPlane;
            // Picks up a building offset changed just before, as MirrorInBuilding does.
            this.SetUnitPlane();
            this.UnitPlane = new MyPlane(this.UnitPlane.Origin, unitAxes.XAxis, unitAxes.YAxis, unitAxes.ZAxis);
            foreach (var room in this.Rooms)
                room.SetBaseUnitPlane(this.UnitPlane);
            this.DrawUnitProfile();
        }

        //與building 屬性相關的 mirror in building
        private void MirrorLocationInBuilding()
        {
            this.SetBuildingBaseOffset(new MyVector (this.BuildingBaseOffsetVector.DeltaX * -1, this.BuildingBaseOffsetVector.DeltaY, this.BuildingBaseOffsetVector.DeltaZ));
        }

        /// <summary>
        /// Order matters: the building offset's X is negated first, for example (8,2,0) to
        /// (-8,2,0), so the plane reset inside SelfMirrorByYAxis places the unit at the mirrored
        /// spot.
        /// </summary>
        public void MirrorInBuilding()
        {
            this.MirrorLocationInBuilding();
            this.SelfMirrorByYAxis();
        }

        /// <summary>
        /// Tag "A", SubTag "1" and a mirrored unit give "A1,Mirror".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0},{1}", this.Tag + this.SubTag, this.MutateTag);
        }
    }
}
