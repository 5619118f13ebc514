/*
 * Imports building prototypes from an opened Rhino 3dm file. Each top-level layer becomes one
 * building, and its child layers hold the outer profile, four kinds of bound curves, and unit
 * layers whose grouped objects form the units. The constructor does all the work: it first places
 * a preview plane beyond the active document's geometry. Initialize then clears earlier imported
 * data from the shared BuildingTypeManager and view-model collections, parses each building
 * through LayerProcess and renders a preview image of it. Within a building the profile is parsed
 * before the bounds and units, because their offset vectors are measured from the profile plane's
 * origin.
 */
using AutoPlanning.Bound;
using AutoPlanning.DisplayConduit;
using MyToolkit;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Geometry.Intersect;
using ViewModel;
using Plane = Rhino.Geometry.Plane;
using System.Text.RegularExpressions;

namespace AutoPlanning
{
    
    /// <summary>
    /// Holds the source file and the outcome of one import. Results also land in the static or
    /// singleton collections of BuildingTypeManager, MainViewModel and EditViewModel, so creating
    /// another processor resets what the previous one imported there.
    /// </summary>
    public class ImportBuildingRhinoProcessor
    {
        #region 属性
        public File3dm FileProcessing { get; set; } 
        /// <summary>
        /// False after a parsing error; set true only once every top-level layer has been parsed
        /// and previewed.
        /// </summary>
        public bool ProcessSuccess { get; private set; }
        /// <summary>
        /// Holds the exception message after a failure and "Done" after success.
        /// </summary>
        public string Message { get; private set; }
        public List<BuildingDisplayConduit> Displayers { get; set; }
        /// <summary>
        /// One preview image per building prototype that has a profile, in the order the top-level
        /// layers are read.
        /// </summary>
        public List<Bitmap> DisplayPreviews { get; set; }
        /// <summary>
        /// Plane parallel to world XY, placed beyond the active document's geometry by
        /// GetPlaneForPreview. Prototypes sit on it only while their preview is drawn.
        /// </summary>
        private Plane PreviewPlane { get; set; }
        #endregion

        #region 构造方法

        /// <summary>
        /// Runs the whole import. Failures surface as exceptions thrown out of the constructor,
        /// after imported data has been reset.
        /// </summary>
        public ImportBuildingRhinoProcessor(File3dm fileProcessing)
        {
            this.FileProcessing = fileProcessing;
            this.Message = string.Empty;
            this.Displayers = new List<BuildingDisplayConduit>();
            this.DisplayPreviews = new List<Bitmap>();
            // Must run before Initialize, because Initialize renders previews on PreviewPlane.
            this.GetPlaneForPreview();
            Initialize();
        }

        #endregion

