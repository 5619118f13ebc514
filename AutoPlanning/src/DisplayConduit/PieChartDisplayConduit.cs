/*
 * Draws caller-supplied breps and 3D text over the Rhino viewport as a pie-chart overlay. The
 * constructor stores the four lists and switches all four layers on. CalculateBoundingBox widens
 * the view extents to cover every item. PostDrawObjects paints after document objects in the order
 * slices, dots, backing, labels, and each layer is gated by its Show flag. Slice i and dot i get
 * the same palette colour, so callers keep the two lists in matching order.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.DocObjects;
using System.Drawing;
using Color = System.Drawing.Color;

namespace AutoPlanning.DisplayConduit
{
    /// <summary>
    /// Draws pie slices, marker dots, white backing shapes and labels supplied by the caller.
    /// </summary>
    public class PieChartDisplayConduit : Rhino.Display.DisplayConduit
    {
        /// <summary>
        /// Pie slice breps; the position in the list selects the palette colour.
        /// </summary>
        private List<Brep> _geos;
        /// <summary>
        /// Marker dots are coloured by index like the slices, so dot i matches slice i.
        /// </summary>
        private List<Brep> _dots;
        private List<Brep> _back;
        private List<Text3d> _texts;


        /// <summary>
        /// Turning a Show flag off only skips drawing; the layer still counts toward the bounding
        /// box.
        /// </summary>
        public bool ShowGeos { get; set; }

        public bool ShowDots { get; set; }

        public bool ShowBack { get; set; }

        public bool ShowTexts { get; set; }



        /// <summary>
        /// The lists are stored by reference, not copied, so caller edits appear on the next
        /// redraw. None may be null, because both overrides enumerate all four without checks.
        /// </summary>
        public PieChartDisplayConduit(List<Brep> geos, List<Brep> dots, List<Brep> back, List<Text3d> texts ) 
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
        /// All four lists are included whatever the Show flags say. GetBoundingBox(false) takes the
        /// fast, possibly looser box, which is enough for view extents.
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

            foreach(Text3d text in _texts)
            {
                e.IncludeBoundingBox(text.BoundingBox);
            }

        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            base.PostDrawObjects(e);

            // Six fixed slice colours; slice i and dot i share brushList[i % 6], so the colours
            // repeat past six slices or dots.
            List<DisplayMaterial> brushList = new List<DisplayMaterial>();

            // The six materials are rebuilt on every redraw rather than kept between draws.
            for(int i = 0; i < 6; i++)
            {
                DisplayMaterial tmpDisplayMaterial = new DisplayMaterial();
                switch (i)
                {
                    case 0:
                        tmpDisplayMaterial.Diffuse = Color.FromArgb(255, 195, 0);
                        break;
                    case 1:
                        tmpDisplayMaterial.Diffuse = Color.FromArgb(101, 206, 214);
                        break;
                    case 2:
                        tmpDisplayMaterial.Diffuse = Color.FromArgb(84, 153, 233);
                        break;
                    case 3:
                        tmpDisplayMaterial.Diffuse = Color.FromArgb(103, 115, 180);
                        break;
                    case 4:
                        tmpDisplayMaterial.Diffuse = Color.FromArgb(82, 116, 255);
                        break;
                    case 5:
                        tmpDisplayMaterial.Diffuse = Color.FromArgb(46, 62, 151);
                        break;
                    // This case is unreachable, since i only runs from 0 to 5.
                    default:
                        break;
                }

                brushList.Add(tmpDisplayMaterial);
            }


            if(ShowGeos)
            {
                for(int i=0; i< _geos.Count; i++)
                {
                    Brep geo = _geos[i];
                    // With eight slices, slices 6 and 7 wrap to colours 0 and 1.
                    e.Display.DrawBrepShaded(geo, brushList[i % brushList.Count]);
                }
            }

            if (ShowDots)
            {
                for (int i = 0; i < _dots.Count; i++)
                {
                    Brep dot = _dots[i];
                    e.Display.DrawBrepShaded(dot, brushList[i % brushList.Count]);
                }
            }

            if (ShowBack)
            {

                // Emission white makes the backing look lit regardless of scene lighting.
                DisplayMaterial brigherBrush = new DisplayMaterial();
                brigherBrush.Emission = Color.FromArgb(255, 255, 255);

                // Every backing brep shares the one emissive material built above.
                for (int i = 0; i < _back.Count; i++)
                {
                    Brep b = _back[i];
                    e.Display.DrawBrepShaded(b, brigherBrush);
                }
            }

            if (ShowTexts)
            {
                for (int i = 0; i< _texts.Count; i++)
                {
                    Text3d text = _texts[i];
                    // Labels use a fixed dark grey; size and placement come from each Text3d.
                    e.Display.Draw3dText(text, Color.FromArgb(67, 67, 67));
                }
            }

        }


    }
}
