/*
 * Sizes residential schemes for a site: PreCalculator reads site area, residential and other floor
 * area, floor-area ratio and tolerance from MySiteManager and SettingManager, then enumerates
 * candidate building-type sets, per-type building counts and per-type floor counts. Its methods
 * share state through fields and depend on order: CalBTypeCombination, then SetCombination,
 * CalBNumRange, CalBNumPartition and CalBLevelCombination, each reading what the previous one
 * stored. PreCalSolution takes one index-aligned choice of types, floor counts and building counts
 * and totals units and areas when constructed. It derives coverage, floor-area ratio and parking
 * in CalOutput, offers validity checks, and maps its OutputData to view-model objects.
 */
using AutoPlanning;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Lifetime;
using System.Windows;
using System.Windows.Documents;
using ViewModel.Output;

namespace AutoPlanning
{
    public class PreCalculator
    {
        //建筑常规计算
        public double SiteArea;
        /// <summary>
        /// Residential floor area to spread over buildings; CalBNumRange divides it by single-floor
        /// areas and storeys to bound the building count.
        /// </summary>
        public double ResiArea;
        public double Far;
        /// <summary>
        /// Non-residential area added to the residential area in PreCalSolution.CalFar to give the
        /// capacity area.
        /// </summary>
        public double OtherArea;
        //全局控制
        public double Tolerance;
        //户型要求
        public List<double> UnitAreas;
        /// <summary>
        /// Target share for each unit type, index-aligned with UnitAreas;
        /// PreCalSolution.IsValidRatio compares it directly with percentages, so it is read on that
        /// 0–100 scale.
        /// </summary>
        public List<double> UnitRatios;
        //建筑
        public List<PreBuildingType> BuildingTypes;
        public List<PreBuildingType> CurCombination { get; set; }//当前建筑类型组合
        public List<List<PreBuildingType>> BTypeCombinations { get; set; }//户型组合
        public List<List<int>> BNumPartitionNums { get; set; }//建筑栋数划分
        /// <summary>
        /// Distinct count splits, one count per type in CurCombination order; the constructor's set
        /// compares lists by reference, and CalBNumPartition replaces it with a set that compares
        /// contents.
        /// </summary>
        public HashSet<List<int>> BNumPartitionSet { get; set; }
        public List<List<int>> BLevelCombinations { get; set; }//楼层数组合

        //方案
        private int typeNum;
        ////建筑数量
        private double sMin;
        private double sMax;
        private int maxLevel;
        /// <summary>
        /// Inclusive range of total building counts tried by CalBNumPartition, set by CalBNumRange.
        /// </summary>
        private int bNumMin;
        private int bNumMax;
        ////建筑楼层
        private int levelMin;
        private int levelMax;

        public List<PreCalSolution> SolutionList;

        public PreCalculator(List<double> unitAreas,
            List<double> unitRatios,
            List<PreBuildingType> buildingTypes)
        {
            this.SiteArea = MySiteManager.Instance.SiteArea;
            this.ResiArea = MySiteManager.Instance.CalBuildingArea;
            this.OtherArea = MySiteManager.Instance.OtherBuildingArea;
            this.Far = MySiteManager.Instance.AreaRatio;
            this.Tolerance = SettingManager.Instance.RatioTolerance;
            // Part count used by CalBNumPartition until SetCombination replaces it with the chosen
            // combination's size.
            this.typeNum = 3;

            this.UnitAreas = unitAreas;
            this.UnitRatios = unitRatios;
            this.BuildingTypes = buildingTypes;

            this.CurCombination = new List<PreBuildingType>();
            this.BTypeCombinations = new List<List<PreBuildingType>>();
            this.BNumPartitionNums = new List<List<int>>();
            this.BNumPartitionSet = new HashSet<List<int>>();

            this.SolutionList = new List<PreCalSolution>();
        }