        /// <summary>
        /// Renders one prototype into a bitmap. It shifts the prototype to PreviewPlane and fills a
        /// temporary conduit with air shaft outlines, unit tags, room outlines and the profile's
        /// planar surface. It then captures a screenshot from a hidden view framed on that surface,
        /// stores the image in three places and moves the prototype back to world XY.
        /// </summary>
        private void GetBuildingPrototypePreview(BuildingPrototype bPrototype)
        {
            #region 生成图片

            // Prototypes without a profile get no image, so DisplayPreviews can hold fewer entries
            // than there are prototypes.
            if (bPrototype.BuildingProfile == null)
            {
                return;
            }

            PreviewDisplayConduit tempPcondit = new PreviewDisplayConduit();

            //移动到PreviewPlane上进行绘制
            bPrototype.SetBaseBuildingPlane(PreviewPlane, true);

            // Geometry is read after the move, so every curve added here already lies around
            // PreviewPlane.
            foreach (Airshaft airshaft in bPrototype.BuildingProfile.AirShafts)
            {
                tempPcondit.Curves.Add(airshaft.Profile.ToNurbsCurve());
            }
            
            foreach (MyUnit myUnit in bPrototype.UnitsOneFloor)
            {
                //绘制户型名称
                var plane = myUnit.UnitPlane;
                // The unit plane's origin and axes are copied component by component into Rhino
                // types, so the tag text is oriented with the unit.
                Rhino.Geometry.Point3d pPoint = new Rhino.Geometry.Point3d(plane.Origin.X, plane.Origin.Y, plane.Origin.Z);
                Rhino.Geometry.Vector3d vX = new Rhino.Geometry.Vector3d(plane.XAxis.DeltaX, plane.XAxis.DeltaY, plane.XAxis.DeltaZ);
                Rhino.Geometry.Vector3d vY = new Rhino.Geometry.Vector3d(plane.YAxis.DeltaX, plane.YAxis.DeltaY, plane.YAxis.DeltaZ);
                Rhino.Geometry.Vector3d vZ = new Rhino.Geometry.Vector3d(plane.ZAxis.DeltaX, plane.ZAxis.DeltaY, plane.ZAxis.DeltaZ);

                Rhino.Geometry.TextEntity textEntity = new Rhino.Geometry.TextEntity();
                textEntity.Plane = new Rhino.Geometry.Plane(pPoint, vX, vY);
                textEntity.RichText = myUnit.Tag;
                textEntity.TextHeight = 1;
                textEntity.Justification = Rhino.Geometry.TextJustification.Center;
                textEntity.SetBold(true);
                tempPcondit.TextEntities.Add(textEntity);

                //添加户型内的所有房间
                foreach (MyRoom myRoom in myUnit.Rooms)
                {
                    List<Rhino.Geometry.Point3d> tPList = new List<Rhino.Geometry.Point3d>();
                    foreach (MyPoint point in myRoom.RealRoomPoints)
                    {
                        tPList.Add(new Point3d(point.X, point.Y, point.Z));
                    }

                    // Each room becomes one curve through its stored points, in their stored
                    // order.
                    tempPcondit.Curves.Add(new Polyline(tPList).ToNurbsCurve());
                }

            }

            //获得建筑表皮
            var resultPolyline =bPrototype.BuildingProfile.RealProfile;

            //转为brep
            var resultBrep = Rhino.Geometry.Brep.CreatePlanarBreps(resultPolyline.ToNurbsCurve(), 0.01)[0];

            //添加Brep至preview中
            tempPcondit.Breps.Add(resultBrep);

            // The profile is drawn twice: as the planar surface added above and as its outline
            // curve with thickness 3.
            tempPcondit.Curves.Add(resultPolyline.ToNurbsCurve());
            tempPcondit.CurveThickness = 3;
            tempPcondit.EnableCanvas = true;

            //解决当视图最大时,preview显示异常的问题
            var allView = RhinoDoc.ActiveDoc.Views;
            // The maximized view, if any, is remembered so it can be maximized again once the
            // hidden preview view is closed.
            RhinoView maximizedView = null;
            var originalViewSize = new List<(int width, int height)>();
            foreach (var view in allView)
            {
                originalViewSize.Add((view.Size.Width, view.Size.Height));
                if (view.Maximized)
                {
                    maximizedView = view;
                }
            }

            // The conduit is enabled only around the hidden view's redraw and capture, so its
            // geometry is visible just for the screenshot.
            tempPcondit.Enabled = true;
            // The hidden view is set up around the profile surface alone; the 450, 450 arguments
            // set the screenshot size.
            var pView = MyCommand.HiddenView(null, new List<Rhino.Geometry.Brep>() { resultBrep });
            pView.Redraw();
            var image = MyCommand.TakeHiddenScreenshot(pView, 450, 450);

            // The same bitmap goes to the main view model list, to the prototype itself and to
            // DisplayPreviews.
            ViewModel.MainViewModel.Instance.BuildingPrototypePreviewBitmaps.Add(image);
            bPrototype.PreviewBitmap = image;
            this.DisplayPreviews.Add(image);

            // Disabling the conduit before closing the view keeps the temporary geometry out of
            // later redraws of other views.
            tempPcondit.Enabled = false;
            pView.Close();

            //恢复最大化窗口
            if (maximizedView != null)
            {
                maximizedView.Maximized = true;
            }
            #endregion

            //创建后复原至原位置
            bPrototype.SetBaseBuildingPlane(Rhino.Geometry.Plane.WorldXY, true);
        }

