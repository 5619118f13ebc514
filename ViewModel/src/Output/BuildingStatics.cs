/*
 * Holds figures for one building type; OutputViewModel.LoadData shows BuildingArea times
 * BuildingNumber as the type's total area.
 */
namespace ViewModel.Output
{
    public class BuildingStatics
    {
        public string Tag { get; set; }
        public double BuildingArea { get; set; }
        public int FloorCount { get; set; }
        public double Height { get; set; }
        public double BuildingNumber { get; set; }
        public double ThisTypeSumArea { get; set; }
        public int UnitNumber { get; set; }
    }
}
