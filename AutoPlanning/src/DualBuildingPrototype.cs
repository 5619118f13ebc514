/*
 * Joins two building prototypes into one paired prototype, whose floor holds units from both sides
 * and whose height data comes from the left side.
 */
using ViewModel;
using System.Collections.Generic;

namespace AutoPlanning
{
    public class DualBuildingPrototype : BuildingPrototype
    {
        public BuildingPrototype LeftBuildingPrototype { get; set; }
        public BuildingPrototype RightBuildingPrototype { get; set; }

        public DualBuildingPrototype(BuildingPrototype leftBuildingPrototype, BuildingPrototype rightBuildingPrototype)
        {
            LeftBuildingPrototype = leftBuildingPrototype;
            RightBuildingPrototype = rightBuildingPrototype;

            // Only the left side's height data is used, so both sides share its floor and refuge
            // floor counts.
            HeightData = new HeightData(leftBuildingPrototype.HeightData);
            TypeTag = "双拼";
            // Tags "A" and "B" give "A+B", which is the key CalSolution looks the pair up by.
            Tag = leftBuildingPrototype.Tag + "+" + rightBuildingPrototype.Tag;
            UnitsOneFloor = new List<MyUnit>();
            foreach (var unit in leftBuildingPrototype.UnitsOneFloor)
            {
                // Left units come first, followed by right units, each one a new MyUnit built from
                // the source unit.
                UnitsOneFloor.Add(new MyUnit(unit));
            }

            foreach (var unit in rightBuildingPrototype.UnitsOneFloor)
            {
                UnitsOneFloor.Add(new MyUnit(unit));
            }
        }
    }
}
