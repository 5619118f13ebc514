/*
 * Derives the figures for one candidate building type from its per-floor unit areas and counts,
 * its floor count and its number of buildings. Refuge and standard floor counts come from the
 * first height-settings entry in InputViewModel. Level area, building area, total area and unit
 * count then follow, all computed once in the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using ViewModel;

namespace AutoPlanning
{
    public class PreBuildingDataRes
    {
        public string Tag { get; set; }
        public double[] UnitAreas { get; set; }        // 记录该单体的每个户型的面积
        /// <summary>
        /// UnitNums runs parallel to UnitAreas and must be at least as long.
        /// </summary>
        public int[] UnitNums { get; set; }   // 记录该单体的每个户型的户数
        public int BuildingNum { get; set; }
        public int FloorCount { get; set; }

        public int RefugeFloorCount { get; set; }
        public int StandardFloorCount { get; set; }

        // 户型层面积和
        public double LevelArea { get; set; }  //由UnitNums和UnitAreas计算得来的

        public double BuildingArea { get; set; } //LevelArea *  FloorCount 由LevelArea和地上楼层数计算得来的

        // 该建筑的户型总面积和，非含地下
        public double TotalArea { get; set; } //由LevelArea、FloorCount、BuildingNum共同计算得来的

        public int UnitNum { get; set; }

        //向建筑A添加给定的户型信息（面数，户数）
        public PreBuildingDataRes(string tag, IEnumerable<double> unitAreas, IEnumerable<int> unitNums, int level, int bNum)
        {
            Tag = tag;
            UnitAreas = unitAreas.ToArray();
            UnitNums = unitNums.ToArray();
            BuildingNum = bNum;
            FloorCount = level;

            LevelArea = 0;
            TotalArea = 0;
            UnitNum = 0;

            Initialize();
        }

        /// <summary>
        /// Refuge floors must be worked out first, because CalUnitNum subtracts them. Level area
        /// must come before total area.
        /// </summary>
        void Initialize()
        {
            CalRefuge();
            CalLevelArea();
            CalTotalArea();
            CalUnitNum();
        }

        void CalLevelArea()
        {
            double levelTotalArea = 0;
            for (int i = 0; i < UnitAreas.Length; i++)
            {
                levelTotalArea += UnitAreas[i] * UnitNums[i];
            }
            LevelArea = levelTotalArea;
        }

        void CalTotalArea()
        {
            // For example, areas {90, 120} with counts {2, 2} give a level area of 420. With 18
            // floors that is 7560, and with 3 buildings it is 22680. Refuge floors are included in
            // this area but not in UnitNum.
            BuildingArea = LevelArea * FloorCount;
            TotalArea = BuildingArea * BuildingNum;
        }

        void CalRefuge()
        {
            // Needs at least one height-settings entry. Its text values are parsed strictly, so
            // non-numeric text throws.
            var heightDataPrior = InputViewModel.Instance.HeightDataList[0];

            var bottomLayers = int.Parse(heightDataPrior.BottomFloorCount);
            double standHeight = double.Parse(heightDataPrior.StandardFloorHeight);
            double refugeHgeight = double.Parse(heightDataPrior.RefugeFloorHeight);
            double siteHeihgt = double.Parse(heightDataPrior.SiteHeight);
            double inOutHeight = double.Parse(heightDataPrior.InOutHeight);
            double FirstFloorHeight = double.Parse(heightDataPrior.BottomFloorHeight);
            double roofHeight = double.Parse(heightDataPrior.RoofHeight);
            double stiltHeight = double.Parse(heightDataPrior.StiltHeight);
            // Only the standard and refuge floor counts from the returned tuple are kept.
            var ret = HeightData.CalRefugeHeight(standHeight, refugeHgeight, FirstFloorHeight, FloorCount, bottomLayers, ((inOutHeight + roofHeight) + stiltHeight));
            var certainStandard = ret.Item2;
            var refuge = ret.Item3;
            StandardFloorCount = certainStandard;
            RefugeFloorCount = refuge;


        }

        void CalUnitNum()
        {
            var singleFloorUnitNum = UnitNums.Sum();
            // For example, 4 units per floor × (18 − 1) floors gives 68.
            UnitNum = singleFloorUnitNum * (FloorCount - RefugeFloorCount);
        }

        public override string ToString()
        {
            string res = "BuildingData{ ";

            res += "(";
            foreach (var num in UnitNums)
            {
                res += num.ToString() + ",";
            }
            // Drops the trailing comma. With no unit counts it removes the opening parenthesis
            // instead.
            res = res.Remove(res.Length - 1);
            res += ")";

            res += "; " + FloorCount + "层";
            res += "; " + BuildingNum + "栋 }";

            return res;
        }
    }
}