        /// <summary>
        /// Resets earlier imported data, then turns each top-level layer of the file into a
        /// BuildingPrototype, registers it and renders its preview. The first failing layer stops
        /// the loop: imported data is reset again, the message is kept and the exception is
        /// rethrown. This way prototypes from layers already read don't stay in ImportedPrototypes.
        /// </summary>
        private void Initialize()
        {
            this.ResetImportedBuildingPrototype();

            MainViewModel.Instance.ClearSelectedBuildingCanvas = true;

            //获取所有的建筑原型
            var bLayers = FileProcessing.AllLayers
                .Where(l => l.ParentLayerId == System.Guid.Empty);
            // Each layer without a parent is one building; LayerProcess reads its child layers.
            foreach (var bLayer in bLayers)
            {
                BuildingPrototype bPrototype = new BuildingPrototype();
                try
                {
                    LayerProcess(bLayer, out bPrototype);
                    
                    
                    //添加至建筑类型统一列表中，后续步骤根据用户勾选进行筛选
                    BuildingTypeManager.ImportedPrototypes.Add(bPrototype);

                    //在显示画面添加对应建筑原型预览
                    GetBuildingPrototypePreview(bPrototype);
                }
                catch (Exception e)
                {
                    this.ProcessSuccess = false;
                    this.ResetImportedBuildingPrototype();
                    this.Message = e.Message;
                    throw e;
                }
            }

            // Reached only when no layer threw.
            this.ProcessSuccess = true;
            this.Message = "Done";
        }

        /// <summary>
        /// Removes what a previous import added: imported prototypes and their preview bitmaps,
        /// prototypes tagged "导入" (the tag LayerProcess gives imported prototypes), units whose
        /// generation tag is Imported, and the unit type library. The two MyCommand calls run last,
        /// after these collections are emptied.
        /// </summary>
        public void ResetImportedBuildingPrototype()
        {
            BuildingTypeManager.ImportedPrototypes.Clear();

            MainViewModel.Instance.BuildingPrototypePreviewBitmaps.Clear();
            MainViewModel.Instance.BPrototypePreviewBitmapImages.Clear();
            MainViewModel.Instance.BPrototypeSelectedBitmapImages.Clear();
            // Walking backwards keeps RemoveAt from skipping items. With tags [导入, 导入, X],
            // removing index 1 and then index 0 leaves [X]. A forward loop would remove index 0
            // and then step past the item that shifted into that slot.
            for (int i = BuildingTypeManager.BuildingPrototypes.Count - 1; i >= 0; i--)
            {
                if (BuildingTypeManager.BuildingPrototypes[i].TypeTag == "导入")
                {
                    BuildingTypeManager.BuildingPrototypes.RemoveAt(i);
                }
            }

            EditViewModel.Instance.ImportedUnitLibrary.Clear();
            // Same backward removal, applied to units tagged Imported.
            for (int index = EditViewModel.Instance.AllUnitsLibaray.Count - 1; index >= 0; index--)
            {

                if (EditViewModel.Instance.AllUnitsLibaray[index].GenerationTag.Tag == GenerationTag.Imported.Tag)
                {
                    EditViewModel.Instance.AllUnitsLibaray.RemoveAt(index);
                }
            }
            EditViewModel.Instance.UnitTypeLibrary.Clear();

            //先获取户型库以及套内单元系数的数据
            MyCommand.ReadRatioData();
            //为户型配置可变户
            MyCommand.GetDualableComposition();
                     
        }
        //更加严格的图层检查
        private bool CheckUnitLayerName(Layer layer) 
        {
            var layerName = layer.Name;
            var result = true;
            // Accepts the five reserved layer names that LayerProcess handles. Any other name must
            // be one letter followed only by digits 1 to 9: "A" and "B12" pass, while "A0", "AB1"
            // and "1A" fail.
            if (layerName != "轮廓线" && layerName != "半面积" && layerName != "不计容" && layerName != "日照采样范围" && layerName != "主要立面范围")
            {
                Regex regex = new Regex("^[a-zA-Z][1-9]*$");
                result = regex.IsMatch(layerName);
            }
            return result;
        }

