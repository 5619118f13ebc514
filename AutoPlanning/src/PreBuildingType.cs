/*
 * Describes a candidate building type by its per-floor unit counts and areas and a level range.
 * The standard-floor area is computed at construction. Types are ordered by that area, then by
 * unit counts, then by unit areas, which gives sorting a deterministic order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModel;

namespace AutoPlanning
{
    public class PreBuildingType : IComparable<PreBuildingType>
    {
        public string Tag { get; set; }

        public List<int> UnitNums { get; set; }
        public List<double> UnitAreas { get; set; }

        public int LevelMin { get; set; }
        public int LevelMax { get; set; }

        public double SingleArea { get; set; }

        public PreBuildingType(string tag, List<int> unitNums, List<double> unitAreas, int levelMin, int levelMax)
        {
            Tag = tag;
            UnitNums = unitNums;
            UnitAreas = unitAreas;
            LevelMin = levelMin;
            LevelMax = levelMax;
            SingleArea = 0;

            CalSingleArea();
        }

        /// <summary>
        /// Adds up area × count per unit. For example, 90 × 2 + 120 × 2 = 420. Counts must be at
        /// least as long as areas.
        /// </summary>
        void CalSingleArea()
        {
            for (int i = 0; i < UnitAreas.Count; i++)
            {

                SingleArea += UnitAreas[i] * UnitNums[i];
            }
        }

        /// <summary>
        /// Two types compare equal only when area, counts and areas all match.
        /// </summary>
        public int CompareTo(PreBuildingType other)
        {
            int compareArea = this.SingleArea.CompareTo(other.SingleArea);

            if (compareArea != 0)
            {
                return compareArea;
            }

            // 如果建筑面积相同，比较 UnitNums 列表
            int compareUnitNums = CompareLists(this.UnitNums, other.UnitNums);
            if (compareUnitNums != 0)
            {
                return compareUnitNums;
            }

            // 如果前两个属性相同，比较 UnitAreas 列表
            int compareUnitAreas = CompareLists(this.UnitAreas, other.UnitAreas);

            return compareUnitAreas;
        }

        /// <summary>
        /// A null list sorts first. A shorter list sorts before a longer one regardless of its
        /// contents, and lists of the same length are compared element by element.
        /// </summary>
        int CompareLists<T>(List<T> list1, List<T> list2)
        {
            // 处理 null 列表的情况
            if (list1 == null && list2 == null) return 0;
            if (list1 == null) return -1;
            if (list2 == null) return 1;

            // 首先比较列表的长度
            if (list1.Count != list2.Count)
            {
                return list1.Count.CompareTo(list2.Count);
            }

            // 如果长度相同，逐一比较元素
            for (int i = 0; i < list1.Count; i++)
            {
                int comparison = Comparer<T>.Default.Compare(list1[i], list2[i]);
                if (comparison != 0)
                {
                    return comparison;
                }
            }

            // 如果所有元素都相同，则认为列表相等
            return 0;
        }

        public override string ToString()
        {
            string res = "BuildingType {";

            res += "户型数：";

            for (int i = 0; i < UnitNums.Count; i++)
            {
                int unitNum = UnitNums[i];
                double unitArea = UnitAreas[i];
                res += $"{unitArea} {unitNum}户, ";
            }
            // Removes the trailing ", ". With empty lists it trims the last two characters of the
            // label instead.
            res = res.Remove(res.Length - 2);
            // The doubled braces produce a literal closing brace after the area value.
            res += $"；标准层面积：{SingleArea}}}";

            return res;
        }
    }
}
