/*
 * Selects a building with a left click and shows its gumball. OnMouseDown first lets a click on
 * the current building's gumball through, so that gumball can take the drag. Otherwise it picks
 * among the buildings by testing each one's meshed volume against the click, hides every other
 * enabled gumball and shows the picked one. A click that hits no building hides the current
 * gumball. PickIndex holds the last pick and CurIndex the building whose gumball is shown, -1
 * meaning none.
 */
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System.Collections.Generic;
using System.Linq;
using ViewModel;

namespace AutoPlanning
{
    public class MyMouseCallback : MouseCallback
    {
        public double Width { get; set; }
        public double Height { get; set; }

        public List<Building> Buildings { get; set; }
        public int PickIndex { get; set; }
        public int CurIndex { get; set; }


        public MyMouseCallback(List<Building> buildings)
        {
            Buildings = buildings;
            PickIndex = -1;
            CurIndex = -1;
        }
        /// <summary>
        /// Meshes each building's Volume and runs a shaded-mode frustum pick on it, recording the
        /// distance reported for each building. The building with the largest distance wins.
        /// </summary>
        private void Picker(MouseCallbackEventArgs e)
        {
            var pickContext = new PickContext();
            pickContext.View = e.View;
            pickContext.PickStyle = PickStyle.PointPick;

            var xform = e.View.ActiveViewport.GetPickTransform(e.ViewportPoint);//Return the pick transform based on the given screen point.
            pickContext.SetPickTransform(xform);

            var point = new Point3d();
            double dist = 0;
            double thickness = 0;
            PickContext.MeshHitFlag norFlip;
            int mesh_i;
            var allDist = new List<double>();
            int pickIndex = -1;
            for (int i = 0; i < Buildings.Count; i++)
            {
                var meshes = Mesh.CreateFromBrep(Buildings[i].Volume, new MeshingParameters());
                var mesh = new Mesh();
                mesh.Append(meshes);
                pickContext.PickFrustumTest(mesh, PickContext.MeshPickStyle.ShadedModePicking, out point, out dist, out thickness, out norFlip, out mesh_i);
                allDist.Add(dist);
            }
                // A building is chosen only if the largest distance is above -1, e.g. distances
                // [-1, 0.4, 0.9] pick index 2. Among equal maxima, IndexOf returns the first.
                pickIndex = allDist.Max() > -1 ? allDist.IndexOf(allDist.Max()) : -1;
                RhinoApp.WriteLine("Selected: " + pickIndex.ToString());
            PickIndex = pickIndex;
        }
        protected override void OnMouseDown(MouseCallbackEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.MouseButton != MouseButton.Left) return;

            // A hit on the shown gumball returns without cancelling, leaving the event to that
            // gumball's own handler.
            if (CurIndex != -1)
            {
                Building building = Buildings[CurIndex];
                if (building.Gumball.IsPicked(e))
                    return;
            }

            Picker(e);
            if (PickIndex != -1)
            {
                // First hides every enabled gumball except the picked building's.
                for (int i = 0; i < Buildings.Count; i++)
                {
                    Building building = Buildings[i];
                    if (PickIndex != i && building.Gumball.Enabled)
                        building.Gumball.HideGumball();
                }
                // Then shows the picked building's gumball if it is hidden and records it as
                // current. If that gumball is already shown, CurIndex is left as it was.
                for (int j = 0; j < Buildings.Count; j++)
                {
                    Building building = Buildings[j];
                    if (PickIndex == j && !building.Gumball.Enabled)
                    {
                        building.Gumball.ShowGumball();
                        CurIndex = j;
                    }
                }
            }
            // A click that picks no building hides the current gumball and clears the selection.
            if (PickIndex == -1 && CurIndex != -1)
            {
                var building = Buildings[CurIndex];
                building.Gumball.HideGumball();
                CurIndex = -1;
            }
            // Every left click not on the current gumball is consumed here.
            e.Cancel = true;
        }
    }
}