        /// <summary>
        /// Builds one BuildingPrototype from the children of a top-level layer. The children are
        /// scanned several times in a fixed order: name check, profile, the four bound layers, then
        /// the unit layers. If a reserved name appears more than once, each later layer replaces
        /// the earlier result.
        /// </summary>
        private void LayerProcess(Layer layer, out BuildingPrototype buildingPrototype)
        {
            buildingPrototype = new BuildingPrototype();

            Polyline buildingOutProfile = new Polyline();
            Plane buildingOutProfilePlane = new Plane();
            var airShafts = new List<Airshaft>();
            var halfAreaBounds = new List<HalfAreaBound>();
            var zeroAreaBounds = new List<ZeroAreaBound>();
            var sunCalBounds = new List<SunCalBound>();
            var mainFacadeBounds = new List<MainFacadeBound>();

            //每个购过程中生成的户型
            var eachBuildingUnits = new List<MyUnit>();

            //在新方法中对于每一个命名不符合规则的图层产生报错并提示具体图层名字
            foreach (Layer l in FileProcessing.AllLayers.Where(l => l.ParentLayerId == layer.Id))
            {

                //02/22更加严格的图层命名检查
                if (!CheckUnitLayerName(l))
                {
                    // The whole name check runs before any parsing, so a badly named layer stops
                    // the building before any unit is added to the imported library.
                    throw new InvalidOperationException($"{layer.Name} > {l.Name}图层不符合户型图层命名规范");
                }

            }
            //优先解析轮廓线
            foreach (Layer l in FileProcessing.AllLayers.Where(l => l.ParentLayerId == layer.Id))
            {
                // The profile comes first because every bound and unit offset below is measured
                // from buildingOutProfilePlane.Origin, and the facade check needs
                // buildingOutProfile. With no profile layer, both keep their initial values.
                if (l.Name == "轮廓线")
                {
                    try
                    {
                        ProcessProfile(l, layer, out buildingOutProfile, out buildingOutProfilePlane, out airShafts);
                    }
                    catch (InvalidOperationException e)
                    {
                        this.ProcessSuccess = false;
                        throw e;
                    }
                    
                }
            }
            //再解析金剑内其他图层

            //解析半面积

            foreach (Layer l in FileProcessing.AllLayers.Where(l => l.ParentLayerId == layer.Id))
            {

                if (l.Name == "半面积")
                {
                    // Each bound list stores, for each of its curves, the vector from the profile
                    // center to the curve's first vertex.
                    halfAreaBounds = (ParseHalfAreaBound(layer, l, buildingOutProfilePlane.Origin));
                }

            }
            //解析不计容面积

            foreach (Layer l in FileProcessing.AllLayers.Where(l => l.ParentLayerId == layer.Id))
            {

                if (l.Name == "不计容")
                {
                    zeroAreaBounds = (ParseZeroAreaBound(layer, l, buildingOutProfilePlane.Origin));
                }

            }
            //解析日照周期分析区域
            foreach (var l in FileProcessing.AllLayers.Where(l => l.ParentLayerId == layer.Id))
            {
                if (l.Name == "日照采样范围")
                {
                    sunCalBounds = ParseSunCalBound(layer, l, buildingOutProfilePlane.Origin);
                }
            }
            //解析主立面范围
            foreach (var l in FileProcessing.AllLayers.Where(l => l.ParentLayerId == layer.Id))
            {
                if (l.Name == "主要立面范围")
                {
                    mainFacadeBounds = ParseMainFacadeBound(layer, l, buildingOutProfilePlane.Origin, buildingOutProfile);
                }
            }

            //解析单一户型

            foreach (Layer l in FileProcessing.AllLayers.Where(l => l.ParentLayerId == layer.Id))
            {



                //02/22更加严格的图层命名检查
                //改成逐个排出
                if (l.Name != "轮廓线" && l.Name != "半面积" && l.Name != "不计容" && l.Name != "日照采样范围" && l.Name != "主要立面范围")//户型图层
                {
                    // Each unit layer can yield several units, one per processor built from its
                    // grouped objects.
                    List<UnitLayerProcessor> resultProcessorGroup = this.CreateProcessList(l);

                    foreach (UnitLayerProcessor processor in resultProcessorGroup)
                    {
                        try
                        {
                            processor.RunProcessor();
                        }
                        catch (InvalidOperationException e)
                        {
                            this.ProcessSuccess = false;
                            throw e;
                        }
                        

                        // The unit area adds the processor's FullArea and HalfArea as they are.
                        // The rooms below compute their own areas from their outlines.
                        var myArea = processor.FullArea + processor.HalfArea;

                        //解析户型轮廓
                        List<MyPoint> rhinoProfilePoints = new List<MyPoint>();
                        foreach (Point3d o in processor.UnitProfile)
                        {
                            rhinoProfilePoints.Add(new MyPoint(o.X, o.Y, o.Z));
                        }

                        // The unit center is the plain average of the profile points: (0,0,0),
                        // (4,0,0), (4,2,0) and (0,2,0) give (2,1,0).
                        var center = new MyPoint(rhinoProfilePoints.Average(p => p.X), rhinoProfilePoints.Average(p => p.Y), rhinoProfilePoints.Average(p => p.Z));

                        //解析户型包括的房间

                        List<MyRoom> myRooms = new List<MyRoom>();
                        foreach (var polyline in processor.FullAreaField)
                        {
                            List<MyPoint> roomMyPoints = new List<MyPoint>();
                            foreach (Point3d point3d in polyline)
                            {
                                roomMyPoints.Add(new MyPoint(point3d.X, point3d.Y, point3d.Z));
                            }

                            // Room centers are stored relative to the unit center. With the unit
                            // above, a room averaging (1,1,0) gets (-1,0,0).
                            var roomCenter = new MyPoint(roomMyPoints.Average(p => p.X), roomMyPoints.Average(p => p.Y), roomMyPoints.Average(p => p.Z)) - center;
                            MyRoom myRoom = new MyRoom(roomMyPoints, roomCenter,"fullArea", AreaMassProperties.Compute(polyline.ToNurbsCurve()).Area);
                            myRooms.Add(myRoom);
                        }

                        foreach (var polyline in processor.HalfAreaField)
                        {
                            List<MyPoint> roomMyPoints = new List<MyPoint>();

                            foreach (Point3d point3d in polyline)
                            {
                                roomMyPoints.Add(new MyPoint(point3d.X, point3d.Y, point3d.Z));
                            }

                            var roomCenter = new MyPoint(roomMyPoints.Average(p => p.X), roomMyPoints.Average(p => p.Y), roomMyPoints.Average(p => p.Z)) - center;
                            // Half-area rooms count half their enclosed area: a 3 by 2 outline
                            // encloses 6 and is stored as 3.
                            MyRoom myRoom = new MyRoom(roomMyPoints, roomCenter, "halfArea", AreaMassProperties.Compute(polyline.ToNurbsCurve()).Area / 2);
                            myRooms.Add(myRoom);
                        }


                        var unitTag = l.Name;
                        //转离原点绝对坐标
                        var transOffset = new Point3d(center.X, center.Y, center.Z) - buildingOutProfilePlane.Origin;
                        var transVector = new MyVector(transOffset.X, transOffset.Y, transOffset.Z);

                        // The unit tag is the unit layer's name, which has passed
                        // CheckUnitLayerName.
                        MyUnit myUnit = new MyUnit(rhinoProfilePoints, transVector, myArea, unitTag);
                        myUnit.SetRoom(myRooms);

                        eachBuildingUnits.Add(myUnit);
                        // Each unit goes both into this building's list and into the imported unit
                        // library.
                        MyUnit.AddUnitToImportedUnitLibrary(myUnit);
                    }
                    

                }
            }

            // The profile collects every parsed part; lists for absent layers stay empty.
            BuildingProfile buildingProfile = new BuildingProfile();
            buildingProfile.SetProfile(buildingOutProfile, buildingOutProfilePlane);
            buildingProfile.SetAirshaft(airShafts);
            buildingProfile.SetHalfArea(halfAreaBounds);
            buildingProfile.SetZeroArea(zeroAreaBounds);
            buildingProfile.SetSunCalBound(sunCalBounds);
            buildingProfile.SetMainFacadeBound(mainFacadeBounds);
            //只返回当前建筑的户型
            
            

            buildingPrototype = new BuildingPrototype(eachBuildingUnits, buildingProfile, layer.Name, "导入");
        }

