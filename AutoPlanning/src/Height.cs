using MyToolkit;

namespace AutoPlanning
{
    /// <summary>
    /// Holds floor counts and heights, and derives architectural and total heights from them.
    /// </summary>
    public class Height
    {

        public int floorCount { get; set; }
        public double groundFloorHeight { get; set; }
        public double standardFloorHeight { get; set; }
        public double inOutHeight { get; set; } = 0.1;
        public double coreHeight { get; set; } = 5;
        public double craneHeight { get; set; } = 10;
        public double roofHeight { get; set; } = 0.3;
        public bool isAviation { get; set; }
        public double maxHeight { get; set; }
        private double otherHeight;
        private double maxBuildingHeight;
        public double siteHeight { get; set; }
        public double stiltHeight { get; set; }
        public double archHeight => CalArchHeight();
        public double totalHeight => CalTotalHeight();

        public Height(int floorCount, double groundFloorHeight, double standardFloorHeight) 
        {
            this.floorCount = floorCount;
            this.groundFloorHeight = groundFloorHeight;
            this.standardFloorHeight = standardFloorHeight;
            maxHeight = MySiteManager.Instance.MysiteObj.MaxHeight;
            otherHeight = 0;
            // Runs in the constructor, before any caller can set isAviation or siteHeight, so only
            // the roof branch is taken here; the heights below are worked out when read.
            if (isAviation)
            {
                otherHeight += siteHeight + coreHeight + craneHeight;
            }
            else 
            {
                otherHeight += roofHeight;
            }
            // Height left for the building itself below the site maximum; for example 100 max
            // minus 0.3 roof gives 99.7.
            maxBuildingHeight = maxHeight - otherHeight;
        }

        public double CalArchHeight() 
        {
            // Ground floor plus the remaining floors; 10 floors at 4.5 and 3 with defaults give
            // 4.5+27+0.1+0+0.3=31.9.
            return groundFloorHeight + (floorCount - 1) * standardFloorHeight + inOutHeight + stiltHeight + roofHeight;
        }

        public double CalTotalHeight() 
        {
            // The arch height, which holds the roof, plus the site, core and crane heights under
            // aviation control; 31.9 with the defaults.
            return CalArchHeight() + (isAviation ? siteHeight + coreHeight + craneHeight : 0);
        }

        public override string ToString()
        {
            return "HeightData(C#)";
        }
    }
}
