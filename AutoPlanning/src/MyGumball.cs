/*
 * Attaches a Rhino gumball to one building so it can be dragged in the XY plane and turned about
 * Z, and applies the finished drag to the building. The constructor builds the appearance, the
 * gumball placed on the building's plane, and the display conduit. While the callback is enabled,
 * OnMouseDown claims left clicks that hit the gumball and OnMouseMove passes the cursor's point on
 * the construction plane to the conduit. OnMouseUp then moves the building's curves and breps by
 * the conduit's transform, puts the gumball on the new plane and resets the current design
 * generation. With grid snap on, translate drags are truncated to whole units.
 */
using Rhino;
using Rhino.Input;
using Rhino.ApplicationSettings;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input.Custom;
using Rhino.Runtime.InProcess;
using Rhino.Display;
using Rhino.UI.Gumball;
using Rhino.UI;
using ViewModel;

namespace AutoPlanning
{
    /// <summary>
    /// Enabled, inherited from MouseCallback, decides whether the mouse handlers run; ShowGumball
    /// and HideGumball switch it together with the conduit.
    /// </summary>
    public class MyGumball : MouseCallback
    {
        public Building Building { get; set; }
        public Plane Position { get; set; }
        /// <summary>
        /// Holds the last non-identity transform applied in OnMouseUp.
        /// </summary>
        public Transform Transform { get; set; }
        public GumballDisplayConduit Conduit { get; set; }
        private GumballObject Gumball { get; set; }
        private GumballAppearanceSettings Appearance { get; set; }

        public string ValueString = string.Empty;

        public BuildingEditor BuildingEditor { get; set; }

        public MyGumball(Building building)
        {
            Building = building;
            Position = building.Position;
            Transform = new Transform();

            Conduit = new GumballDisplayConduit();
            Gumball = new GumballObject();
            Appearance = new GumballAppearanceSettings();


            // Order matters here: SetGumballObject reads Position, and SetDisplayConduit reads the
            // Gumball and Appearance that the two calls before it store.
            SetAppearance();
            SetGumballObject();
            SetDisplayConduit();
        }


