/*
 * Display conduit that draws each plane surface in Rectangles as a 100-unit-tall translucent cyan
 * box with blue edges, enlarging the scene bounding box to match so the boxes are not clipped.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System.Drawing;

namespace AutoSitePlan
{
    public class MyRhinoConduit:DisplayConduit
    {
        public List<PlaneSurface> Rectangles { get; } = new List<PlaneSurface>();

        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            base.CalculateBoundingBox(e);
            foreach (var rec in Rectangles)
            {
                // The box reaches the top of the 100 unit extrusion drawn below.
                var box = rec.GetBoundingBox(false);
                e.IncludeBoundingBox(new BoundingBox(box.Min, box.Max + 100 * Vector3d.ZAxis));
            }
        }
        /// <summary>
        /// Builds the geometry every frame: the surface's four corners form a closed five-point
        /// polyline, which is extruded 100 units up the Z axis, capped using the active document's
        /// tolerance, then drawn shaded at 0.7 transparency and as wires.
        /// </summary>
        protected override void DrawForeground(DrawEventArgs e)
        {
            base.DrawForeground(e);

            foreach (var rec in Rectangles)
            {
                var domain0 = rec.Domain(0);
                var domain1 = rec.Domain(1);
                var pt0 = rec.PointAt(0, 0);
                var pt1 = rec.PointAt(0, domain1.Max);
                var pt2 = rec.PointAt(domain0.Max, domain1.Max);
                var pt3 = rec.PointAt(domain0.Max, 0);
                // Repeating pt0 closes the polyline so CapPlanarHoles can cap both ends of the
                // extrusion.
                var ptList=new List<Point3d>() {pt0,pt1,pt2,pt3,pt0};
                var poly = new Polyline(ptList);
                var crv = poly.ToNurbsCurve();
                var brep = Surface.CreateExtrusion(crv, 100* Vector3d.ZAxis).ToBrep().CapPlanarHoles(Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                var material = new DisplayMaterial() {
                    Transparency = 0.7,
                    Diffuse = System.Drawing.Color.Cyan,
                    Emission= System.Drawing.Color.Cyan};
                e.Display.DrawBrepShaded(brep,material);
                e.Display.DrawBrepWires(brep,System.Drawing.Color.Blue,0);
            }
        }
    }
}
