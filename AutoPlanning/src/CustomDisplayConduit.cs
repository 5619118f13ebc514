/*
 * Draws buildings, meshes, breps, curves, annotations and text in the viewport as a display
 * conduit, without adding any objects to the document. Callers fill the public lists and switches;
 * the display pipeline then calls CalculateBoundingBox to size the view and PostDrawObjects on
 * each redraw, and both read the lists at that moment. Each building is shaded white or red by its
 * validity, with wires, layer lines and dashed clearance outlines. Loose breps are shaded only
 * when the building list is empty. An optional very large canvas can be drawn just below the
 * ground plane.
 */
using System;
using System.Collections.Generic;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Drawing;

namespace AutoPlanning
{
    public class CustomDisplayConduit : Rhino.Display.DisplayConduit
    {
        private List<Mesh> _meshes = new List<Mesh>();
        private List<Brep> _breps = new List<Brep>();
        private List<Curve> _curves = new List<Curve>();
        private List<AnnotationBase> _annotations = new List<AnnotationBase>();
        private List<TextEntity> _textEntities = new List<TextEntity>();
        /// <summary>
        /// Half the side of the square canvas in model units, so its corners sit at plus or minus
        /// 10,000,000 in X and Y.
        /// </summary>
        private const int canvasSize = 10000000;
        private Brep canvas;

        public List<Mesh> Meshes
        {
            get { return _meshes; }
            set { _meshes = value; }
        }
        public List<Brep> Breps
        {
            get { return _breps; }
            set { _breps = value; }
        }
        public List<Curve> Curves
        {
            get { return _curves; }
            set { _curves = value; }
        }
        public List<AnnotationBase> Annotations
        {
            get { return _annotations; }
            set { _annotations = value; }
        }
        public List<TextEntity> TextEntities
        {
            get { return _textEntities; }
            set { _textEntities = value; }
        }

        public Plane CanvasPlane { get; set; }
        public Color CurveColor { get; set; } = Color.Black;
        public Color BrepColor { get; set; }
        public Color SupportColor { get; set; } = Color.Gray;
        public Color AnnotationColor { get; set; } = Color.Blue;
        public Color TextColor { get; set; } = Color.Black;

        public DisplayMaterial BrepMaterial { get; set; }
        public List<Building>? Buildings { get; set; }
        public int CurveThickness { get; set; } = 1;

        public bool EnableCanvas { get; set; }
        public bool ShowMeshes { get; set; }
        public bool ShowBreps { get; set; }
        public bool ShowCurves { get; set; }
        public bool ShowAnnotation { get; set; }
        public bool ShowText { get; set; }

        /// <summary>
        /// Each null argument becomes an empty list, so the bounding box and draw loops can run
        /// over them without null checks. Meshes, breps, curves and text start visible, and
        /// annotations start hidden.
        /// </summary>
        public CustomDisplayConduit(List<Building>? buildings = null,List<Mesh>? meshes = null, List<Brep>? breps= null, List<Curve>? curves = null)
        {
            Buildings = buildings ?? new List<Building>();
            Meshes = meshes ?? new List<Mesh>();
            Breps = breps ?? new List<Brep>();
            Curves = curves ?? new List<Curve>();
            Annotations = new List<AnnotationBase>();
            TextEntities= new List<TextEntity>();
            BrepMaterial= new DisplayMaterial();
            // This material is used only for the loose breps, which are drawn only when there are
            // no buildings.
            BrepMaterial.Diffuse = Color.FromArgb(209, 213, 232);
            ShowMeshes = true;
            ShowBreps = true;
            ShowCurves = true;
            ShowText = true;
            ShowAnnotation = false;
        }

        /// <summary>
        /// Stores the caller's list itself rather than a copy, so later changes the caller makes to
        /// that list appear on the next redraw.
        /// </summary>
        public void UpdateMesh(List<Mesh> meshes)
        {
            _meshes = meshes;
        }

        /// <summary>
        /// Meshes, loose breps, building breps and their clearances widen the view bounds; curves
        /// and text can be clipped if they lie outside them.
        /// </summary>
        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            base.CalculateBoundingBox(e);
            foreach (Mesh mesh in Meshes)
            {
                e.IncludeBoundingBox(mesh.GetBoundingBox(false));
            }
            foreach (Brep brep in Breps)
            {
                e.IncludeBoundingBox(brep.GetBoundingBox(false));
            }
            // The clearance picked here by IsHighrise is the same one PostDrawObjects draws
            // dashed, so that outline falls inside the view bounds.
            foreach (Building building in Buildings)
            {
                foreach (Brep brep in building.BuildingRealBreps)
                    e.IncludeBoundingBox(brep.GetBoundingBox(false));
                Curve clearance = building.IsHighrise ? building.HighriseClearance : building.MultistoryClearance;
                e.IncludeBoundingBox(clearance.GetBoundingBox(false));
            }
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            base.PostDrawObjects(e);
            // Both materials are rebuilt on every redraw. Emission sets the shaded colour: white
            // for valid buildings and red for invalid ones.
            DisplayMaterial trueMaterial = new DisplayMaterial();
            trueMaterial.Emission = System.Drawing.Color.White; 

