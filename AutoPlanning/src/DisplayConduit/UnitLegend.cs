/*
 * Pairs a unit tag with the color that marks it in the on-screen legend.
 */
using System.Drawing;

namespace AutoPlanning.DisplayConduit
{
    public class UnitLegend
    {
        public string Tag { get; set; }

        public Color Color { get; set; }

        public UnitLegend(string tag, Color color)
        { 
            Tag = tag;
            Color = color;
        }
    }
}
