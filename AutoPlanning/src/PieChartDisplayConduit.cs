/*
 * Paints caller-owned pie-chart geometry onto the viewport after document objects.
 * CalculateBoundingBox enlarges the view extents to cover every slice, dot, backing brep and
 * label. PostDrawObjects draws the layers in the order slices, dots, backing, labels, skipping any
 * whose Show flag is off. All four flags start true and can be flipped between redraws.
 */
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Collections.Generic;

namespace AutoPlanning
{
    /// <summary>
    /// Draws pie-chart slices, their legend dots, a white backing and labels as a viewport overlay.
    /// </summary>
    public class PieChartDisplayConduit : Rhino.Display.DisplayConduit
    {
        /// <summary>
        /// Slice breps; the list index picks the palette colour.
        /// </summary>
        private List<Brep> _geos;
        /// <summary>
        /// Legend dots; dot i takes slice i's colour, so both lists must be in the same order for
        /// the legend to match.
        /// </summary>
        private List<Brep>_dots;
        private List<Brep>_back;
        private List<Text3d>_texts;

        /// <summary>
        /// A false flag skips drawing that layer but leaves it in the bounding box.
        /// </summary>
        public bool ShowGeos { get; set; }
        public bool ShowDots { get; set; }
        public bool ShowBack { get; set; }
        public bool ShowTexts { get; set; }
        /// <summary>
        /// The lists are kept by reference, so caller edits show on the next redraw.
        /// </summary>
        public PieChartDisplayConduit(List<Brep> geos, List<Brep> dots, List<Brep> back, List<Text3d> texts) 
        {
            _geos = geos;
            _dots = dots;
            _back = back;
            _texts = texts;
            ShowGeos = true;
            ShowDots = true;
            ShowBack = true;
            ShowTexts = true;
        }

        /// <summary>
        /// Every list is included regardless of the Show flags, and none may be null, as each is
        /// enumerated unchecked. The non-accurate box is quicker and may be somewhat larger.
        /// </summary>
        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            base.CalculateBoundingBox(e);
            foreach (Brep geo in _geos)
            {
                e.IncludeBoundingBox(geo.GetBoundingBox(false));
            }
            foreach (Brep geo in _dots)
            {
                e.IncludeBoundingBox(geo.GetBoundingBox(false));
            }
            foreach (Brep geo in _back)
            {
                e.IncludeBoundingBox(geo.GetBoundingBox(false));
            }
            foreach (Text3d text in _texts)
            {
                e.IncludeBoundingBox(text.BoundingBox);
            }
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            base.PostDrawObjects(e);
            // The materials are built afresh on each redraw. The switch covers every value of i,
            // so no material is left without a diffuse colour.
            List<DisplayMaterial> materials = new List<DisplayMaterial>();
            // Six fixed slice colours; slice i and dot i share colour i % 6, so the colours repeat
            // past six slices.
            for (int i =0; i < 6; i++)
            {
                DisplayMaterial material = new DisplayMaterial();
                switch (i) 
                {
                    case 0:
                        material.Diffuse = System.Drawing.Color.FromArgb(255, 195, 0);
                        break;
                    case 1:
                        material.Diffuse = System.Drawing.Color.FromArgb(101, 206, 214);
                        break;
                    case 2:
                        material.Diffuse = System.Drawing.Color.FromArgb(84, 153, 233);
                        break;
                    case 3:
                        material.Diffuse = System.Drawing.Color.FromArgb(103, 115, 180);
                        break;
                    case 4:
                        material.Diffuse = System.Drawing.Color.FromArgb(82, 116, 255);
                        break;
                    case 5: 
                        material.Diffuse = System.Drawing.Color.FromArgb(46, 62, 151);
                        break;
                }
                materials.Add(material);

            }

            if (ShowGeos)
            {
                for (int i = 0;i < _geos.Count; i++)
                {
                    Brep geo = _geos[i];
                    // With seven slices, slices 0 to 5 get colours 0 to 5, then slice 6 wraps back
                    // to colour 0.
                    e.Display.DrawBrepShaded(geo, materials[i % materials.Count]);
                }
            }
            if (ShowDots)
            {
                for (int i = 0; i < _dots.Count; i++)
                {
                    Brep dot = _dots[i];
                    e.Display.DrawBrepShaded(dot,materials[i % materials.Count]);
                }
            }
            if ( ShowBack )
            {
                // One material is shared by all backing breps.
                DisplayMaterial back_material = new DisplayMaterial();
                // Emission makes the backing render pure white regardless of scene lighting.
                back_material.Emission = System.Drawing.Color.FromArgb(255, 255, 255);
                foreach ( Brep brep in _back)
                {
                    e.Display.DrawBrepShaded(brep, back_material);
                }
            }
            if ( ShowTexts )
            {
                // Labels all draw in one dark grey; height and plane come from each Text3d.
                foreach (Text3d text in _texts)
                {
                    e.Display.Draw3dText(text, System.Drawing.Color.FromArgb(67,67,67));
                }
            }
        }
    }
}
