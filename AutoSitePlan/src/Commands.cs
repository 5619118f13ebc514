/*
 * Static Rhino-side actions behind the site-planning UI: interactive selection of buildings and
 * roads, regeneration of building fills, shadows, labels, spacing dimensions and road geometry,
 * and area totals pushed to MainWindow.myArgs. PlaneObjectManager holds the shared state. Most
 * methods delete the document objects whose IDs it stored on the previous run, then add new ones
 * and record the new IDs. OnSelect ties them together by rerunning shadows, area, dimensions and
 * path updates when a tracked building is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using MyArgs;
using System.Drawing;
using PlanGenerator;

namespace AutoSitePlan
{
  public class Commands
  {
        public static void GetBuildings()
        {
            using (GetObject go = new GetObject())
            {              
                new Selector().SelectBuidling(go, "选楼");
            }
        }
        public static void GetOuterPath()
        {
            using (GetObject go = new GetObject())
            {               
                Selector.SelectOuterPathCurve(go, "选外围道路");
            }
            // Recording the outer road's ID as the land ID lets OnSelect recognise a selected land
            // boundary and refresh land area and ratio.
            PlaneObjectManager.LandID = PlaneObjectManager.OuterPath.ID;
        }
        public static void GetMainPath()
        {
            using (GetObject go = new GetObject())
            {
                Selector.SelectMainPathCurve(go, "选主路");
            }
        }
        public static void GetP2P_Path()
        {
            using (GetObject go = new GetObject())
            {               
                Selector.SelectP2P_PathCurve(go, "选小路");
            }
        }
        /// <summary>
        /// Regenerates each automatically generated small path: paths flagged UserEdit are left
        /// alone, while the others are recomputed, their old document curve is deleted and the new
        /// curve added, and the fresh ID is written back so the next update deletes the right
        /// object.
        /// </summary>
        public static void UpdateP2P_Paths()
        {
            var doc = MyDoc.CurrentDoc;
            if (PlaneObjectManager.P2P_Path.Count > 0)
            {
                foreach (var obj in PlaneObjectManager.P2P_Path)
                {
                    if (!obj.UserEdit)
                    {
                        var oldID = obj.ID;
                        P2P_Path.UpdateSelf(obj);
                        doc.Objects.Delete(oldID, true);
                        obj.ID = doc.Objects.Add(obj.NewCurve);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless shadows are enabled and buildings exist. For each building it
        /// removes the four objects from the last run, recomputes the shadow, then adds the fill,
        /// shadow outline, shadow hatch and label, keeping their IDs for the next run.
        /// </summary>
        public static void GetBuildingShadow()//计算建筑阴影，并添加文字
        {
            var doc = MyDoc.CurrentDoc;
            if (PlaneObjectManager.WithShadow&&PlaneObjectManager.Buildings.Count > 0)
            {
                Layer layer = new Layer { Name = "Buildings" };
                if (!doc.Layers.Any(x => x.Name == layer.Name))
                    doc.Layers.Add(layer);
                // The layer is read back from the table because the locally built Layer carries no
                // table index; the table copy's index is used both for Modify and for the fill
                // attributes.
                layer = doc.Layers.First(x => x.Name == "Buildings");
                layer.Color = Color.White;
                doc.Layers.Modify(layer, layer.Index, true);


                foreach (Building b in PlaneObjectManager.Buildings)
                {
                    if (b.ObjFillingID != System.Guid.Empty)
                    {
                        // Objects are unlocked before deletion so a locked object from an earlier
                        // run is still removed.
                        doc.Objects.Unlock(b.ObjFillingID, true);
                        doc.Objects.Delete(b.ObjFillingID, true);
                    }
                    if (b.ShadowCrvID != System.Guid.Empty)
                    {
                        doc.Objects.Unlock(b.ShadowCrvID, true);
                        doc.Objects.Delete(b.ShadowCrvID, true);
                    }
                    if (b.ShadowHatchID != System.Guid.Empty)
                    {
                        doc.Objects.Unlock(b.ShadowHatchID, true);
                        doc.Objects.Delete(b.ShadowHatchID, true);
                    }
                    if (b.TextID != System.Guid.Empty)
                    {
                        doc.Objects.Unlock(b.TextID, true);
                        doc.Objects.Delete(b.TextID, true);
                    }

                    // Hidden mode adds these objects without showing them; DisplayOrder puts the
                    // outline at 1 and the hatch at -10, so the hatch sorts behind the outline.
                    ObjectAttributes shadowCurveAttr = new ObjectAttributes
                    {
                        Mode = ObjectMode.Hidden,
                        ObjectColor = Color.DarkBlue,
                        ColorSource = ObjectColorSource.ColorFromObject,
                        DisplayOrder = 1
                    };

                    ObjectAttributes shadowHatchAttr = new ObjectAttributes
                    {
                        Mode = ObjectMode.Hidden,
                        ObjectColor = Color.DarkBlue,
                        ColorSource = ObjectColorSource.ColorFromObject,
                        DisplayOrder = -10
                    };

                    ObjectAttributes attrLayer = new ObjectAttributes
                    {
                        Mode = ObjectMode.Hidden,
                        LayerIndex = layer.Index,
                        ColorSource = ObjectColorSource.ColorFromLayer
                    };

                    ObjectAttributes textAttr = new ObjectAttributes
                    {
                        Mode = ObjectMode.Hidden,
                        ObjectColor = Color.Black,
                        ColorSource = ObjectColorSource.ColorFromObject,
                    };

                    // ShadowInitialization must run before the adds below because they read
                    // BuildingShadow.boundary and BuildingShadow.Hatch.
                    b.ShadowInitialization();//计算建筑阴影
                    //添加建筑填充
                    b.ObjFillingID = doc.Objects.AddBrep(Brep.CreatePlanarBreps(b.BuildingCurve, doc.ModelAbsoluteTolerance)[0], attrLayer);
                    //添加建筑阴影
                    b.ShadowCrvID = doc.Objects.AddCurve(b.BuildingShadow.boundary, shadowCurveAttr);
                    //添加阴影填充                
                    b.ShadowHatchID = doc.Objects.AddHatch(b.BuildingShadow.Hatch, shadowHatchAttr);

                    b.TextID = doc.Objects.AddText(b.Text_Annotation, textAttr);

                }
            }

        }
        /// <summary>
        /// Removes the previous run's dimensions, then tests every unordered pair of buildings once
        /// and adds a red dimension for each pair whose GetLinearAnnotation returns one; for 4
        /// buildings that is 6 pairs (0-1, 0-2, 0-3, 1-2, 1-3, 2-3).
        /// </summary>
        public static void ShowIllegalDimension()
        {
            var doc = MyDoc.CurrentDoc;
            if (PlaneObjectManager.DimensionIDs.Count > 0)
            {
                foreach (var id in PlaneObjectManager.DimensionIDs)
                {
                    doc.Objects.Unlock(id, true);
                    doc.Objects.Delete(id, true);
                }
                // Clearing leaves DimensionIDs holding only the dimensions added below.
                PlaneObjectManager.DimensionIDs.Clear();
            }
            var buildings = PlaneObjectManager.Buildings;
            var dims = new List<LinearDimension>();
            for (int i = 0; i < buildings.Count - 1; i++)
            {
                for (int j = i + 1; j < buildings.Count; j++)
                {
                    var dim = buildings[i].GetLinearAnnotation(buildings[j]);
                    if (dim != null)
                        dims.Add(dim);
                }
            }

            ObjectAttributes lineAttr = new ObjectAttributes
            {
                Mode = ObjectMode.Hidden,
                ObjectColor = Color.Red,
                ColorSource = ObjectColorSource.ColorFromObject
            };
            foreach(var d in dims)
            {
                var id = doc.Objects.AddLinearDimension(d, lineAttr);
                // Only IDs of dimensions actually added are recorded, so the next run's deletion
                // loop sees no empty IDs.
                if (id != System.Guid.Empty)
                    PlaneObjectManager.DimensionIDs.Add(id);
            }

        }

        /// <summary>
        /// Formats with two decimals, so a total of 1234.5 becomes 1234.50 followed by the
        /// square-metre sign.
        /// </summary>
        public static void ShowBuildingArea()//计算建筑总面积，并通知主窗口显示
        {
            CalculateBuildingArea();
            MainWindow.myArgs.Area = String.Format("{0:0.00}㎡", PlaneObjectManager.BuildingArea);
        }

        /// <summary>
        /// Sums Building.Area over all buildings; with no buildings the stored total is 0.
        /// </summary>
        public static void CalculateBuildingArea()//计算建筑总面积
        {
            double totalArea = 0;
            foreach (var building in PlaneObjectManager.Buildings)
            {
                totalArea += building.Area;
            }
            PlaneObjectManager.BuildingArea = totalArea;
        }

        /// <summary>
        /// Builds a new PathObject, removes the breps of any earlier one, and ensures a gray Path
        /// layer exists. It then adds each brep on that layer at DisplayOrder 100 and records its
        /// ID. The PathObject is stored last, which is what GenerateLandscape checks for.
        /// </summary>
        public static void GeneratePathObject()//生成道路物件
        {
            var doc = MyDoc.CurrentDoc;
            PathObject po = new PathObject();
            if (po != null)
            {
                if (PlaneObjectManager.PathObjIDs.Count > 0)
                {
                    foreach (var id in PlaneObjectManager.PathObjIDs)
                    {
                        doc.Objects.Delete(id, true);
                    }
                    PlaneObjectManager.PathObjIDs.Clear();
                }

                Layer layer = new Layer { Name = "Path" };
                if (!doc.Layers.Any(x => x.Name == layer.Name))
                    doc.Layers.Add(layer);
                layer = doc.Layers.First(x => x.Name == "Path");
                layer.Color = Color.Gray;
                doc.Layers.Modify(layer, layer.Index, true);

                for (int i = 0; i < po.PathBreps.Length; i++)
                {
                    ObjectAttributes pathAttr = new ObjectAttributes
                    {
                        ColorSource = ObjectColorSource.ColorFromLayer,
                        LayerIndex = layer.Index,
                        DisplayOrder = 100
                    };

                    var id = doc.Objects.AddBrep(po.PathBreps[i], pathAttr);
                    PlaneObjectManager.PathObjIDs.Add(id);
                }
                PlaneObjectManager.PathObject = po;
            }
        }
        /// <summary>
        /// Runs only after GeneratePathObject has stored a PathObject; otherwise it shows a message
        /// box and adds nothing.
        /// </summary>
        public static void GenerateLandscape()//绘制景观树
        {
            if (PlaneObjectManager.PathObject != null)
            {
                var tree = new TreeManager();
                tree.AddTreeToDoc();
                return;
            }
            System.Windows.MessageBox.Show("请先绘制道路物件");
        }

     
        /// <summary>
        /// Prompts for two points while previewing the path from the first point to the cursor. It
        /// returns the two points together with the path built from them, or an empty list and a
        /// null path if either prompt ends without a point.
        /// </summary>
        public static List<Point3d> DrawP2PPolyline(out P2P_Path path)
        {
            // First prompt for the start of the polyline
            Point3d pt0 = Point3d.Unset;
            Point3d pt1 = Point3d.Unset;
            var pts = new List<Point3d> ();

            using (GetPoint gp = new GetPoint())
            {
                gp.SetCommandPrompt("第一个点");
                if (gp.Get() != GetResult.Point)
                {
                    RhinoApp.WriteLine("No start point was selected.");
                    path = null;
                    return pts;
                }
                pt0 = gp.Point();
            }

            using (GetPoint gp = new GetPoint())
            {
                gp.SetCommandPrompt("第二个点");

                // Set the base point and activate DynamicDraw event
                gp.SetBasePoint(pt0, true);
                // The preview builds a throwaway P2P_Path on every cursor move and draws only its
                // centre curve; nothing is added to the document.
                gp.DynamicDraw += (sender, e) => {
                    P2P_Path previewPath = new P2P_Path(new List<Point3d> { pt0, e.CurrentPoint });
                    Curve crv = previewPath.CenterCurve;
                    e.Display.DrawCurve(crv, Color.DarkRed);
                };

                // Get the end point of the polyline
                if (gp.Get() != GetResult.Point)
                {
                    RhinoApp.WriteLine("No end point was selected.");
                    path = null;
                    return pts;
                }

                pt1 = gp.Point();
            }

            pts.Add(pt0);
            pts.Add(pt1);

            path = new P2P_Path(pts);

            return pts;
        }

        /// <summary>
        /// For each selected object that matches a tracked building, reruns shadows, area,
        /// dimensions, area ratio and path updates, so selecting three buildings repeats the full
        /// refresh three times. A match with LandID refreshes land area and ratio.
        /// </summary>
        public static void OnSelect(object sender, RhinoObjectSelectionEventArgs e)
        {
            foreach (var ro in e.RhinoObjects)
            {
                foreach (var building in PlaneObjectManager.Buildings)
                {
                    if (ro.Id == building.ID)
                    {
                        GetBuildingShadow();
                        ShowBuildingArea();
                        ShowIllegalDimension();
                        // The area ratio is total building area divided by land area; for example,
                        // 3000 over 12000 shows 0.25.
                        MainWindow.myArgs.AreaRatio = String.Format("{0:0.00}",PlaneObjectManager.BuildingArea/ PlaneObjectManager.LandArea);
                        UpdateP2P_Paths();
                    }

                }
                if (ro.Id == PlaneObjectManager.LandID)
                {
                    MainWindow.myArgs.LandArea = String.Format("{0:0.00}㎡", PlaneObjectManager.LandArea);
                    MainWindow.myArgs.AreaRatio = String.Format("{0:0.00}",PlaneObjectManager.BuildingArea/PlaneObjectManager.LandArea);
                }
            }
        }

        /// <summary>
        /// Creates the next numbered scheme layer. For names with the two-character prefix, the
        /// prefix is stripped, numeric remainders are parsed and the maximum is found. The new
        /// layer takes that maximum plus one, so suffixes 1 and 3 give 4, and no numeric suffix
        /// gives 1. The new layer is made black.
        /// </summary>
        public static void BakeByLayer()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            List<Layer> layers = doc.Layers.Where(x=>x.Name.StartsWith("方案")).ToList();
            int maxNumber = 0;
            if (layers.Count>0)
            {
                // Non-numeric suffixes are filtered out by TryParse before Parse, so Parse cannot
                // throw here.
                var numbers = layers.Select(x => x.Name.Substring(2)).Where(str =>int.TryParse(str,out _)).Select(str=>int.Parse(str)).ToList();
                if (numbers.Count>0)
                {
                    maxNumber = numbers.Max();
                }
            }

            Layer layer = new Layer { Name = "方案"+(maxNumber+1).ToString() };
            doc.Layers.Add(layer);
            layer = doc.Layers.First(x => x.Name == "方案" + (maxNumber + 1).ToString());

            layer.Color = Color.Black;
            doc.Layers.Modify(layer, layer.Index, true);
            ObjectAttributes attr = new ObjectAttributes();
            attr.ColorSource = ObjectColorSource.ColorFromLayer;
            attr.LayerIndex = layer.Index;
        }

    }
}