        /// <summary>
        /// Moves the gumball onto the building's current plane, rebuilds the conduit from it, then
        /// shows the conduit and redraws. The mouse callback's own Enabled flag is left as it was.
        /// </summary>
        public void SetFromBuilding()
        {
            Position = Building.Position;

            var conduitFrame = Conduit.Gumball.Frame;
            var gumballFrame = Gumball.Frame;
            gumballFrame.Plane = Position;
            // The frame is copied out, changed and assigned back, so the new plane reaches the
            // gumball only through this assignment.
            Gumball.Frame = gumballFrame;
            conduitFrame.Plane = Position;

            Conduit.SetBaseGumball(Gumball, Appearance);
            Conduit.Enabled = true;
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Allows moves along X, Y and in the XY plane plus rotation about Z only. Z movement, the
        /// other rotations, all scaling and the gumball menu are switched off.
        /// </summary>
        private void SetAppearance()
        {
            var appearance = new GumballAppearanceSettings();

            appearance.MenuEnabled = false;
            appearance.TranslateXEnabled = true;
            appearance.TranslateYEnabled = true;
            appearance.TranslateZEnabled = false;
            appearance.FreeTranslate = 2;
            appearance.RotateXEnabled = false;
            appearance.RotateYEnabled = false;
            appearance.RotateZEnabled = true;
            appearance.ScaleXEnabled = false;
            appearance.ScaleYEnabled = false;
            appearance.ScaleZEnabled = false;
            appearance.Radius = 50;
            appearance.ArrowHeadLength = 10;
            appearance.ArrowHeadWidth = 5;
            appearance.AxisThickness = 2;
            appearance.ArcThickness = 2;
            appearance.TranslateXYEnabled = true;
            appearance.TranslateYZEnabled = false;
            appearance.TranslateZXEnabled = false;
            appearance.PlanarTranslationGripSize = 15;
            appearance.PlanarTranslationGripCorner = 35;

            Appearance = appearance;
        }

        /// <summary>
        /// Places a new gumball on Position; it must run before SetDisplayConduit, which reads
        /// Gumball.
        /// </summary>
        private void SetGumballObject()
        {
            var gumball = new GumballObject();

            gumball.SetFromPlane(Position);

            Gumball = gumball;
        }

        /// <summary>
        /// The new conduit is stored without being enabled; ShowGumball, SetFromBuilding or an
        /// update turns it on.
        /// </summary>
        private void SetDisplayConduit()
        {
            var conduit = new GumballDisplayConduit();

            conduit.SetBaseGumball(Gumball, Appearance);

            Conduit = conduit;
        }

        /// <summary>
        /// Turns on both drawing and mouse handling, then opens a new BuildingEditor for this
        /// building. HideGumball calls Close on the stored editor, so ShowGumball must have run
        /// before it.
        /// </summary>
        public void ShowGumball()
        {
            Conduit.Enabled = true;
            Enabled = true;
            RhinoDoc.ActiveDoc.Views.Redraw();

            BuildingEditor = new BuildingEditor(Building);
        }

        public void HideGumball()
        {
            Conduit.Enabled = false;
            Enabled = false;
            RhinoDoc.ActiveDoc.Views.Redraw();

            BuildingEditor.Close();
        }

        /// <summary>
        /// Copies the conduit's current frame back into the base gumball and rebuilds the conduit
        /// from it, so the next drag starts where the last one ended.
        /// </summary>
        public void UpdateGumball()
        {
            var conduit = Conduit;
            var gumball = Gumball;
            var appearance = Appearance;

            // Unless the gumball is being relocated, the conduit's TotalTransform becomes its
            // PreTransform before the base gumball is reset.
            if (!conduit.InRelocate)
            {
                var pretrans = conduit.TotalTransform;
                conduit.PreTransform = pretrans;
            }
         
            var conduitFrame = conduit.Gumball.Frame;
            var gumballFrame = gumball.Frame;

            if (ModelAidSettings.GridSnap)
            {
                // Snapping applies only to the seven translate modes; rotation drags keep exact
                // coordinates.
                if (conduit.PickResult.Mode == GumballMode.TranslateFree || conduit.PickResult.Mode == GumballMode.TranslateX ||
                conduit.PickResult.Mode == GumballMode.TranslateY || conduit.PickResult.Mode == GumballMode.TranslateZ ||
                conduit.PickResult.Mode == GumballMode.TranslateXY ||conduit.PickResult.Mode == GumballMode.TranslateYZ || 
                conduit.PickResult.Mode == GumballMode.TranslateZX)
                {
                    var pl = conduitFrame.Plane;
                    // Casting to int drops the fraction toward zero, e.g. an origin of (12.7,
                    // -3.4, 0) becomes (12, -3, 0).
                    pl.Origin = new Point3d((int)pl.Origin.X, (int)pl.Origin.Y, (int)pl.Origin.Z);
                    conduitFrame.Plane = pl;
                }
            }



            gumballFrame.Plane = conduitFrame.Plane;
            gumballFrame.ScaleGripDistance = conduitFrame.ScaleGripDistance;
            gumball.Frame = gumballFrame;

            conduit.SetBaseGumball(gumball, appearance);
            conduit.Enabled = true;

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        // with transform
        public void UpdateGumball(Transform xform)
        {
            // Unlike the parameterless overload, this one leaves PreTransform untouched; OnMouseUp
            // calls it after moving the building.
            var conduit = Conduit;
            var gumball = Gumball;
            var appearance = Appearance;

            var conduitFrame = conduit.Gumball.Frame;
            var gumballFrame = gumball.Frame;
            var conduitPlane = conduitFrame.Plane;

            if (ModelAidSettings.GridSnap)
            {
                if (conduit.PickResult.Mode == GumballMode.TranslateFree || conduit.PickResult.Mode == GumballMode.TranslateX ||
                conduit.PickResult.Mode == GumballMode.TranslateY || conduit.PickResult.Mode == GumballMode.TranslateZ ||
                conduit.PickResult.Mode == GumballMode.TranslateXY || conduit.PickResult.Mode == GumballMode.TranslateYZ ||
                conduit.PickResult.Mode == GumballMode.TranslateZX)
                {
                    conduitPlane.Origin = new Point3d((int)conduitPlane.Origin.X, (int)conduitPlane.Origin.Y, (int)conduitPlane.Origin.Z);
                    conduitFrame.Plane = conduitPlane;
                }
            }


            // conduitPlane holds the truncated origin when snapping applied and the plane as
            // dragged otherwise.
            gumballFrame.Plane = conduitPlane;
            gumballFrame.ScaleGripDistance = conduitFrame.ScaleGripDistance;
            gumball.Frame = gumballFrame;

            conduit.SetBaseGumball(gumball, appearance);
            conduit.Enabled = true;

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Keeps the gumball's origin but resets its axes to world X and Y, which removes any
        /// rotation about Z. The building's geometry is not touched here.
        /// </summary>
        public void RestoreGumball()
        {
            var conduit = Conduit;
            var gumball = Gumball;
            var appearance = Appearance;
            
            var conduitFrame = conduit.Gumball.Frame;
            var gumballFrame = gumball.Frame;

            conduitFrame.Plane = new Plane(conduitFrame.Plane.Origin, Vector3d.XAxis, Vector3d.YAxis);
            gumballFrame.Plane = conduitFrame.Plane;
            gumball.Frame = gumballFrame;

            conduit.SetBaseGumball(gumball, appearance);
            conduit.Enabled = true;

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Only a left click that hits the gumball is cancelled, which keeps the viewport from
        /// handling it. Every other click passes through.
        /// </summary>
        protected override void OnMouseDown(MouseCallbackEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.MouseButton != MouseButton.Left) return;

            if (IsPicked(e))
            {
                e.Cancel = true;
            }
        }

        protected override void OnMouseMove(MouseCallbackEventArgs e)
        {
            base.OnMouseMove(e);

            var conduit = Conduit;

            // Mode is None unless a gumball part was picked on mouse down, so plain cursor
            // movement is ignored.
            if (conduit.PickResult.Mode == GumballMode.None) return;

            // Construct geometry for the mouse location
            Line worldLine;
            // If no frustum line can be made, the ray falls back to Line.Unset.
            if (!(e.View.MainViewport.GetFrustumLine(e.ViewportPoint.X, e.ViewportPoint.Y, out Line FrustumLine)))
                worldLine = Line.Unset;
            else
                worldLine = FrustumLine;

            var plane = e.View.MainViewport.GetConstructionPlane().Plane;
            // The mouse ray is intersected with the active construction plane to give the drag
            // point under the cursor.
            Intersection.LinePlane(worldLine, plane, out double t);
            Point3d pivot = worldLine.PointAt(t);

            if (ModelAidSettings.GridSnap)
            {
                if (conduit.PickResult.Mode == GumballMode.TranslateFree || conduit.PickResult.Mode == GumballMode.TranslateX ||
                conduit.PickResult.Mode == GumballMode.TranslateY || conduit.PickResult.Mode == GumballMode.TranslateZ ||
                conduit.PickResult.Mode == GumballMode.TranslateXY || conduit.PickResult.Mode == GumballMode.TranslateYZ ||
                conduit.PickResult.Mode == GumballMode.TranslateZX)
                {
                    // The pivot is truncated to whole units and the ray is shifted by the same
                    // offset, so the two stay consistent. For example, pivot (5.6, 2.2, 0) becomes
                    // (5, 2, 0) and the line moves by (-0.6, -0.2, 0).
                    var ppPivot = new Point3d((int)pivot.X, (int)pivot.Y, (int)pivot.Z);
                    var xform = Transform.Translation(ppPivot - pivot);
                    worldLine.Transform(xform);
                    pivot = ppPivot;
                }
            }

            // The conduit returns true when the drag changed the gumball; only then is the view
            // redrawn and the move consumed.
            bool modified = conduit.UpdateGumball(pivot, worldLine);
            if (modified)
            {
                RhinoDoc.ActiveDoc.Views.Redraw();
                e.Cancel = true;
            }
        }

        protected override void OnMouseUp(MouseCallbackEventArgs e)
        {
            base.OnMouseUp(e);

            var xform = Conduit.GumballTransform;

            // if the plane is not moved, don't transform the building
            if(xform == Transform.Identity) { }
            else
            {
                // Reached only when the drag produced a non-identity transform. A click without
                // movement changes nothing but is still cancelled below.
                this.Transform = xform;
                var building = Building;

                // Building's corresponding geometries
                foreach (var curve in building.LayerLines) curve.Transform(xform);
                // LayerLines and BuildingRealBreps are moved in place by the same transform as the
                // gumball.
                foreach (var brep in building.BuildingRealBreps) brep.Transform(xform);

                // Update gumball's frame
                UpdateGumball(xform);
                // The plane is read after the frame update so that it carries any snapped origin.
                var plane = Gumball.Frame.Plane;

                // Update building's parameters
                int num = MainViewModel.Instance.CurrentDesignIndex;
                // The first child generation of the design currently selected in the main view
                // model is the one updated below.
                var gen = DesignOptions.Options[num].ChildGeneration[0];

                building.BuildingTransform(plane,true, true);
                if (BuildingEditor != null)
                {
                    // An open editor, if there is one, refreshes its rotate angle from the moved
                    // building.
                    BuildingEditor.RefreshRotateAngle();
                }
                

                // The generation's display entities are moved by the same transform, its sunshine
                // results are marked out of date, and the generation is reset.
                gen.Display.TransformUnitEntities(building, xform);
                gen.SunshineUptoDate = false;
                gen.Reset(true);
                RhinoDoc.ActiveDoc.Views.Redraw();

            }

            // Does not pass event down the chain
            e.Cancel = true;
        }

        /// <summary>
        /// Builds a point-pick context from the cursor's screen position and asks the conduit
        /// whether it hits the gumball. MyMouseCallback also calls this to tell gumball clicks
        /// apart from building clicks.
        /// </summary>
        public bool IsPicked(MouseCallbackEventArgs e)
        {
            var pc = new PickContext();
            pc.View = e.View;
            pc.PickStyle = PickStyle.PointPick;
            var xform = e.View.ActiveViewport.GetPickTransform(e.ViewportPoint);
            pc.SetPickTransform(xform);
            if (!(e.View.ActiveViewport.GetFrustumLine(e.ViewportPoint.X, e.ViewportPoint.Y, out Line pickLine)))
                pickLine = Line.Unset;
            pc.PickLine = pickLine;
            pc.UpdateClippingPlanes();

            bool isPicked = Conduit.PickGumball(pc, null);
            if (!isPicked)
                return false;
            else
                return true;
        }
    }
}
