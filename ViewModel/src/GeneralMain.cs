/*
 * Defines the value types and classes behind residential building layout. MutationTag and
 * GenerationTag wrap strings, DualComposition pairs two buildings with their unit and mutation
 * tags, and AreaRange holds one rounded area. HeightData turns a height cap or a fixed floor count
 * into counts of bottom, refuge and standard floors plus the resulting heights. Its property
 * initializer reads MainViewModel.Instance, so that object must exist before any HeightData is
 * built. InterfaceUnit deep-copies a MyUnit. MyRoom stores a room outline as a base offset plus a
 * chain of edge vectors in a local plane, and rebuilds world points whenever its plane or
 * mirroring changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyToolkit;
using Rhino.Geometry;

namespace ViewModel
{
    #region Main

    #region Self Struct
    /// <summary>
    /// String-backed tag; two tags are equal exactly when their tag strings are equal, and a
    /// default instance has a null tag, which equals none of the named tags below.
    /// </summary>
    public struct MutationTag
    {
        internal string tag;

        public string Tag {
            get => tag;
            set => tag = value;
        }

        public MutationTag(string tag)
        {
            this.tag = tag;
        }

        public static MutationTag Mirror
        {
            // Each access builds a fresh value; comparison goes through the tag text, so Mirror ==
            // (MutationTag)"Mirror" is true.
            get => new MutationTag { Tag = "Mirror" };
        }

        public static MutationTag Original
        {
            get => new MutationTag { Tag = "Original" };
        }

        public static MutationTag Undefined
        {
            get => new MutationTag { Tag = "Undefined" };
        }

        public static bool operator==(MutationTag m1,MutationTag m2)
        {
            // String == is ordinal and case-sensitive, so "mirror" and "Mirror" are different
            // tags.
            if (m1.tag != m2.tag)
                return false;
            else return true;
        }

        public static bool operator !=(MutationTag m1, MutationTag m2)
        {
            if (m1.tag == m2.tag)
                return false;
            else return true;
        }

        public override string ToString()
        {
            return Tag;
        }

        /// <summary>
        /// Wraps any string, including null or unknown text, without checking it against the named
        /// tags.
        /// </summary>
        public static explicit operator MutationTag(string tag)
        {
            return new MutationTag(tag);
        }
    }

    /// <summary>
    /// 楼栋生成方式Tag
    /// </summary>
    public struct GenerationTag
    {
        /// <summary>
        /// Unlike MutationTag this struct defines no == operator, so compare Tag strings or use the
        /// default field-by-field Equals.
        /// </summary>
        internal string tag;

        public string Tag {
            get => tag;
            set => tag = value;
        }

        public GenerationTag(string tag)
        {
            this.tag = tag;
        }

        /// <summary>
        /// 从另一个项目导入的楼栋Tag
        /// </summary>
        public static GenerationTag Imported
        {
            get => new GenerationTag("Imported");
        }

        /// <summary>
        /// 本项目生成的楼栋Tag
        /// </summary>
        public static GenerationTag Native
        {
            get => new GenerationTag("Native");
        }
    }

    /// <summary>
    /// Pairs a left and a right building, each with its unit tag and mutation tag; DualTag names
    /// the pair from the two building tags.
    /// </summary>
    public struct DualComposition
    {
        internal string _leftBuildingTag;
        internal string _rightBuildingTag;
        internal string _leftUnitTag;
        internal string _rightUnitTag;
        internal MutationTag _leftBuildingMutationTag;
        internal MutationTag _rightBuildingMutationTag;
        internal string _dualTag;

        public string LeftBuildingTag {
            get => _leftBuildingTag;
            set => _leftBuildingTag = value;
        }

        public string RightBuildingTag {
            get => _rightBuildingTag;
            set => _rightBuildingTag = value;
        }

        public string LeftUnitTag {
            get { return _leftUnitTag; }
            set { _leftUnitTag = value; }
        }

        public string RightUnitTag {
            get { return _rightUnitTag; }
            set { _rightUnitTag = value; }
        }

        public MutationTag LeftBuildingMutationTag {
            get => _leftBuildingMutationTag;
            set => _leftBuildingMutationTag = value;
        }

        public MutationTag RightBuildingMutationTag {
            get => _rightBuildingMutationTag;
            set => _rightBuildingMutationTag = value;
        }

        public string DualTag {
            get => _dualTag;
            set => _dualTag = value;
        }

        public DualComposition(string leftBuildingTag, string leftUnitTag, MutationTag leftBuildingMutationTag, string rightBuildingTag, string rightUnitTag, MutationTag rightBuildingMutationTag)
        {
            this._leftBuildingTag = leftBuildingTag;
            this._leftUnitTag = leftUnitTag;
            this._leftBuildingMutationTag = leftBuildingMutationTag;
            this._rightBuildingTag = rightBuildingTag;
            this._rightUnitTag = rightUnitTag;
            this._rightBuildingMutationTag = rightBuildingMutationTag;
            // DualTag joins the building tags with a hyphen, e.g. "A" and "B" give "A-B"; unit
            // tags are not part of it.
            this._dualTag = $"{this._leftBuildingTag}-{this._rightBuildingTag}";
        }

        /// <summary>
        /// As a struct method this changes the value it is called on and returns that value; called
        /// on a copy, such as the result of a property or list indexer, only the copy changes. Unit
        /// and mutation tags stay as they were.
        /// </summary>
        public DualComposition SetComposition(string leftBuildingTag, string rightBuildingTag)
        {
            this._leftBuildingTag = leftBuildingTag;
            this._rightBuildingTag = rightBuildingTag;
            this._dualTag = $"{this._leftBuildingTag}-{this._rightBuildingTag}";
            return this;
        }

        /// <summary>
        /// 判断UnitTag在connector中是否匹配两个户型
        /// </summary>
        /// <param name="connector"></param>
        /// <returns></returns>
        public bool IncludeInConnector(MainViewModel.Connector connector)
        {
            // The match does not depend on order: a connector stored the other way round matches too.
            if (connector.Tag1 == this.LeftUnitTag && connector.Tag2 == this.RightUnitTag) return true;
            // Example: a connector with Tag1 "U2" and Tag2 "U1" matches a composition whose left
            // unit is "U1" and right unit is "U2".
            if (connector.Tag1 == this.RightUnitTag && connector.Tag2 == this.LeftUnitTag) return true;
            return false;
        }

        public override string ToString()
        {
            // Unit tags are left out, e.g. "Left:A:Mirror,Right:B:Original".
            return $"Left:{this.LeftBuildingTag}:{this.LeftBuildingMutationTag},Right:{this.RightBuildingTag}:{this.RightBuildingMutationTag}";
        }
    }

    /// <summary>
    /// Holds one integer average area; equality compares only that integer.
    /// </summary>
    public struct AreaRange
    {
        internal int averageArea;

        public int AverageArea {
            get => averageArea;
            set => averageArea = value;
        }

        public AreaRange(AreaRange areaRange)
        {
            averageArea = areaRange.AverageArea;
        }

        public AreaRange(double area)
        {
            // Convert.ToInt32 rounds halves to even, so 85.5 becomes 86 and 84.5 becomes 84; a
            // value outside int range throws OverflowException.
            averageArea = System.Convert.ToInt32(area);
        }

        public static bool operator==(AreaRange a1, AreaRange a2)
        {
            // Because the area is rounded on construction, AreaRange(84.6) and AreaRange(85.4)
            // both hold 85 and compare equal.
            return a1.AverageArea == a2.AverageArea;
        }

        public static bool operator !=(AreaRange a1, AreaRange a2)
        {
            return a1.averageArea != a2.averageArea;
        }

        public override string ToString()
        {
            return $"{averageArea}";
        }
    }

    #endregion

    #region Height

    /// <summary>
    /// 楼栋高度数据类
    /// </summary>
    public class HeightData
    {
        /// <summary>
        /// 是否计入高度管控
        /// </summary>
        public bool IsHeightControl { get; set; }

        /// <summary>
        /// 底层数量
        /// </summary>
        public int BottomFloorCount { get; set; } = 1;

        /// <summary>
        /// 总体楼栋层数
        /// </summary>
        public int FloorCount { get; set; }

        /// <summary>
        /// 标准层数量
        /// </summary>
        public int StandardFloorCount { get; set; }

        /// <summary>
        /// 避难层数量
        /// </summary>
        public int RefugeFloorCount { get; private set; }

        /// <summary>
        /// 底层高度
        /// </summary>
        public double BottomFloorHeight { get; set; } = 4.5;

        /// <summary>
        /// 标准层高度
        /// </summary>
        public double StandardFloorHeight { get; set; } = 3;

        /// <summary>
        /// 避难层高度
        /// </summary>
        public double RefugeFloorHeight { get; set; } = 3;

        /// <summary>
        /// 场地高度
        /// </summary>
        public double SiteHeight { get; set; }

        /// <summary>
        /// 出入口高度
        /// </summary>
        public double InOutHeight { get; set; } = 0.1;

        /// <summary>
        /// 转换层高度
        /// </summary>
        public double StiltHeight { get; set; }

        /// <summary>
        /// 核心筒高度
        /// </summary>
        public double CoreHeight { get; set; } = 5;

        /// <summary>
        /// 吊装口高度
        /// </summary>
        public double CraneHeight { get; set; } = 10;

        /// <summary>
        /// 屋顶高度
        /// </summary>
        public double RoofHeight { get; set; } = 0.3;

        /// <summary>
        /// 其他高度
        /// </summary>
        public double OtherHeight { get; set; }

        /// <summary>
        /// 高度上限
        /// </summary>
        public double MaxHeight { get; set; } = MainViewModel.Instance.MaxHeight;

        /// <summary>
        /// 最大楼栋高度
        /// </summary>
        public double MaxBuildingHeight { get; set; }

        /// <summary>
        /// 最大功能区高度
        /// </summary>
        public double MaxFuncHeight { get; set; }

        /// <summary>
        /// 建筑主体的高度
        /// </summary>
        public double ArchHeight { get; private set; }

        /// <summary>
        /// 楼栋总体高度
        /// </summary>
        public double TotalHeight { get; private set; }

        /// <summary>
        /// 根据限高、标准层数、避难层数、底层层数、标准层高、避难层高、底层层高、场地高度、吊装口高度、出入口高度、转换层高度、核心筒高度、屋顶高度，实例化
        /// </summary>
        /// <param name="isHeightControl"></param>
        /// <param name="bottomFloorCount"></param>
        /// <param name="standardFloorHeight"></param>
        /// <param name="refugeFloorHeight"></param>
        /// <param name="bottomFloorHeight"></param>
        /// <param name="siteHeight"></param>
        /// <param name="craneHeight"></param>
        /// <param name="inOutHeight"></param>
        /// <param name="stiltHeight"></param>
        /// <param name="coreHeight"></param>
        /// <param name="roofHeight"></param>
        public HeightData(bool isHeightControl, int bottomFloorCount, double bottomFloorHeight, double standardFloorHeight, double refugeFloorHeight,
            double siteHeight, double inOutHeight, double stiltHeight, double coreHeight, double craneHeight, double roofHeight)
        {
            // Property initializers run before this body, so MaxHeight already holds
            // MainViewModel.Instance.MaxHeight; this constructor derives every floor count from
            // that cap.
            IsHeightControl = isHeightControl;
            BottomFloorCount = bottomFloorCount;
            BottomFloorHeight = bottomFloorHeight;
            StandardFloorHeight = standardFloorHeight;
            RefugeFloorHeight = refugeFloorHeight;
            SiteHeight = siteHeight;
            InOutHeight = inOutHeight;
            StiltHeight = stiltHeight;
            CoreHeight = coreHeight;
            CraneHeight = craneHeight;
            RoofHeight = roofHeight;
            OtherHeight = 0;

            // Site, core and crane heights count against the cap only under height control;
            // otherwise OtherHeight stays 0 and the whole cap goes to the building.
            if (IsHeightControl)
                OtherHeight = OtherHeight + SiteHeight + CoreHeight + CraneHeight;
            MaxBuildingHeight = MaxHeight - OtherHeight;

            // One refuge floor per full 50 m, only above 100 m: a building height of 120 gives
            // (int)2.4 = 2, while exactly 100 gives 0.
            if (MaxBuildingHeight > 100)
                RefugeFloorCount = (int)(MaxBuildingHeight / 50);
            else RefugeFloorCount = 0;

            // Entry, stilt and roof heights hold no usable floors, so they are taken off before
            // floors are counted.
            MaxFuncHeight = MaxBuildingHeight - InOutHeight - StiltHeight - RoofHeight;

            // Truncation drops any leftover height. Example: cap 100, no height control, entry
            // 0.1, stilt 0, roof 0.3, one 4.5 m bottom floor and 3 m standard floors:
            // MaxFuncHeight 99.6, (99.6 − 4.5) / 3 = 31.7, so 31 standard floors.
            StandardFloorCount =
                (int)((MaxFuncHeight - BottomFloorCount * BottomFloorHeight - RefugeFloorCount * RefugeFloorHeight) / StandardFloorHeight);

            // With the example above this gives 1 + 0 + 31 = 32 floors.
            FloorCount = BottomFloorCount + RefugeFloorCount + StandardFloorCount;

            // Both heights use the counts just set. ArchHeight leaves out OtherHeight and
            // TotalHeight adds it; in the example ArchHeight is 93 + 4.5 + 0.1 + 0.3 = 97.9.
            ArchHeight = CalArchHeight();
            TotalHeight = CalTotalHeight();
        }

        /// <summary>
        /// 根据限高、标准层数、避难层数、底层层数、标准层高、避难层高、底层层高、场地高度、吊装口高度、出入口高度、转换层高度、核心筒高度、屋顶高度，实例化
        /// </summary>
        /// <param name="isHeightControl"></param>
        /// <param name="floorCount"></param>
        /// <param name="bottomFloorCount"></param>
        /// <param name="bottomFloorHeight"></param>
        /// <param name="standardFloorHeight"></param>
        /// <param name="refugeFloorHeight"></param>
        /// <param name="siteHeight"></param>
        /// <param name="inOutHeight"></param>
        /// <param name="stiltHeight"></param>
        /// <param name="coreHeight"></param>
        /// <param name="craneHeight"></param>
        /// <param name="roofHeight"></param>
        public HeightData(bool isHeightControl, int floorCount, int bottomFloorCount, double bottomFloorHeight,
            double standardFloorHeight, double refugeFloorHeight, double siteHeight, double inOutHeight, double stiltHeight,
            double coreHeight, double craneHeight, double roofHeight)
        {
            // Here the total floor count is given; Calculate splits it into standard and refuge
            // floors instead of deriving it from the cap.
            IsHeightControl = isHeightControl;
            FloorCount = floorCount;
            BottomFloorCount = bottomFloorCount;
            BottomFloorHeight = bottomFloorHeight;
            StandardFloorHeight = standardFloorHeight;
            RefugeFloorHeight = refugeFloorHeight;
            SiteHeight = siteHeight;
            InOutHeight = inOutHeight;
            StiltHeight = stiltHeight;
            CoreHeight = coreHeight;
            CraneHeight = craneHeight;
            RoofHeight = roofHeight;
            // Calculate reads every height assigned above, so it must stay last.
            Calculate();
        }

        /// <summary>
        /// 重新计算参数和总体高度
        /// </summary>
        public void Calculate()
        {
            // Recomputes OtherHeight and MaxBuildingHeight as the first constructor does, but
            // keeps FloorCount fixed and does not update MaxFuncHeight.
            OtherHeight = 0;

            if (IsHeightControl)
                OtherHeight = OtherHeight + SiteHeight + CoreHeight + CraneHeight;
            MaxBuildingHeight = MaxHeight - OtherHeight;

            // The non-floor heights go in as one sum, and OtherHeight is not included, so the
            // refuge split depends on the building body alone; the returned height (Item1) is
            // discarded.
            var result = CalRefugeHeight(StandardFloorHeight, RefugeFloorHeight, BottomFloorHeight, FloorCount, BottomFloorCount, InOutHeight + RoofHeight + StiltHeight);
            var standardFloorCount = result.Item2;
            var refugeFloorCount = result.Item3;
            RefugeFloorCount = refugeFloorCount;
            StandardFloorCount = standardFloorCount;

            // Call Calculate again after changing any count or height, since these two values are
            // only refreshed here or in a constructor.
            ArchHeight = CalArchHeight();
            TotalHeight = CalTotalHeight();
        }

        /// <summary>
        /// Copies counts, floor heights and the two totals. MaxHeight is not copied but comes from
        /// the initializer, so it reflects the current MainViewModel value. OtherHeight,
        /// MaxBuildingHeight and MaxFuncHeight stay 0. When these differ from the source, Equals
        /// returns false for the copy.
        /// </summary>
        public HeightData(HeightData heightData)
        {
            this.IsHeightControl = heightData.IsHeightControl;
            this.FloorCount = heightData.FloorCount;
            this.BottomFloorCount = heightData.BottomFloorCount;
            this.BottomFloorHeight = heightData.BottomFloorHeight;
            this.StandardFloorHeight = heightData.StandardFloorHeight;
            this.RefugeFloorHeight = heightData.RefugeFloorHeight;
            this.SiteHeight = heightData.SiteHeight;
            this.InOutHeight = heightData.InOutHeight;
            this.StiltHeight = heightData.StiltHeight;
            this.CoreHeight = heightData.CoreHeight;
            this.CraneHeight = heightData.CraneHeight;
            this.RoofHeight = heightData.RoofHeight;
            this.RefugeFloorCount = heightData.RefugeFloorCount;
            this.StandardFloorCount = heightData.StandardFloorCount;
            this.ArchHeight = heightData.ArchHeight;
            this.TotalHeight = heightData.TotalHeight;
        }

        /// <summary>
        /// Restores every saved value as given, without recalculating, so deserialized data keeps
        /// its stored derived values; the MaxHeight initializer still runs first, so
        /// MainViewModel.Instance is needed here too.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public HeightData(bool isHeightControl, int floorCount, int bottomFloorCount, int standardFloorCount, int refugeFloorCount,
            double bottomFloorHeight, double standardFloorHeight, double refugeFloorHeight, double siteHeight, double inOutHeight,
            double stiltHeight, double coreHeight, double craneHeight, double roofHeight, double maxHeight, double otherHeight,
            double maxBuildingHeight, double maxFuncHeight, double archHeight, double totalHeight)
        {
            this.IsHeightControl = isHeightControl;
            this.FloorCount = floorCount;
            this.BottomFloorCount = bottomFloorCount;
            this.StandardFloorCount = standardFloorCount;
            this.RefugeFloorCount = refugeFloorCount;
            this.BottomFloorHeight = bottomFloorHeight;
            this.StandardFloorHeight = standardFloorHeight;
            this.RefugeFloorHeight = refugeFloorHeight;
            this.SiteHeight = siteHeight;
            this.InOutHeight = inOutHeight;
            this.StiltHeight = stiltHeight;
            this.CoreHeight = coreHeight;
            this.CraneHeight = craneHeight;
            this.RoofHeight = roofHeight;
            this.MaxHeight = maxHeight;
            this.OtherHeight = otherHeight;
            this.MaxBuildingHeight = maxBuildingHeight;
            this.MaxFuncHeight = maxFuncHeight;
            this.ArchHeight = archHeight;
            this.TotalHeight = totalHeight;
        }

        /// <summary>
        /// Leaves the initializer defaults (one bottom floor; heights 4.5, 3, 3, 0.1, 5, 10, 0.3)
        /// and zero counts; derived values stay 0 until Calculate runs.
        /// </summary>
        public HeightData() { }

        /// <summary>
        /// 计算建筑主体的高度
        /// </summary>
        /// <returns></returns>
        public double CalArchHeight() => StandardFloorCount * StandardFloorHeight +
            BottomFloorCount * BottomFloorHeight + RefugeFloorCount * RefugeFloorHeight + InOutHeight + StiltHeight + RoofHeight;

        /// <summary>
        /// 计算楼栋最终高度
        /// </summary>
        /// <returns></returns>
        public double CalTotalHeight() => StandardFloorCount * StandardFloorHeight
                   + BottomFloorCount * BottomFloorHeight + RefugeFloorCount * RefugeFloorHeight + InOutHeight + StiltHeight + RoofHeight + OtherHeight;

        /// <summary>
        /// The runtime types must match exactly, so an instance of a derived class never equals a
        /// HeightData.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            return EqualsTo(obj as HeightData);
        }

        public override int GetHashCode()
        {
            // Only the floor counts, which Equals compares exactly, so equal data hash alike.
            return (BottomFloorCount, FloorCount, StandardFloorCount, RefugeFloorCount).GetHashCode();
        }

        /// <summary>
        /// Compares every public property found by reflection: doubles match within an absolute
        /// 1e-9 (3.0 and 3.0000000001 count as equal) and other types use object.Equals.
        /// </summary>
        private bool EqualsTo(HeightData other)
        {
            if (other == null)
                return false;

            // 通过反射获取属性信息
            var properties = GetType().GetProperties();

            foreach (var property in properties)
            {
                // 获取属性值
                object value1 = property.GetValue(this);
                object value2 = property.GetValue(other);

                // 对于浮点类型使用容差比较
                if (property.PropertyType == typeof(double))
                {
                    double v1 = (double)value1;
                    double v2 = (double)value2;

                    // 设置一个容差值 epsilon（根据需求可以调整这个值）
                    const double epsilon = 1e-9;

                    if (Math.Abs(v1 - v2) >= epsilon)
                        return false;
                }
                else
                {
                    // 一般类型使用 Equals 比较
                    if (!Equals(value1, value2))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Given the total floor count and the bottom floor count, this finds standard floors n and
        /// refuge floors m, about one refuge floor per 50 m of height. The two bottom-height terms
        /// in the numerator cancel, leaving 50·(layerCount − bottomCount) − layerCount·refugeHeight
        /// − notFunctionalHeight. Example: heights 3/3/4.5, 40 floors, 1 bottom, 0.4 other: 1829.6
        /// / 50 gives n = 36, m = 3, h = 121.9.
        /// </summary>
        public static (double ModifiedH, int ModifiedN, int ModifiedM) CalRefugeHeight(double standardHeight, double refugeHeight, double bottomHeight,
            int layerCount, int bottomCount, double notFunctionalHeight)
        {
            var n = (int)Math.Floor((50 * layerCount - 50 * bottomCount - bottomCount * bottomHeight - layerCount * refugeHeight
                + bottomHeight * bottomCount - notFunctionalHeight) / (50 + standardHeight - refugeHeight));
            var m = layerCount - n - bottomCount;
            var h = standardHeight * n + m * refugeHeight + bottomCount * bottomHeight + notFunctionalHeight;

            // Below 100 m there are no refuge floors: with 20 floors, n = 19, m = 0 and h = 57 +
            // 4.5 + 0.4 = 61.9.
            if (h < 100)
            {
                m = 0;
                n = layerCount - bottomCount - m;
                h = standardHeight * n + bottomHeight * bottomCount + notFunctionalHeight;
            }
            else if ((int)h / 50 > m)
            {
                // (int)h / 50 is integer division after truncation, so 121.9 gives 2. Here m rises
                // when that quotient exceeds m. In this branch and the next, h is not recomputed
                // after the ±1 step and still describes the split before it.
                m = m + 1;
                n = n - 1;
            }
            else
            {
                // In the 40-floor example 2 is not greater than 3, so this branch gives m = 2 and
                // n = 37, while h stays 121.9.
                m = m - 1;
                n = n + 1;
            }

            return (h, n, m);
        }
    }

    #endregion

    #region Unit

    /// <summary>
    /// MyUnit that also carries InterfaceEdge; both constructors copy a unit's sizes, tags, rooms,
    /// vectors, planes and edge segments, then set the corner points and call Initialize(true)
    /// last.
    /// </summary>
    public class InterfaceUnit : MyUnit
    {
        public MyLine InterfaceEdge { get; set; }
        /// <summary>
        /// Built from a plain MyUnit, InterfaceEdge is not set by this constructor.
        /// </summary>
        public InterfaceUnit(MyUnit myUnit)
        {
            this.Length = myUnit.Length;
            this.Depth = myUnit.Depth;
            this.InnerArea = myUnit.InnerArea;
            this.Tag = myUnit.Tag;
            this.SubTag = myUnit.SubTag;
            this.MutateTag = myUnit.MutateTag;
            this.Rooms = new List<MyRoom>();
            // Rooms go through the MyRoom copy constructor, so later edits to the source's rooms
            // do not reach this unit.
            foreach (var r in myUnit.Rooms)
            {
                this.Rooms.Add(new MyRoom(r));
            }
            this.UnitBaseOffsetVector = new MyVector(myUnit.UnitBaseOffsetVector);
            this.ProfileVectors = new List<MyVector>();
            foreach (var p in myUnit.ProfileVectors)
                this.ProfileVectors.Add(new MyVector(p));
            this.SetBuildingBaseOffset(myUnit.BuildingBaseOffsetVector);
            this.ChildWaySetUnitPlane(myUnit.UnitPlane);
            this.SetBaseBuildingPlane(myUnit.BaseBuildingPlane);
            // Edge segments are copied only when the source has them; otherwise this constructor
            // does not assign the list.
            if (myUnit.EdgeSegments != null)
            {
                this.EdgeSegments = new List<MyLine>();
                foreach (var v in myUnit.EdgeSegments)
                    this.EdgeSegments.Add(new MyLine(v));
            }

            this.SetUnitProfileCorner(myUnit.BaseUnitPoints);
            this.Initialize(true);
        }

        /// <summary>
        /// Same copy as the MyUnit constructor, plus InterfaceEdge copied through MyLine's
        /// constructor.
        /// </summary>
        public InterfaceUnit(InterfaceUnit unit)
        {
            this.Length = unit.Length;
            this.Depth = unit.Depth;
            this.InnerArea = unit.InnerArea;
            this.Tag = unit.Tag;
            this.SubTag = unit.SubTag;
            this.MutateTag = unit.MutateTag;
            this.Rooms = new List<MyRoom>();
            foreach (var r in unit.Rooms)
            {
                this.Rooms.Add(new MyRoom(r));
            }
            this.UnitBaseOffsetVector = new MyVector(unit.UnitBaseOffsetVector);
            this.ProfileVectors = new List<MyVector>();
            foreach (var p in unit.ProfileVectors)
                this.ProfileVectors.Add(new MyVector(p));
            this.SetBuildingBaseOffset(unit.BuildingBaseOffsetVector);
            this.ChildWaySetUnitPlane(unit.UnitPlane);
            this.SetBaseBuildingPlane(unit.BaseBuildingPlane);
            if (unit.EdgeSegments != null)
            {
                this.EdgeSegments = new List<MyLine>();
                foreach (var v in unit.EdgeSegments)
                    this.EdgeSegments.Add(new MyLine(v));
            }
            this.InterfaceEdge = new MyLine(unit.InterfaceEdge);

            this.SetUnitProfileCorner(unit.BaseUnitPoints);
            this.Initialize(true);
        }

        /// <summary>
        /// Copies every public property value from src to des using src's runtime property list.
        /// des must accept those properties, and a property without a set accessor makes SetValue
        /// throw. Reference-typed values are assigned as-is, not cloned.
        /// </summary>
        private void SynchronizationProperties(object src,object des)
        {
            var props = src.GetType().GetProperties();
            object value;
            foreach(var p in props)
            {
                value = p.GetValue(src);
                p.SetValue(des,value);
            }
        }
    }

    /// <summary>
    /// 房间类
    /// </summary>
    public class MyRoom
    {
        #region tempData
        /// <summary>
        /// 从房间轮廓线角点拾取的点集合
        /// </summary>
        private List<MyPoint> tempPoints { get; set; }
        #endregion

        #region UnitProfile

        /// <summary>
        /// 房间的平面
        /// </summary>
        public MyPlane RoomPlane { get; private set; }

        /// <summary>
        /// 真实房间轮廓线上的所有点
        /// </summary>
        public List<MyPoint> RealRoomPoints { get; private set; }

        /// <summary>
        /// 沿逆时针方向，房间轮廓线点集的向量数组
        /// </summary>
        public List<MyVector> ProfileVectors { get; private set; }

        /// <summary>
        /// 房间轮廓起始点相对于房间原点的位置向量即偏移量
        /// </summary>
        public MyVector RoomBaseOffsetVector { get; private set; }

        /// <summary>
        /// 所属户型的全局坐标相对于世界坐标系原点的位置向量即偏移量
        /// </summary>
        public MyVector UnitBaseOffsetVector { get; private set; }

        /// <summary>
        /// 所属户型的基准平面
        /// </summary>
        public MyPlane BaseUnitPlane { get; private set; }

        #endregion

        /// <summary>
        /// Label of the room's area type, stored as given.
        /// </summary>
        public string AreaTag { get; private set; }

        /// <summary>
        /// Area is stored as passed in, not computed from the outline.
        /// </summary>
        public double Area { get; private set; }

        /// <summary>
        /// Assigns every argument directly without copying or redrawing; tempPoints stays unset,
        /// because only the point-list constructor fills it.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public MyRoom(MyPlane roomPlane, List<MyPoint> realRoomPoints, List<MyVector> profileVectors,
            MyVector roomBaseOffsetVector, MyVector unitBaseOffsetVector, MyPlane baseUnitPlane, string areaTag, double area)
        {
            this.RoomPlane = roomPlane;
            this.RealRoomPoints = realRoomPoints;
            this.ProfileVectors = profileVectors;
            this.RoomBaseOffsetVector = roomBaseOffsetVector;
            this.UnitBaseOffsetVector = unitBaseOffsetVector;
            this.BaseUnitPlane = baseUnitPlane;
            this.AreaTag = areaTag;
            this.Area = area;
        }

        /// <summary>
        /// 由拾取的点集创建
        /// </summary>
        /// <param name="points"></param>
        /// <param name="unitBaseOffsetVector"></param>
        /// <param name="areaTag"></param>
        /// <param name="area"></param>
        /// <param name="baseOffsetVector"></param>
        public MyRoom(List<MyPoint> points, MyVector unitBaseOffsetVector, string areaTag, double area,
            MyVector? baseOffsetVector = null)
        {
            // A room built from picked points starts in MyPlane.Original as its unit plane;
            // SetBaseUnitPlane moves it later.
            BaseUnitPlane = MyPlane.Original;
            this.UnitBaseOffsetVector = new MyVector(unitBaseOffsetVector);
            this.AreaTag = areaTag;
            this.Area = area;
            // Without a given offset, the base offset is the first point minus the centroid, so
            // the room plane's origin sits at the centroid. Example: corners (0,0), (4,0), (4,3),
            // (0,3) give centroid (2, 1.5) and offset (−2, −1.5). An empty list makes Average
            // throw InvalidOperationException.
            if (baseOffsetVector != null)
                this.RoomBaseOffsetVector = new MyVector(baseOffsetVector.Value);
            else
            {
                var centerPoint = new MyPoint(points.Average(p => p.X), points.Average(p => p.Y), points.Average(p => p.Z));
                RoomBaseOffsetVector = points[0] - centerPoint;
            }

            // SetRoomPlane needs the unit offset and plane set above, and SetRoomProfileCorner
            // must come before Initialize because SetProfileVectors reads tempPoints.
            SetRoomPlane();
            SetRoomProfileCorner(points);
            Initialize();
        }

        /// <summary>
        /// 复制构造函数
        /// </summary>
        /// <param name="room"></param>
        public MyRoom(MyRoom room)
        {
            // Deep copy of planes, points and vectors; tempPoints is not copied.
            this.RoomPlane = new MyPlane(room.RoomPlane);

            this.RealRoomPoints = new List<MyPoint>();
            foreach (var p in room.RealRoomPoints)
                this.RealRoomPoints.Add(new MyPoint(p));

            this.ProfileVectors = new List<MyVector>();
            foreach (var v in room.ProfileVectors)
                this.ProfileVectors.Add(new MyVector(v));

            this.RoomBaseOffsetVector = new MyVector(room.RoomBaseOffsetVector);
            this.UnitBaseOffsetVector = new MyVector(room.UnitBaseOffsetVector);
            this.BaseUnitPlane = new MyPlane(room.BaseUnitPlane);
            this.AreaTag = room.AreaTag;
            this.Area = room.Area;
        }

        /// <summary>
        /// Turns the picked points into edge vectors, then rebuilds the world points from them.
        /// </summary>
        private void Initialize()
        {
            SetProfileVectors();
            DrawRoomProfile();
        }

        /// <summary>
        /// 返回房间轮廓点集和轮廓首尾相连的线
        /// </summary>
        /// <returns></returns>
        public void DrawRoomProfile()
        {
            // Starts at the room origin plus the base offset, measured along the plane axes, then
            // adds each edge vector in turn, giving one more point than there are vectors. With
            // origin (10,0,0), world axes, offset (−2,−1.5) and vectors (4,0), (0,3), (−4,0), the
            // points are (8,−1.5), (12,−1.5), (12,1.5), (8,1.5). The outline closes only if the
            // vectors return to the start.
            RealRoomPoints = new List<MyPoint>();

            MyPoint basePoint = this.RoomPlane.Origin +
                this.RoomBaseOffsetVector.DeltaX * this.RoomPlane.XAxis +
                this.RoomBaseOffsetVector.DeltaY * this.RoomPlane.YAxis +
                this.RoomBaseOffsetVector.DeltaZ * this.RoomPlane.ZAxis;

            RealRoomPoints.Add(basePoint);
            foreach (var v in this.ProfileVectors)
            {
                var deltaX = v.DeltaX;
                var deltaY = v.DeltaY;
                var deltaZ = v.DeltaZ;

                basePoint += this.RoomPlane.XAxis * deltaX
                    + this.RoomPlane.YAxis * deltaY
                    + this.RoomPlane.ZAxis * deltaZ;

                RealRoomPoints.Add(basePoint);
            }
        }

        /// <summary>
        /// 根据拾取的房间轮廓线角点顺序，把点录入点集
        /// </summary>
        /// <param name="points"></param>
        private void SetRoomProfileCorner(List<MyPoint> points)
        {
            // The points are copied, so later changes to the caller's list do not change this
            // room.
            this.tempPoints = new List<MyPoint>();
            foreach (var p in points)
            {
                this.tempPoints.Add(new MyPoint(p));
            }
        }

        /// <summary>
        /// 根据拾取的轮廓点集设置户型轮廓向量数组
        /// </summary>
        private void SetProfileVectors()
        {
            this.ProfileVectors = new List<MyVector>();

            // n points give n − 1 differences between neighbours; a closed outline needs the first
            // point repeated at the end, and fewer than two points give no vectors.
            for (int i = 0; i < tempPoints.Count - 1; i++)
            {
                var d = tempPoints[i + 1] - tempPoints[i];
                this.ProfileVectors.Add(d);
            }
        }

        /// <summary>
        /// The room origin is the unit plane's origin plus UnitBaseOffsetVector read along that
        /// plane's axes, and the axes are copied, so the room turns with its unit.
        /// </summary>
        private void SetRoomPlane()
        {
            var offset = this.UnitBaseOffsetVector.DeltaX * this.BaseUnitPlane.XAxis +
            this.UnitBaseOffsetVector.DeltaY * this.BaseUnitPlane.YAxis +
            this.UnitBaseOffsetVector.DeltaZ * this.BaseUnitPlane.ZAxis;
            var p = this.BaseUnitPlane.Origin + offset;
            this.RoomPlane = new MyPlane(p, this.BaseUnitPlane.XAxis, this.BaseUnitPlane.YAxis, this.BaseUnitPlane.ZAxis);
        }

        /// <summary>
        /// 设置房间所在户型的全局坐标系
        /// </summary>
        /// <param name="plane"></param>
        public void SetBaseUnitPlane(MyPlane plane)
        {
            // Only the unit frame changes; ProfileVectors are local, so the room plane and world
            // points are simply recomputed from them.
            this.BaseUnitPlane = new MyPlane(plane);
            SetRoomPlane();

            DrawRoomProfile();
        }

        /// <summary>
        /// 沿户型的Y轴,自身镜像
        /// </summary>
        public void SelfMirrorByYAxis()
        {
            // Negating every X component mirrors the outline about the plane's Y axis, e.g.
            // (4,0,0) becomes (−4,0,0); a mirror also reverses the direction of travel, so a
            // counterclockwise outline becomes clockwise.
            this.RoomBaseOffsetVector = new MyVector(this.RoomBaseOffsetVector.DeltaX * -1, this.RoomBaseOffsetVector.DeltaY, this.RoomBaseOffsetVector.DeltaZ);
            for (int i = 0; i < this.ProfileVectors.Count; i++)
                this.ProfileVectors[i] = new MyVector(this.ProfileVectors[i].DeltaX * -1, this.ProfileVectors[i].DeltaY, this.ProfileVectors[i].DeltaZ);
            // The unit offset is unchanged here, so the room plane keeps its place and only the
            // outline flips.
            SetRoomPlane();
            DrawRoomProfile();
        }

        /// <summary>
        /// 镜像户型的Location属性，户型在楼栋内部的方向镜像
        /// </summary>
        public void MirrorLocationInBuilding()
        {
            // Only the X part of the offset flips; RoomPlane and RealRoomPoints stay as they were
            // until SetRoomPlane() or SetBaseUnitPlane runs. MirrorInBuilding does this through
            // SelfMirrorByYAxis.
            this.UnitBaseOffsetVector = new MyVector(this.UnitBaseOffsetVector.DeltaX * -1, this.UnitBaseOffsetVector.DeltaY, this.UnitBaseOffsetVector.DeltaZ);
        }

        public void MirrorInBuilding()
        {
            // The location is mirrored first so the SetRoomPlane call inside SelfMirrorByYAxis
            // already uses the mirrored offset.
            MirrorLocationInBuilding();
            SelfMirrorByYAxis();
        }

        /// <summary>
        /// 设置房间的坐标系
        /// </summary>
        /// <param name="plane"></param>
        public void SetRoomPlane(MyPlane plane)
        {
            // The offset is stored as the world difference of the two origins, whereas
            // SetRoomPlane() reads it along BaseUnitPlane's axes; the two agree when those axes
            // are the world axes.
            this.RoomPlane = new MyPlane(plane);
            this.UnitBaseOffsetVector = this.RoomPlane.Origin - this.BaseUnitPlane.Origin;
            DrawRoomProfile();
        }
    }

    #endregion


    #endregion
}