            DisplayMaterial falseMaterial = new DisplayMaterial();
            falseMaterial.Emission = System.Drawing.Color.Red;
            if (ShowMeshes)
            {
                foreach (Mesh mesh in Meshes)
                {
                    e.Display.DrawMeshFalseColors(mesh);
                }
            }
            if (ShowBreps)
            {
                foreach (Building building in Buildings)
                {
                    DisplayMaterial thisMaterial = building.IsValid? trueMaterial : falseMaterial;
                    foreach (Brep brep in building.BuildingRealBreps)
                    {
                        e.Display.DrawBrepShaded(brep, thisMaterial);
                        e.Display.DrawBrepWires(brep, CurveColor,0);
                    }
                    foreach (Curve layerLine in building.LayerLines) 
                    {
                        e.Display.DrawCurve(layerLine, CurveColor);
                    }
                    Curve clearance = building.IsHighrise ? building.HighriseClearance : building.MultistoryClearance;
                    DrawDashCurve(e, clearance, SupportColor, CurveThickness);
                    DrawDashCurve(e, building.FireClimbingClearance.ToNurbsCurve(), SupportColor, CurveThickness);
                }
                // When buildings are present, loose breps are not drawn, but they still widen the
                // bounding box.
                if (Buildings.Count == 0)
                {
                    foreach (Brep brep in Breps)
                    {
                        e.Display.DrawBrepShaded(brep, BrepMaterial);
                    }
                }

            }
            if (ShowCurves)
            {
                foreach (Curve curve in Curves)
                {
                    e.Display.DrawCurve(curve, CurveColor, CurveThickness);
                }
            }
            if (ShowAnnotation)
            {
                foreach (AnnotationBase annotation in Annotations)
                {
                    e.Display.DrawAnnotation(annotation, AnnotationColor);
                }
            }
            if (ShowText)
            {
                foreach (TextEntity text in TextEntities)
                {
                    e.Display.DrawText(text, TextColor);
                }
            }
            if (EnableCanvas)
            {
                // The corners lie at z = -1, one unit below world XY, so geometry at ground level
                // draws on top of the canvas. Repeating p1 closes the outline so that a planar
                // brep can be built, and that brep is rebuilt on every redraw.
                Point3d p1 = new Point3d(canvasSize, canvasSize, -1);
                Point3d p2 = new Point3d(-canvasSize, canvasSize, -1);
                Point3d p3 = new Point3d(-canvasSize, -canvasSize, -1);
                Point3d p4 = new Point3d(canvasSize, -canvasSize, -1);
                List<Point3d> points = new List<Point3d> { p1, p2, p3, p4, p1};
                Polyline polyline = new Polyline(points);
                Brep canvas = Brep.CreatePlanarBreps(polyline.ToNurbsCurve(), 0.01)[0];
                e.Display.DrawBrepShaded(canvas, trueMaterial);

            }
        }

        /// <summary>
        /// Splits the curve into about one-unit pieces and draws every other piece to make a dash
        /// pattern. For example, a length of 5.3 gives Ceiling(5.3) = 6 equal pieces of about 0.88,
        /// and even indices draw the pieces from point 0 to 1, 2 to 3 and 4 to 5. The modulo wraps
        /// an index past the end back to the first point.
        /// </summary>
        private void DrawDashCurve(DrawEventArgs e, Curve curve, Color color, int thickness) 
        {
            double length = curve.GetLength();
            double dashLength = 1; // unit in meter
            int num = Convert.ToInt32(Math.Ceiling(length / dashLength));
            Point3d[] pts;

            // A null result means the division failed, and the exception then leaves the draw
            // callback.
            double[] divs = curve.DivideByCount(num, includeEnds: true, out pts);
            if (divs == null)
            {
                throw new InvalidOperationException("Dash Style Initialization Failed");
            }
            for (int i = 0; i < pts.Length; i++)
            {
                if (i % 2 == 0)
                {
                    Point3d pt1 = pts[i];
                    Point3d pt2 = pts[(i+1) % pts.Length];
                    Line line = new Line(pt1, pt2);
                    e.Display.DrawCurve(line.ToNurbsCurve(), color, thickness);

                }
            }
        }
    }
}
