/*
 * Holds one storey's data: its own height, the ground elevation relative to the base datum, a
 * number and a LevelType that marks it as a bottom, standard or refuge floor.
 */
using System;

namespace AutoPlanning
{
    public class BuildingLevel
    {
        public double Height { set; get; }  //当前层的高度
        public double CurHeight { set; get; }   //地面相对于基考面的高度
        public double Number { set; get; }
        public LevelType Type { set; get; }
        /// <summary>
        /// Arguments come curHeight first and height second, the reverse of the property order, so
        /// callers must not swap them.
        /// </summary>
        public BuildingLevel(double curHeight,double height,double number,LevelType type) { 
            CurHeight= curHeight;
            Height = height;
            Number = number;
            Type = type;
        }
    }
}

namespace AutoPlanning
{
    public enum LevelType
    {
        BottomFloor,
        StandardFloor,
        RefugeFloor
    }
}
