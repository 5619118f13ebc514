/*
 * Holds figures for one unit type; NameTag starts empty, and LoadData prints the areas and ratios
 * with two decimals.
 */
namespace ViewModel.Output
{
    public class UnitStatics
    {
        public string NameTag { get; set; } = "";
        public double UnitArea { get; set; }
        public int UnitNumber { get; set; }
        public double ThisTypeSumArea { get; set; }
        public double UnitAreaRatio { get; set; }
        public double UnitNumRatio { get; set; }
    }
}
