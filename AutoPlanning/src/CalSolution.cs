/*
 * Computes the statistics for one candidate planning scheme from a count of buildings per
 * prototype tag. The constructor resolves prototypes by tag and seeds zeroed totals from the
 * global unit type library. It then accumulates building, unit and area-range figures and turns
 * each set into percentage shares. CalCompleteData must run before IsValidSolution, because
 * validation reads AreaRatio, and CalOutputDataInitialize must run before CalOutputToViewModel,
 * which reads OutputData. Validation compares the shares with the global settings and the site
 * targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModel;
using ViewModel.Output;

namespace AutoPlanning
{
    public class CalSolution
    {
        public string ID { get; set; }
        public Dictionary<string, BuildingPrototype> Prototypes { get; set; } 
        /// <summary>
        /// Number of buildings per prototype tag; every key must also be a Tag in Prototypes, or
        /// the lookups in CalStatics and the area methods throw.
        /// </summary>
        public Dictionary<string, double> BuildingNums { get; set; } 
        public Dictionary<string, double> BuildingNumRatio { get; set; } = new Dictionary<string, double>();
        public int BuildingNumTotal { get; set; }
        public Dictionary<string, double> BuildingAreas { get; set; } = new Dictionary<string, double>();
        public Dictionary<string, double> BuildingAreaRatio { get; set; } = new Dictionary<string, double>();
        public double BuildingAreaTotal { get; set; }
        public Dictionary<string, double> BuildingUnitNums { get; set; } = new Dictionary<string, double>();
        public Dictionary<string, double> UnitNums { get; set; } = new Dictionary<string, double>();
        public Dictionary<string, double> UnitNumRatio { get; set; } = new Dictionary<string, double>();
        public int UnitNumTotal { get; set; }
        public Dictionary<string, double> UnitAreas { get; set; } = new Dictionary<string, double>();
        public Dictionary<string, double> UnitAreaRatio { get; set; } = new Dictionary<string, double>();
        public double UnitAreaTotal { get; set; }
        public double CapacityBuildingArea { get; set; }
        public double CoverageArea { get; set; }
        public double AreaRatio { get; set; }
        public double CoverageRatio { get; set; }
        public OutputData OutputData { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>
        /// Unit counts keyed by each unit's AreaRange string, so unit types that share a range are
        /// pooled into one bucket.
        /// </summary>
        private Dictionary<string, double> ARUnitNums = new Dictionary<string, double>();
        private Dictionary<string, double> ARUnitNumRatio = new Dictionary<string, double>();
        private Dictionary<string, double> ARUnitAreas = new Dictionary<string, double>();
        private Dictionary<string, double> ARUnitAreaRatio = new Dictionary<string, double>();

        public CalSolution(Dictionary<string, double> buildingNums, List<BuildingPrototype> prototypes, string id = null)
        {
            NewID(id);
            BuildingNums = buildingNums;
            Prototypes = new Dictionary<string, BuildingPrototype>();
            // Prototype tags must be unique, since Dictionary.Add throws on a repeated key.
            SetPrototype(prototypes);

            Initialize();
            CalStatics();
        }

        private void NewID(string id = null)
        {
            ID = id ?? Guid.NewGuid().ToString();
        }

        private void SetPrototype(List<BuildingPrototype> prototypes)
        {
            foreach (var prototype in prototypes)
            {
                Prototypes.Add(prototype.Tag, prototype);
            }
        }

        private void Initialize()
        {
            foreach (var key in BuildingNums.Keys)
            {
                BuildingAreas.Add(key, 0);
            }

            // Every library unit type gets a zero entry up front so CalStatics can use +=; a unit
            // on a prototype floor whose Tag+SubTag is absent here makes that indexer throw.
            foreach (var unit in EditViewModel.Instance.UnitTypeLibrary)
            {
                string key = unit.Tag + unit.SubTag;
                UnitNums.Add(key, 0);
                UnitAreas.Add(key, 0);
            }

            // Several unit types can share an area range; the Contains check keeps a single bucket
            // per range.
            foreach (var unit in EditViewModel.Instance.UnitTypeLibrary)
            {
                string key = unit.AreaRange.ToString();
                if (!ARUnitAreas.Keys.Contains(key))
                {
                    ARUnitNums.Add(key, 0);
                    ARUnitAreas.Add(key, 0);
                }
            }
        }

        private void CalStatics()
        {
            foreach (var tag in BuildingNums.Keys)
            {
                double num = BuildingNums[tag];
                var prototype = Prototypes[tag];
                var unitsOneFloor = prototype.UnitsOneFloor;
                BuildingAreas[tag] += num * prototype.Area;

                var hdata = prototype.HeightData;
                // Refuge floors hold no units: 2 buildings with 4 units per floor, 30 floors and 2
                // refuge floors give 2*4*28 = 224.
                BuildingUnitNums.Add(tag, num * unitsOneFloor.Count * (hdata.FloorCount - hdata.RefugeFloorCount));
                foreach (var unit in unitsOneFloor)
                {
                    string unitTag = unit.Tag + unit.SubTag;
                    string arKey = unit.AreaRange.ToString();
                    // Each unit position counts once per non-refuge floor of every building of
                    // this tag: with GrossArea 90, num 2 and 28 such floors, n is 56 and area is
                    // 5040.
                    double area = unit.GrossArea * num * (hdata.FloorCount - hdata.RefugeFloorCount);
                    double n = num * (hdata.FloorCount - hdata.RefugeFloorCount);
                    UnitAreas[unitTag] += area;
                    UnitNums[unitTag] += n;
                    ARUnitAreas[arKey] += area;
                    ARUnitNums[arKey] += n;
                }
            }

            // The totals come out of CalRatio; the int casts truncate any fractional building or
            // unit count.
            BuildingNumRatio = CalRatio(BuildingNums, out double buildingNumTotal);
            BuildingNumTotal = (int)buildingNumTotal;
            BuildingAreaRatio = CalRatio(BuildingAreas, out double sum);
            BuildingAreaTotal = sum;
            UnitAreaRatio = CalRatio(UnitAreas, out double sum1);
            UnitAreaTotal = sum1;
            UnitNumRatio = CalRatio(UnitNums, out double sum2);
            UnitNumTotal = (int) sum2;
            ARUnitAreaRatio = CalRatio(ARUnitAreas, out _);
            ARUnitNumRatio = CalRatio(ARUnitNums, out _);
        }

        private Dictionary<string, double> CalRatio(Dictionary<string, double> values, out double sum)
        {
            sum = 0;
            Dictionary<string, double> result = new Dictionary<string, double>();
            foreach (var value in values.Values)
            {
                sum += Convert.ToDouble(value);
            }

            foreach (var tag in values.Keys)
            {
                // Shares are percentages rounded to two decimals: values {A: 3, B: 1} give sum 4
                // and shares A 75, B 25; an all-zero input gives every share 0 instead of dividing
                // by zero.
                double ratio = sum == 0 ? 0 : Math.Round(Convert.ToDouble(values[tag]) / sum * 100, 2);
                result.Add(tag, ratio);
            }

            return result;
        }

        public bool IsValidSolution()
        {
            Dictionary<string, double> unitRatio;
            Dictionary<string, double> arRatio;
            // A SelectedUnit of 0 checks the shares by unit count; any other value checks them by
            // area.
            if (SettingManager.Instance.SelectedUnit == 0)
            {
                unitRatio = UnitNumRatio;
                arRatio = ARUnitNumRatio;
            }
            else
            {
                unitRatio = UnitAreaRatio;
                arRatio = ARUnitAreaRatio;
            }

            // 套数或面积配比检查
            foreach (var tag in arRatio.Keys)
            {
                // UnitRatio in the settings must hold every area-range key; a deviation exactly
                // equal to the tolerance already fails, because the test is >=.
                if (Math.Abs(arRatio[tag] - SettingManager.Instance.UnitRatio[tag]) >=
                    SettingManager.Instance.RatioTolerance)
                {
                    return false;
                }
            }

            // 容积率检查
            if (Math.Abs(AreaRatio - MySiteManager.Instance.AreaRatio) > 0.1)
            {
                // AreaRatio stays 0 until CalCompleteData has run, so calling this earlier
                // compares the site target against 0.
                return false;
            }

            if (SettingManager.Instance.IsSMLimited)
            {
                // Sums the percentage shares of the unit types whose GrossArea is at most SMLimit;
                // SMRatio is a fraction, so a value of 0.3 requires at least 30 percent.
                double lessThanSMlimitRatio = 0;
                foreach (var unit in EditViewModel.Instance.UnitTypeLibrary)
                {
                    double area = unit.GrossArea;
                    string key = unit.Tag + unit.SubTag;
                    if (area <= SettingManager.Instance.SMLimit)
                    {
                        // unitRatio is keyed by Tag+SubTag, matching the entries Initialize
                        // created from the same library.
                        lessThanSMlimitRatio += unitRatio[key];
                    }
                }

                if (lessThanSMlimitRatio < SettingManager.Instance.SMRatio * 100)
                {
                    return false;
                }
            }

            return true;
        }

        public void CalCompleteData()
        {
            CalTotalArea();
            CalGroundArea();
            // Both ratios divide by the site area and round to two decimals; for example, 150000
            // over 50000 gives 3.
            AreaRatio = Math.Round(CapacityBuildingArea / MySiteManager.Instance.SiteArea, 2);
            CoverageRatio = Math.Round(CoverageArea / MySiteManager.Instance.SiteArea, 2);
        }

        private void CalTotalArea()
        {
            double sum = 0;
            foreach (string tag in BuildingNums.Keys)
            {
                sum += Prototypes[tag].Area * BuildingNums[tag];
            }

            // Other buildings add to the capacity area only in the proportion OutsideRatio.
            CapacityBuildingArea = sum + MySiteManager.Instance.OtherBuildingArea * MySiteManager.Instance.OutsideRatio;
        }

        private void CalGroundArea()
        {
            double sum = 0;
            foreach (string tag in BuildingNums.Keys)
            {
                // Coverage uses each prototype's SingleArea, not its Area, times the number of
                // buildings.
                sum += Prototypes[tag].SingleArea * BuildingNums[tag];
            }

            CoverageArea = sum;
        }

        public void CalOutputDataInitialize()
        {
            // OutputData is built from the current state, so it should follow CalCompleteData and
            // must precede CalOutputToViewModel.
            OutputData = new OutputData(this);
        }

        public CalculateData CalOutputToViewModel(int i)
        {
            // Title numbers schemes from 1, while Tag keeps the zero-based index i; CoverageRatio
            // is shown as a whole percent, and Convert.ToInt32 rounds, so 0.256 becomes "26 %".
            var newCalData = new CalculateData
            {
                Tag = i, 
                Title = "方案 " + (i + 1),
                AreaRatio = OutputData.AreaRatio.ToString("F2"),
                CoverageRatio = Convert.ToInt32(OutputData.CoverageRatio * 100) + " %",
                BuildingNumTotal = OutputData.BuildingNumTotal.ToString()
            };

            foreach (var buildingData in OutputData.BuildingDatas)
            {
                newCalData.BuildingDatas.Add(BuildingOutputToViewModel(buildingData));
            }

            foreach (var unitData in OutputData.UnitDatas)
            {
                newCalData.UnitDatas.Add(UnitOutputToViewModel(unitData));
            }

            newCalData.IsSelected = IsSelected;
            return newCalData;
        }

        /// <summary>
        /// Copies each field one to one from the calculation type into the view model type of the
        /// same name.
        /// </summary>
        private ViewModel.Output.BuildingStatics BuildingOutputToViewModel(AutoPlanning.BuildingStatics buildingData)
        {
            return new ViewModel.Output.BuildingStatics
            {
                Tag = buildingData.Tag,
                BuildingArea = buildingData.BuildingArea,
                FloorCount = buildingData.FloorCount,
                Height = buildingData.Height,
                BuildingNumber = buildingData.BuildingNumber,
                ThisTypeSumArea = buildingData.ThisTypeSumArea,
                UnitNumber = buildingData.UnitNumber
            };
        }

        /// <summary>
        /// Copies each unit statistic field one to one; the ratios are passed through as they are,
        /// with no rounding or formatting.
        /// </summary>
        private ViewModel.Output.UnitStatics UnitOutputToViewModel(AutoPlanning.UnitStatics unitData)
        {
            return new ViewModel.Output.UnitStatics
            {
                NameTag = unitData.NameTag,
                UnitArea = unitData.UnitArea,
                UnitNumber = unitData.UnitNumber,
                ThisTypeSumArea = unitData.ThisTypeSumArea, 
                UnitNumRatio = unitData.UnitNumRatio, 
                UnitAreaRatio = unitData.UnitAreaRatio
            };
        }
    }
}