        /// <summary>
        /// Keeps each subset of BuildingTypes whose size runs from a up to b - 1 (b is exclusive)
        /// and that passes IsValidCombination, replacing BTypeCombinations; e.g. a = 1, b = 3 tries
        /// subsets of one and of two types.
        /// </summary>
        public void CalBTypeCombination(int a, int b)
        {
            List<List<PreBuildingType>> combinations = new List<List<PreBuildingType>>();
            for (int i = a; i < b; i++)
            {
                var list1 = PermuAndCombin.Combinations<PreBuildingType>(BuildingTypes, i);
                var resultList1 = PermuAndCombin.ConvertToNestedList(list1);

                // Drops subsets that would leave some configured unit area with no units on any
                // floor.
                resultList1.RemoveAll(list => !IsValidCombination(list));
                if (resultList1.Count > 0)
                {
                    combinations.AddRange(resultList1);
                }
            }
            BTypeCombinations = combinations;
        }
        /// <summary>
        /// Valid only when, for every unit area configured in SettingManager, the per-floor unit
        /// counts summed over the combination's types are not zero; the IndexOf lookup expects each
        /// type's UnitAreas to list every configured area.
        /// </summary>
        public bool IsValidCombination(List<PreBuildingType> combination)
        {
            bool isValid = true;
            var list = SettingManager.Instance.UnitArea.Values.ToList();
            for (int i = 0; i < list.Count; i++)
            {
                double area = list[i];
                int nums = 0;
                foreach (PreBuildingType btype in combination)
                {
                    int index = btype.UnitAreas.IndexOf(area);
                    nums += btype.UnitNums[index];
                }
                if (nums == 0)
                {
                    isValid = false;
                    break;
                }
            }
            return isValid;
        }
        /// <summary>
        /// Must run before CalBNumRange, CalBNumPartition and CalBLevelCombination, which read
        /// CurCombination or typeNum.
        /// </summary>
        public void SetCombination(List<PreBuildingType> combination)
        {
            CurCombination = combination;
            typeNum = combination.Count;
        }
        /// <summary>
        /// Fewest buildings assumes every building is the largest type at the highest storey limit,
        /// most assumes the smallest type at that same limit; e.g. ResiArea 100000, single areas
        /// 500–1000 and max level 20 give 5 to 10. Math.Round rounds halves to even (7.5 → 8, 6.5 →
        /// 6), and an empty CurCombination makes Min and Max throw.
        /// </summary>
        public void CalBNumRange()
        {
            List<double> singlAreaList = CurCombination.Select(btype => btype.SingleArea).ToList();
            List<int> LevelMaxList = CurCombination.Select(btype => btype.LevelMax).ToList();
            sMin = singlAreaList.Min();
            sMax = singlAreaList.Max();
            maxLevel = LevelMaxList.Max();

            bNumMin = (int)Math.Round(ResiArea / sMax / maxLevel);
            bNumMax = (int)Math.Round(ResiArea / sMin / maxLevel);
        }
        /// <summary>
        /// For each total from bNumMin to bNumMax, Partition gathers sorted splits into typeNum
        /// positive parts, and each split is expanded into its orderings so position i is the count
        /// for CurCombination[i]. E.g. total 5 with two types gives [1,4] and [2,3], expanded to
        /// [1,4], [4,1], [2,3], [3,2]; totals below typeNum give no split.
        /// </summary>
        public void CalBNumPartition()
        {
            BNumPartitionNums = new List<List<int>>();
            for (int num = bNumMin; num <= bNumMax; num++)
            {
                List<int> currentPartition = new List<int>();
                Partition(num, typeNum, 1, currentPartition);
            }
            var newPartitionNums = new List<List<int>>();
            foreach (var partition in BNumPartitionNums)
            {
                newPartitionNums.AddRange(PermuAndCombin.ConvertToNestedList(PermuAndCombin.PermutationsNoneUnique(partition, partition.Count)));
            }

            // 使用HashSet<List<int>>处理去重
            BNumPartitionSet = new HashSet<List<int>>(newPartitionNums, new PreCalculator.ListEqualityComparer());

            BNumPartitionSet.RemoveWhere(list => list.Sum() > bNumMax);
        }
        /// <summary>
        /// Backtracking where each new part is at least the previous one (minValue = i), so every
        /// multiset of m positive parts summing to n is recorded once in non-decreasing order;
        /// currentPartition is shared and copied only when complete.
        /// </summary>
        void Partition(int n, int m, int minValue, List<int> currentPartition)
        {
            // 如果正好分成了 m 份，并且和为 n，那么这是一个有效的划分。
            if (m == 0 && n == 0)
            {
                BNumPartitionNums.Add(new List<int>(currentPartition));
                return;
            }
            // 如果 m 和 n 都大于 0，则继续递归。
            if (m > 0 && n > 0)
            {
                for (int i = minValue; i <= n; i++)
                {
                    currentPartition.Add(i);
                    Partition(n - i, m - 1, i, currentPartition);
                    // 回溯
                    currentPartition.RemoveAt(currentPartition.Count - 1);
                }
            }
        }