        /// <summary>
        /// Splits the objects on one unit layer into processors, one per unit. An object with no
        /// groups forms a unit alone. A grouped object pulls in every not-yet-claimed object on the
        /// layer that shares any group with it, plus every such object on the unit layer's "半面积"
        /// child as half-area input. For example, A and B in group 1 plus ungrouped C give two
        /// processors: {A, B} and {C}.
        /// </summary>
        private List<UnitLayerProcessor> CreateProcessList(Layer layer)
        {
            var result = new List<UnitLayerProcessor>();
            var objectList = FileProcessing.Objects.FindByLayer(layer);
            // Stays empty when the unit layer has no "半面积" child; if several exist, the last one
            // found is used.
            File3dmObject[] halfAreaLayerObjectList = new File3dmObject[0];

            var tempLayerList = FileProcessing.AllLayers
                .Where(l => l.ParentLayerId == layer.Id);

            foreach (Layer l in tempLayerList)
            {
                if (l.Name == "半面积")
                {
                    halfAreaLayerObjectList = FileProcessing.Objects.FindByLayer(l);
                }
            }
            
            // IDs already assigned to a processor, so each object is claimed by at most one
            // processor.
            HashSet<Guid> tempGuidList = new HashSet<Guid>();
            foreach (var obj in objectList)
            {
                

                if (!tempGuidList.Contains(obj.Id))
                {
                    UnitLayerProcessor processor = new UnitLayerProcessor(layer, FileProcessing);
                    //加入自身
                    processor.FullObjectID.Add(obj.Id);
                    //加入组的
                    if (obj.Attributes.GroupCount > 0)
                    {
                        var tGroup = obj.Attributes.GetGroupList();
                        foreach (var obj2 in objectList)
                        {
                            
                            if (!tempGuidList.Contains(obj2.Id))
                            {
                                var tGroup2 = obj2.Attributes.GetGroupList();
                                // Any shared group is enough, but matches are tested only against
                                // the starting object's groups. An object linked to that object
                                // only through a third object's other group is not pulled in here.
                                if (tGroup != null && tGroup2 != null && tGroup.Intersect(tGroup2).Any())
                                {
                                    processor.FullObjectID.Add(obj2.Id);
                                    tempGuidList.Add(obj2.Id);
                                }
                            }
                            
                        }

                        foreach (var obj2 in halfAreaLayerObjectList)
                        {
                            
                            if (!tempGuidList.Contains(obj2.Id))
                            {
                                var tGroup2 = obj2.Attributes.GetGroupList();
                                if (tGroup != null && tGroup2 != null && tGroup.Intersect(tGroup2).Any())
                                {
                                    processor.HalfObjectID.Add(obj2.Id);
                                    tempGuidList.Add(obj2.Id);
                                }
                            }
                        }
                    }

                    result.Add(processor);
                    tempGuidList.Add(obj.Id);
                }

                

            }

            //检查是否有遗漏的半面积线
            foreach (var obj2 in halfAreaLayerObjectList)
            {
                // Every half-area curve must have been claimed through a group. A leftover one
                // shares no group with any unit object, and the whole import stops.
                if (!tempGuidList.Contains(obj2.Id))
                {
                    throw new InvalidOperationException($"{layer.Name}户型发现无归属的半面积线，请检查是否正确成组");
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the profile layer. Closed curves enclosing less than 0.01 are skipped, the largest
        /// remaining polyline becomes the building profile, and each other one becomes an air
        /// shaft. The output plane is parallel to world XY and centered on the profile's bounding
        /// box.
        /// </summary>
        private void ProcessProfile(Layer layer,Layer ParentLayer, out Polyline outProfile, out Plane outProfilePlane, out List<Airshaft> airshafts)
        {
            List<Polyline> plines = new List<Polyline>();
            airshafts = new List<Airshaft>();
            outProfile = new Polyline();
            outProfilePlane = new Plane();

            // Any other layer name leaves all outputs at their initial values.
            if (layer.Name == "轮廓线")
            {
                
                
                var objs = FileProcessing.Objects.FindByLayer(layer);

                foreach (var obj in objs)
                {
                    // Non-curve objects are ignored; an open curve stops the import with an error
                    // naming the building layer.
                    if (obj.Geometry.ObjectType == ObjectType.Curve)
                    {
                        var curve = (Curve)obj.Geometry;

                        //检查轮廓闭合
                        if (!curve.IsClosed)
                        {
                            throw new InvalidOperationException($"{ParentLayer.Name}的轮廓存在不闭合情况，请检查后重试");
                        }

                        if (AreaMassProperties.Compute(curve).Area < 0.01)
                        {
                            continue;
                        }
                        // Curves that don't convert to a polyline, or give no more than two
                        // points, are dropped.
                        curve.TryGetPolyline(out var pline);
                        if (pline!=null && pline.Count > 2)
                        {
                            plines.Add(pline);
                        }

                        
                    }
                }

                // A profile layer with no usable curve (empty, or holding only tiny or
                // non-polyline curves) fails the building here.
                if (plines.Count < 1)
                {
                    this.ProcessSuccess = false;
                    throw new InvalidOperationException($"无法准确解析{ParentLayer.Name}外轮廓信息");
                }

                // Sorting by enclosed area picks the outer outline. Areas 400, 9 and 4 make the
                // 400 curve the profile and the other two air shafts.
                var outProfilePolylines = plines.OrderByDescending(o => AreaMassProperties.Compute(o.ToNurbsCurve()).Area).ToList();
                outProfile = outProfilePolylines[0];

                //生成平面
                var builduingBounding = outProfile.ToNurbsCurve().GetBoundingBox(true);
                // The four corners lie on the box's lower face, so the center sits at the bottom
                // elevation: a box from (0,0,0) to (10,6,3) gives center (5,3,0).
                Point3d corner1 = builduingBounding.Corner(true, true, true);
                Point3d corner2 = builduingBounding.Corner(false, true, true);
                Point3d corner3 = builduingBounding.Corner(false, false, true);
                Point3d corner4 = builduingBounding.Corner(true, false, true);

                var centerPoint = new Polyline(new Point3d[]{corner1,corner2,corner3,corner4,corner1}).CenterPoint();

                outProfilePlane = new Plane(centerPoint, Vector3d.XAxis, Vector3d.YAxis);

                //解析通风井
                for (int i = 1; i < outProfilePolylines.Count(); i++)
                {
                    // Each air shaft keeps the vector from the profile center to its first vertex.
                    Vector3d v = new Point3d(outProfilePolylines[i][0]) - centerPoint;

                    airshafts.Add(new Airshaft(outProfilePolylines[i],v,null,null));
                }

                
            }
        }

        /// <summary>
        /// Places PreviewPlane beyond everything in the active document, so preview geometry is
        /// drawn away from the model. A document whose geometry reaches (200, 100) gets a plane at
        /// (50200, 50100, 0).
        /// </summary>
        private void GetPlaneForPreview()
        {
            MyCommand.TurnOffSelectionHighlight();
            var objects = RhinoDoc.ActiveDoc.Objects;
            var bBox = BoundingBox.Empty;
            foreach (var obj in objects)
            {
                var geo = obj.Geometry;
                if (geo != null)
                {
                    // Objects without geometry are skipped; the box grows to cover all the others.
                    bBox.Union(geo.GetBoundingBox(true));
                }
            }

            var pointPreview = new Point3d(bBox.Max.X, bBox.Max.Y, 0) + new Vector3d(50000, 50000, 0);
            this.PreviewPlane = new Plane(pointPreview, Vector3d.XAxis, Rhino.Geometry.Vector3d.YAxis);
        }

        #region 解析半面积参考线

        /// <summary>
        /// Reads the closed curves on a "半面积" layer into bounds. Open curves stop the import,
        /// non-curves are ignored, and curves that don't give a polyline of more than two points
        /// are dropped.
        /// </summary>
        private List<HalfAreaBound> ParseHalfAreaBound(Layer parentLayer, Layer layer,Point3d buildingProfileCenterPoint)
        {

            // The name guard makes a mismatched layer throw instead of being parsed as the wrong
            // bound type.
            if (layer.Name != "半面积")
            {
                throw new InvalidOperationException($"图层命名未符合要求，无法解析");
            }

            var result = new List<HalfAreaBound>();
            var objectlist = FileProcessing.Objects.FindByLayer(layer);

            foreach (var obj in objectlist)
            {
                if (obj.Geometry.ObjectType == ObjectType.Curve)
                {
                    var curve = (Curve)obj.Geometry;
                    //检查闭合性
                    if (!curve.IsClosed)
                    {
                        throw new InvalidOperationException($"{parentLayer.Name}的半面积线存在未闭合曲线，请检查后重试");
                    }

                    curve.TryGetPolyline(out var pline);
                    if (pline!=null && pline.Count > 2)
                    {
                        // The stored vector runs from the profile center to the first vertex:
                        // vertex (15,8,0) with center (10,3,0) gives (5,5,0).
                        var vector = new Vector3d(pline[0] - buildingProfileCenterPoint);
                        result.Add(new HalfAreaBound(pline,vector));
                    }
                }
            }

            return result;
        }

        #endregion

        #region 解析不计容参考线

        /// <summary>
        /// Reads the "不计容" layer the same way as ParseHalfAreaBound, producing ZeroAreaBound items.
        /// </summary>
        private List<ZeroAreaBound> ParseZeroAreaBound(Layer parentLayer, Layer layer, Point3d buildingProfileCenterPoint)
        {

            if (layer.Name != "不计容")
            {
                throw new InvalidOperationException($"图层命名未符合要求，无法解析");
            }

            var result = new List<ZeroAreaBound>();
            var objectlist = FileProcessing.Objects.FindByLayer(layer);

            foreach (var obj in objectlist)
            {
                if (obj.Geometry.ObjectType == ObjectType.Curve)
                {
                    var curve = (Curve)obj.Geometry;
                    if (!curve.IsClosed)
                    {
                        throw new InvalidOperationException($"{parentLayer.Name}的不计容面积线存在未闭合曲线，请检查后重试");
                    }
                    curve.TryGetPolyline(out var pline);
                    if (pline != null && pline.Count>2)
                    {
                        var vector = new Vector3d(pline[0] - buildingProfileCenterPoint);
                        result.Add(new ZeroAreaBound(pline, vector));
                    }
                }
            }

            return result;
        }

        #endregion

        #region 解析日照周期区域

        /// <summary>
        /// Reads the "日照采样范围" layer the same way, producing SunCalBound items with vectors from the
        /// profile center.
        /// </summary>
        private List<SunCalBound> ParseSunCalBound(Layer parentLayer, Layer layer, Point3d buildingProfileCenterPoint)
        {
            if (layer.Name != "日照采样范围")
            {
                throw new InvalidOperationException($"图层命名未符合要求，无法解析");
            }

            var result = new List<SunCalBound>();
            var objectlist = FileProcessing.Objects.FindByLayer(layer);

            foreach (var obj in objectlist)
            {
                if (obj.Geometry.ObjectType == ObjectType.Curve)
                {
                    var curve = (Curve)obj.Geometry;
                    if (!curve.IsClosed)
                    {
                        throw new InvalidOperationException($"{parentLayer.Name}的日照采样范围存在未闭合曲线，请检查后重试");
                    }
                    curve.TryGetPolyline(out var pline);
                    if (pline != null && pline.Count > 2)
                    {
                        var vector = new Vector3d(pline[0] - buildingProfileCenterPoint);
                        result.Add(new SunCalBound(pline, vector));
                    }
                }
            }

            return result;
        }

        #endregion

        #region 解析主要朝向
        /// <summary>
        /// Reads main facade curves like the other bound parsers. A curve is also kept only if it
        /// meets the building profile at exactly two single points within the document's absolute
        /// tolerance. Curves failing that test are dropped without an error.
        /// </summary>
        private List<MainFacadeBound> ParseMainFacadeBound(Layer parentLayer, Layer layer, Point3d buildingProfileCenterPoint, Polyline buildingOutProfile)
        {
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            if (layer.Name != "主要立面范围")
            {
                throw new InvalidOperationException("图层命名未符合要求，无法解析");
            }

            var result = new List<MainFacadeBound>();
            var objectList = FileProcessing.Objects.FindByLayer(layer);

            foreach (var obj in objectList)
            {
                if (obj.Geometry.ObjectType == ObjectType.Curve)
                {
                    //检查闭合性

                    var curve = (Curve)obj.Geometry;
                    if (!curve.IsClosed)
                    {
                        throw new InvalidOperationException($"{parentLayer.Name}的主要立面范围存在未闭合曲线，请检查后重试");
                    }
                    curve.TryGetPolyline(out var pline);
                    if (pline != null && pline.Count > 2)
                    {

                        //检查每个主要朝向范围确保只有2个相交点，即为两个端点确保正确
                        var curveIntersections = Intersection.CurveCurve(curve,
                            buildingOutProfile.ToNurbsCurve(), tol, tol);

                        // Both events must be points, not overlaps. A curve crossing the profile
                        // twice passes; one running along a profile segment gives an overlap event
                        // and is dropped.
                        if (curveIntersections.Count == 2 && curveIntersections[0].IsPoint && curveIntersections[1].IsPoint)
                        {
                            var vector = new Vector3d(pline[0] - buildingProfileCenterPoint);
                            result.Add(new MainFacadeBound(pline, vector));
                        }
                    }
                }
            }

            // Empty when no curve passes.
            return result;
        }
        #endregion
    }
}
