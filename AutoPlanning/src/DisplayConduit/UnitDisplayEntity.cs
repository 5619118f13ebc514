/*
 * Holds one unit's display solid with its tag, color and owning building ID, and normalizes the
 * solid on construction so it shades correctly.
 */
using Rhino.Geometry;
using System;
using System.Drawing;
using Rhino;

namespace AutoPlanning.DisplayConduit
{
    public class UnitDisplayEntity
    {
        public Brep UnitBrep { get; set; }
        public string Tag { get; set; }

        public Color DisplayColor { get; set; }

        public string BuildingID { get; set; }

        public UnitDisplayEntity(Brep unitBrep, string tag, Color displayColor, string buildingID)
        {
            UnitBrep = unitBrep;
            Tag = tag;
            DisplayColor = displayColor;
            BuildingID = buildingID;

            BrepCorrection();
        }

        private void BrepCorrection()
        { 
            // Splits faces at kinks sharper than one degree, then flips an inward-facing solid so
            // its normals point out.
            UnitBrep.Faces.SplitKinkyFaces(Math.PI / 180, true);
            if (UnitBrep.SolidOrientation == BrepSolidOrientation.Inward)
            {
                // 反转实体的法向方向
                UnitBrep.Flip();
            }
        }

    }
}
