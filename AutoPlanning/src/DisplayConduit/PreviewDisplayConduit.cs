/*
 * Draws stored breps shaded, curves at a set thickness and text entities after Rhino's own
 * objects, each group switched by its Show flag. Callers hand in or replace the three lists
 * through the properties, and each redraw reads them again, so changes show on the next frame.
 * Breps, curves and text start visible, while the white ground plane starts off and is drawn only
 * when EnableCanvas is set.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.DocObjects;
using System.Drawing;
using System.Windows;
using MyToolkit;
using Color = System.Drawing.Color;


namespace AutoPlanning.DisplayConduit
{
    /// <summary>
    /// Preview of breps, curves and text with an optional white ground plane.
    /// </summary>
    internal class PreviewDisplayConduit : Rhino.Display.DisplayConduit
    {
        /// <summary>
        /// Half-width of the ground square, so the plane spans 20,000,000 units each way.
        /// </summary>
        private const int canvasSize = 10000000;


        private List<Brep> _breps = new List<Brep>();

        /// <summary>
        /// The setter keeps the caller's list itself, so items later added to that list appear on
        /// the next redraw without another assignment.
        /// </summary>
        public List<Brep> Breps
        {
            get { return _breps; }
            set
            {
                _breps = value;
            }
        }


        private List<Curve> _curves= new List<Curve>();

        public List<Curve> Curves
        {
            get { return _curves; }
            set
            {
                _curves = value;
            }
        }


        private List<TextEntity> _textEntities = new List<TextEntity>();

        public List<TextEntity> TextEntities
        {
            get { return _textEntities; }
            set
            {
                _textEntities = value;
            }
        }


        public System.Drawing.Color CurveColor { get; set; } = System.Drawing.Color.Black;

        public System.Drawing.Color TextColor { get; set; } = System.Drawing.Color.Black;



        public System.Drawing.Color BrepColor { get; set; }

        /// <summary>
        /// Every brep in PostDrawObjects is shaded with this one material; the constructor gives it
        /// a pale blue-grey diffuse colour.
        /// </summary>
        public DisplayMaterial BrepMaterial { get; set; }

        public int CurveThickness { get; set; } = 1;


        public bool ShowBreps { get; set; }

        public bool ShowCurves { get; set; }

        public bool ShowText { get; set; }

        /// <summary>
        /// The constructor never sets this, so it starts false and the ground plane stays hidden
        /// until a caller turns it on.
        /// </summary>
        public bool EnableCanvas { get; set; }



        public PreviewDisplayConduit(List<Brep> breps = null, List<Curve> curves = null, List<TextEntity> textEntities = null)
        {
            // Null arguments become empty lists so the draw and bounds loops can iterate without
            // null checks.
            Breps = breps ?? new List<Brep>();
            Curves = curves ?? new List<Curve>();
            TextEntities = textEntities ?? new List<TextEntity>();

            BrepMaterial = new DisplayMaterial();
            BrepMaterial.Diffuse = Color.FromArgb(209, 213, 232);

            ShowBreps = true;
            ShowCurves = true;
            ShowText = true;
        }


        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            base.CalculateBoundingBox(e);
            // Only breps widen the bounds; the canvas is left out so zoom-extents is not dominated
            // by it.
            foreach (var item in Breps)
            {
                e.IncludeBoundingBox(item.GetBoundingBox(false));
            }
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            base.PostDrawObjects(e);

            if (ShowBreps == true)
            {
                foreach (Brep brep in Breps)
                {
                    // Breps are drawn shaded only, with no edge wires.
                    e.Display.DrawBrepShaded(brep, BrepMaterial);
                }
            }

            if(ShowCurves == true)
            {
                foreach (Curve c in Curves)
                {
                    // Only curves use CurveThickness; the default of 1 gives a one-pixel line.
                    e.Display.DrawCurve(c, CurveColor, CurveThickness);
                }
            }

            if (ShowText == true)
            {
                foreach (TextEntity te in TextEntities)
                {
                    e.Display.DrawText(te, TextColor);
                }
            }


            if (EnableCanvas == true)
            {
                // The plane sits at Z = -1, just below geometry on the ground.
                Point3d p1 = new Point3d(1 * canvasSize, 1 * canvasSize, -1);
                Point3d p2 = new Point3d(-1 * canvasSize, 1 * canvasSize, -1);
                Point3d p3 = new Point3d(-1 * canvasSize, -1 * canvasSize, -1);
                Point3d p4 = new Point3d(1 * canvasSize, -1 * canvasSize, -1);

                // Repeating p1 closes the square, with corners from (-10,000,000, -10,000,000) to
                // (10,000,000, 10,000,000), so CreatePlanarBreps gets a closed boundary and index
                // 0 takes the first brep it returns.
                List<Point3d> pointList = new List<Point3d>{ p1, p2, p3, p4, p1 };
                Polyline crv = new Polyline(pointList);
                // The planar brep is rebuilt every frame the canvas is shown.
                Brep brep = Brep.CreatePlanarBreps(crv.ToNurbsCurve(), 0.01)[0];
                // White emission keeps the plane white in the shaded view.
                DisplayMaterial whiteBrush = new DisplayMaterial();
                whiteBrush.Emission = System.Drawing.Color.White;
                e.Display.DrawBrepShaded(brep, whiteBrush);
            }

        }
    }
}
