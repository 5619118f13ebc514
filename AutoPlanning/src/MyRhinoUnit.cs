/*
 * Describes a dwelling unit type by tag, interior and balcony dimensions, and the areas derived
 * from them. Its constructors cover preset dimensions for tags A and B, explicit dimensions, a
 * copy, and length and depth taken from a MyUnit. Areas are computed once at construction and do
 * not follow later property changes.
 */
using ViewModel;

namespace AutoPlanning
{
    /// <summary>
    /// 
    ///         # Letter. Length . Depth . Area . Balcomy length / depth / area . Unit Balcony area
    ///         Unit('A', 4.8, 10.0, 48.0, 0.0, 0.0, 0.0, 48.0),
    /// 
    /// </summary>
    [System.Obsolete]
    public class MyRhinoUnit
    {
        public string Tag { get; set; }

        // interior
        public double InteriorLength { get; set; }
        public double InteriorDepth { get; set; }
        public double InteriorArea { get; set; }

        // balcony
        public double BalconyLength { get; set; }
        public double BalconyDepth { get; set; }
        public double BalconyArea { get; set; }

        public double UnitArea { get; set; }

        public double UnitLength { get; set; }
        public double UnitDepth { get; set; }

        public MyRhinoUnit(string tag)
        {
            this.Tag = tag;

            // Only tags A and B have presets; any other tag leaves every length at zero, so all
            // areas come out 0. A gives an interior area of 4.8 × 10 = 48, and B gives 64.
            switch (Tag)
            {
                case "A":
                    InteriorLength = 4.8; InteriorDepth = 10; UnitLength = 4.8; UnitDepth = 10;
                    break;
                case "B":
                    InteriorLength = 6.4; InteriorDepth = 10; UnitLength = 6.4; UnitDepth = 10;
                    break;
            }
            BalconyLength = 0;
            BalconyDepth = 0;

            BalconyArea = 0;
            InteriorArea = InteriorLength * InteriorDepth;
            UnitArea = BalconyArea + InteriorArea;
        }

        // Constructors
        public MyRhinoUnit(string tag, double interiorLength, double interiorDepth, double unitLength, double unitDepth, double balconyLength = 0, double balconyDepth = 0)
        {
            Tag = tag;

            InteriorLength = interiorLength;
            InteriorDepth = interiorDepth;

            BalconyLength = balconyLength;
            BalconyDepth = balconyDepth;

            UnitLength = unitLength;
            UnitDepth = unitDepth;

            // area calculation
            InteriorArea = InteriorLength * InteriorDepth;
            BalconyArea = BalconyLength * BalconyDepth;
            UnitArea = InteriorArea + BalconyArea;
        }

        // Copy constructor
        public MyRhinoUnit(MyRhinoUnit unit)
        {
            Tag = unit.Tag;

            InteriorLength = unit.InteriorLength;
            InteriorDepth = unit.InteriorDepth;
            InteriorArea = unit.InteriorArea;

            BalconyLength = unit.BalconyLength;
            BalconyDepth = unit.BalconyDepth;
            BalconyArea = unit.BalconyArea;

            UnitLength = unit.UnitLength;
            UnitDepth = unit.UnitDepth;
            UnitArea = unit.UnitArea;
        }
        /// <summary>
        /// Only tag, length and depth are taken; the interior, balcony and area values stay 0.
        /// </summary>
        public MyRhinoUnit(MyUnit myUnit)
        {
            Tag = myUnit.Tag;

            UnitLength = myUnit.Length;
            UnitDepth = myUnit.Depth;
        }
    }
}