        /// <summary>
        /// Fills BLevelCombinations with the Cartesian product of each current type's LevelMin to
        /// LevelMax range, one floor count per type in CurCombination order.
        /// </summary>
        public void CalBLevelCombination()
        {
            BLevelCombinations = new List<List<int>>();
            GetLevelCombinations();
            Console.WriteLine("楼层数组合：{0}", BLevelCombinations.Count);
        }
        /// <summary>
        /// Called with no arguments it starts a fresh list, and each depth picks a floor count for
        /// CurCombination[depth]. E.g. ranges 10–11 and 18–18 give [10,18] and [11,18]; the result
        /// size is the product of the range widths, and a type with LevelMin above LevelMax yields
        /// nothing.
        /// </summary>
        void GetLevelCombinations(int depth = 0, List<int> currentCombination = null)
        {
            if (depth == 0 && currentCombination == null)
            {
                currentCombination = new List<int>();
            }
            if (depth == CurCombination.Count)
            {
                BLevelCombinations.Add(new List<int>(currentCombination));
                return;
            }
            PreBuildingType btype = CurCombination[depth];
            int MinLevel = btype.LevelMin;
            int MaxLevel = btype.LevelMax;
            for (int i = MinLevel; i <= MaxLevel; i++)
            {
                currentCombination.Add(i);
                GetLevelCombinations(depth + 1, currentCombination);
                // Backtrack
                currentCombination.RemoveAt(currentCombination.Count - 1);
            }
        }


        /// <summary>
        /// Two partitions are the same when they hold the same counts in the same order.
        /// </summary>
        public class ListEqualityComparer : IEqualityComparer<List<int>>
        {
            public bool Equals(List<int> x, List<int> y)
            {
                return x.SequenceEqual(y);
            }

            /// <summary>
            /// Order-sensitive hash consistent with SequenceEqual: [1,2] gives (17*31+1)*31+2 =
            /// 16370 while [2,1] differs; long lists overflow and wrap in the default unchecked
            /// context.
            /// </summary>
            public int GetHashCode(List<int> list)
            {
                return list.Aggregate(17, (hash, n) => hash * 31 + n);
            }
        }
    }


    /// <summary>
    /// One scheme built from three index-aligned lists of types, floor counts and building counts;
    /// areas and unit totals are computed in the constructor, while coverage, ratio and parking are
    /// filled only by CalOutput.
    /// </summary>
    public class PreCalSolution
    {
        public List<PreBuildingDataRes> BuildingList { get; set; }//当前建筑类型方案
        public List<PreUnitData> UnitList { get; set; }
        public double ResiBuildingArea { get; set; }//计算面积
        public double CapacityBuildingArea { get; set; }//计容面积
        public double CoverageArea { get; set; }//覆盖面积
        public double AreaRatio { get; set; }//容积率
        public double CoverageRatio { get; set; }//覆盖率
        public int BuildingNumTotal { get; set; }//建筑总栋数

        /// <summary>
        /// bLevels[i] and bNums[i] belong to bTypes[i].
        /// </summary>
        List<PreBuildingType> bTypes;
        List<int> bLevels;
        List<int> bNums;
        /// <summary>
        /// Supplies UnitAreas, UnitRatios, Tolerance, OtherArea and SiteArea.
        /// </summary>
        private PreCalculator calculator;
        /// <summary>
        /// Parking spaces from CalCarNum; stays 0 until CalOutput runs.
        /// </summary>
        private int carNum;

        public OutputData OutputData { get; set; }
        public PreCalSolution(List<PreBuildingType> bTypes,
            List<int> bLevels,
            List<int> bNums,
            PreCalculator calculator)
        {
            this.bTypes = bTypes;
            this.bLevels = bLevels;
            this.bNums = bNums;
            this.calculator = calculator;

            this.BuildingList = new List<PreBuildingDataRes>();
            this.UnitList = new List<PreUnitData>();
            this.ResiBuildingArea = 0;
            this.AreaRatio = 0;
            this.carNum = 0;
            // InitUnits and CalTotalArea read the BuildingList that InitBuildings fills, so
            // InitBuildings must run first.
            Initialize();
        }
        void Initialize()
        {
            InitBuildings();

            InitUnits();
            CalTotalArea();
        }

        /// <summary>
        /// Sets CoverageArea, CoverageRatio, BuildingNumTotal, CapacityBuildingArea, AreaRatio and
        /// carNum, none of which is filled before this runs.
        /// </summary>
        public void CalOutput()
        {
            CalCoverageData();
            CalBuildingNum();

            CalFar();

            CalCarNum();
        }

        void InitBuildings()
        {
            for (int i = 0; i < bTypes.Count; i++)
            {
                PreBuildingType bType = bTypes[i];
                List<int> bUnitDatasNum = bType.UnitNums;
                int numOfFloors = bLevels[i];
                int bNum = bNums[i];
                // Types with zero buildings are skipped, so BuildingList can be shorter than
                // bTypes and its indices no longer match bLevels and bNums.
                if (bNum != 0)
                {
                    PreBuildingDataRes buildingData = new PreBuildingDataRes(bType.Tag, bType.UnitAreas, bUnitDatasNum, numOfFloors, bNum);
                    BuildingList.Add(buildingData);
                }
            }
        }
        /// <summary>
        /// Sums, per unit-area slot, the unit count and unit area over all buildings, then turns
        /// both into percentage shares; slot i of each building's UnitAreas is added into slot i of
        /// calculator.UnitAreas, so the two orders must agree.
        /// </summary>
        void InitUnits()
        {
            int[] totalNums = new int[calculator.UnitAreas.Count];
            double[] totalAreas = new double[calculator.UnitAreas.Count];
            foreach (PreBuildingDataRes bdata in BuildingList)
            {
                for (int i = 0; i < bdata.UnitAreas.Length; i++)
                {
                    // Units of this area = units per floor × floors × buildings; e.g. 2 × 18 × 3 =
                    // 108 units, which at area 90 add 9720 to the area total.
                    int num = bdata.UnitNums[i] * bdata.StandardFloorCount * bdata.BuildingNum;
                    totalNums[i] = totalNums[i] += num;
                    totalAreas[i] += bdata.UnitAreas[i] * num;
                }
            }
            // With an empty BuildingList both totals are 0 and every share becomes NaN.
            CalRatio(totalNums, out double[] NumRatios, out double numTotal);
            CalRatio(totalAreas, out double[] AreaRatios, out double areaTotal);
            for (int i = 0; i < calculator.UnitAreas.Count; i++)
            {
                double area = calculator.UnitAreas[i];
                // The label comes from the configured unit-area key whose value equals this area
                // exactly.
                string unitName = SettingManager.Instance.UnitArea.FirstOrDefault(x => x.Value == area).Key;
                PreUnitData unitData = new PreUnitData(area);
                unitData.NameTag = "户型" + unitName;
                unitData.TotalNum = totalNums[i];
                unitData.NumRatio = NumRatios[i];
                unitData.TotalArea = totalAreas[i];
                unitData.AreaRatio = AreaRatios[i];
                UnitList.Add(unitData);
            }
        }
        void CalTotalArea()
        {
            ResiBuildingArea = 0;
            foreach (PreBuildingDataRes uds in BuildingList)
            {
                ResiBuildingArea += uds.TotalArea;
            }
        }
        /// <summary>
        /// Capacity area is residential plus other area, and the ratio is rounded to two decimals,
        /// e.g. (150000 + 10000) / 50000 = 3.2.
        /// </summary>
        void CalFar()
        {
            CapacityBuildingArea = ResiBuildingArea + calculator.OtherArea;
            AreaRatio = Math.Round(CapacityBuildingArea / calculator.SiteArea, 2);
        }
        /// <summary>
        /// Footprint is each building type's floor area times its building count; its ratio to site
        /// area is rounded to two decimals.
        /// </summary>
        void CalCoverageData()
        {
            CoverageArea = 0;
            foreach (PreBuildingDataRes uds in BuildingList)
            {
                CoverageArea += uds.LevelArea * uds.BuildingNum;
            }
            CoverageRatio = Math.Round(CoverageArea / calculator.SiteArea, 2);
        }
        /// <summary>
        /// Sums every entry in bNums, including zero counts left out of BuildingList.
        /// </summary>
        void CalBuildingNum()
        {
            BuildingNumTotal = bNums.Sum();
        }
        /// <summary>
        /// Spaces per unit: 0.4 below area 60, 0.8 from 60 to below 90, 1 from 90 to below 144, 1.2
        /// from 144 up; each unit type is rounded before summing, e.g. 105 units of area 70 give
        /// 84.
        /// </summary>
        void CalCarNum()
        {
            carNum = 0;
            foreach (PreUnitData unitData in UnitList)
            {
                double ratio = 0;
                if (unitData.Area < 60)
                {
                    ratio = 0.4;
                }
                else if (unitData.Area >= 60 && unitData.Area < 90)
                {
                    ratio = 0.8;
                }
                else if (unitData.Area >= 90 && unitData.Area < 144)
                {
                    ratio = 1;
                }
                else if (unitData.Area >= 144)
                {
                    ratio = 1.2;
                }
                carNum += (int)Math.Round(unitData.TotalNum * ratio);
            }
        }
        /// <summary>
        /// Uses count shares when SettingManager.Instance.SelectedUnit is 0 and area shares
        /// otherwise, and fails on the first share further than Tolerance from its target;
        /// UnitRatios is indexed like UnitList, and an empty UnitList passes.
        /// </summary>
        public bool IsValidRatio()
        {
            for (int i = 0; i < UnitList.Count; i++)
            {
                var ratio = SettingManager.Instance.SelectedUnit == 0 ? UnitList[i].NumRatio : UnitList[i].AreaRatio;
                if (Math.Abs(ratio - this.calculator.UnitRatios[i]) >this.calculator.Tolerance)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Accepts the residential area only within a band around the target floor-area ratio, less
        /// the counted share of other area, bounds included; e.g. site 50000, ratio 2.5, tolerance
        /// 0.02, other area 10000 at OutsideRatio 0.5 give 119000 to 121000.
        /// </summary>
        public bool IsValidArea(double tolerance = 0.02)
        {
            double otherArea = MySiteManager.Instance.OtherBuildingArea * MySiteManager.Instance.OutsideRatio;
            double maxArea = MySiteManager.Instance.SiteArea * (MySiteManager.Instance.AreaRatio + tolerance) - otherArea;
            double minArea = MySiteManager.Instance.SiteArea * (MySiteManager.Instance.AreaRatio - tolerance) - otherArea;
            if (ResiBuildingArea > maxArea || ResiBuildingArea < minArea)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// When limiting is on, the area shares (percent) of units no larger than SMLimit must add
        /// up to at least SMRatio × 100, so SMRatio is a fraction; e.g. 0.7 needs 70.
        /// </summary>
        public bool IsValidSMRatio()
        {
            if (SettingManager.Instance.IsSMLimited)
            {
                double RatioSM = 0;
                foreach (PreUnitData ud in UnitList)
                {
                    if (ud.Area <= SettingManager.Instance.SMLimit)
                    {
                        RatioSM += ud.AreaRatio;
                    }
                }
                if (RatioSM < SettingManager.Instance.SMRatio * 100)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Each entry as a percentage of the sum; a sum of zero with all-zero entries gives NaN
        /// shares.
        /// </summary>
        void CalRatio(double[] nums, out double[] ratios, out double total)
        {
            total = nums.Sum();
            ratios = new double[nums.Length];
            for (int i = 0; i < nums.Length; i++)
            {
                ratios[i] = nums[i] / total * 100;
            }
        }
        /// <summary>
        /// total is a double, so the division is not integer division, e.g. 1 of 3 gives 33.33….
        /// </summary>
        void CalRatio(int[] nums, out double[] ratios, out double total)
        {
            total = nums.Sum();
            ratios = new double[nums.Length];
            for (int i = 0; i < nums.Length; i++)
            {
                ratios[i] = nums[i] / total * 100;
            }
        }

        /// <summary>
        /// Must run before CalOutputToViewModel, which reads OutputData.
        /// </summary>
        public void CalOutputDataInitialize()
        {
            OutputData = new OutputData(this);
        }

        /// <summary>
        /// Titles the scheme 1-based (i = 0 gives "方案 1") and shows coverage as a whole percent,
        /// e.g. 0.35 → "35 %"; Convert.ToInt32 rounds halves to even.
        /// </summary>
        public CalculateData CalOutputToViewModel(int i)
        {
            CalculateData data = new CalculateData();
            data.Tag = i; //可以用于标记方案序号
            data.Title = "方案 " + (i + 1);
            data.AreaRatio = this.OutputData.AreaRatio.ToString("F2");
            data.CoverageRatio = Convert.ToInt32(this.OutputData.CoverageRatio*100).ToString() + " %";
            data.BuildingNumTotal = this.OutputData.BuildingNumTotal.ToString();
            // Unqualified BuildingStatics and UnitStatics here resolve to the AutoPlanning types,
            // because names in the enclosing namespace are found before those brought in by using
            // directives.
            foreach (BuildingStatics bs in this.OutputData.BuildingDatas)
            {
                data.BuildingDatas.Add(BuildingOutputToViewModel(bs));
            }
            foreach (UnitStatics us in this.OutputData.UnitDatas)
            {
                data.UnitDatas.Add(UnitOutputToViewModel(us));
            }
            return data;
        }

        /// <summary>
        /// Copies field by field into the view-model type of the same name; the fully qualified
        /// names keep the two BuildingStatics types apart.
        /// </summary>
        ViewModel.Output.BuildingStatics BuildingOutputToViewModel(AutoPlanning.BuildingStatics buildingData)
        {
            ViewModel.Output.BuildingStatics data = new ViewModel.Output.BuildingStatics()
            {
                Tag = buildingData.Tag,
                BuildingArea = buildingData.BuildingArea,
                FloorCount = buildingData.FloorCount,
                Height = buildingData.Height,
                BuildingNumber = buildingData.BuildingNumber,
                ThisTypeSumArea = buildingData.ThisTypeSumArea,
                UnitNumber = buildingData.UnitNumber
            };
            return data;
        }

        ViewModel.Output.UnitStatics UnitOutputToViewModel(AutoPlanning.UnitStatics unitData)
        {
            ViewModel.Output.UnitStatics data = new ViewModel.Output.UnitStatics()
            {
                NameTag = unitData.NameTag,
                UnitArea = unitData.UnitArea,
                UnitNumber = unitData.UnitNumber,
                ThisTypeSumArea = unitData.ThisTypeSumArea,
                UnitNumRatio = unitData.UnitNumRatio,
                UnitAreaRatio = unitData.UnitAreaRatio,
            };
            return data;
        }
    }

    /// <summary>
    /// Totals for one unit area, filled by PreCalSolution.InitUnits; NumRatio and AreaRatio are
    /// percentages of all units and of all unit area.
    /// </summary>
    public class PreUnitData
    {
        // 户型名称
        public string NameTag { get; set; }
        // 单位面积
        public double Area { get; set; }
        // 户型总数
        public int TotalNum { get; set; }
        // 户型数量占比
        public double NumRatio { get; set; }
        // 户型总面积
        public double TotalArea { get; set; }
        // 户型面积占比
        public double AreaRatio { get; set; }

        /// 户型数据
        public PreUnitData(double area)
        {
            this.NameTag = "";
            this.Area = area;
            this.TotalNum = 0;
            this.NumRatio = 0;
            this.TotalArea = 0;
            this.AreaRatio = 0;
        }
    }
}
