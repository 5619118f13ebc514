/*
 * Holds one design option for a site plan: the placed buildings, their fitness scores, a
 * sunshine-coloured ground mesh and the Rhino display objects that show them. An option is
 * produced by deep-copying the grouped original buildings, passing them to Solver and then to
 * MASGenerator, and registering the result in DesignOptions.Options when its fitness is not above
 * 0.9. Child options are deep copies that record the parent's ID. After an edit, Reset recomputes
 * neighbours, validation, fitness, dimensions and conflict labels, then refreshes the sunshine
 * mesh. Display and MouseCallback come from DisplayInitialize and must exist before IsActive turns
 * them on.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AutoPlanning.DisplayConduit;
using AutoPlanning.Manager;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using ViewModel.Output;

#endregion

namespace AutoPlanning
{
    public class MyGeneration
    {
        private bool isActive;
        /// <summary>
        /// Starts from the sunlight manager's reference height. ColoringSite later syncs it with
        /// the view model's graph height and marks the sunshine mesh stale when the two differ.
        /// </summary>
        private double sunshineGraphSamplingHeight = SunlightManager.Instance.ReferencedPositionHeight;

        /// <summary>
        /// PointBuilding, CommonBuilding...
        /// </summary>
        public List<List<Building>> OriginalBuildings { get; set; } = new List<List<Building>>();

        /// <summary>
        /// Built lazily by InitOutBuildings, with one entry per residential building of the site
        /// manager. Its light counts feed the fitLightOut term of CalFitness.
        /// </summary>
        public List<OutBuilding> OutBuildings { get; set; }
        public int AlgorithmIndex { get; set; }

        public string ID { get; set; }
        public string ParentID { get; set; }
        public bool IsFavorite { get; set; } = true;

        //Buildings
        public List<Building> Buildings { get; set; } = new List<Building>();

        public DisplayConduit.BuildingDisplayConduit Display { get; set; }
        public MyMouseCallback MouseCallback { get; set; }
        public List<Mesh> DisplayMeshes { get; set; } = new List<Mesh>();
        public List<AnnotationBase> DisplayAnnotation { get; set; } = new List<AnnotationBase>();
        public List<TextDot> DisplayComments { get; set; } = new List<TextDot>();
        public List<Curve> DisplayDetailedCurves { get; set; } = new List<Curve>();
        public bool IsOriginal { get; set; }
        public bool IsModified { get; set; }
        public bool IsValid { get; set; }
        /// <summary>
        /// The setter acts only on a real change, so assigning the current value does nothing. True
        /// enables the conduit and mouse callback, adds helper points and pushes the sampling
        /// height to the view model. False removes the helper points and layer, disables both and
        /// hides every gumball.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive == value) return;
                isActive = value;
                if (isActive)
                {
                    On();
                }
                else
                {
                    Off();
                }
            }
        }

        /// <summary>
        /// The five partial scores are written by CalFitness and kept only so CalTotalFitness can
        /// print them next to the total.
        /// </summary>
        private double fitBound;
        private double fitBuilding;
        private double fitObstacle;
        private double fitLightIn;
        private double fitLightOut;

        public List<MyGeneration> ChildGeneration { get; set; } = new List<MyGeneration>();

        public bool SunshineUptoDate { get; set; }
        public double Fitness { get; set; }
        /// <summary>
        /// Sunshine-coloured ground mesh from ColoringSite. It stays null until the first
        /// colouring, and UpdateDisplayMesh throws while it is null.
        /// </summary>
        private Mesh ColoredLandMesh { get; set; }

        public double SunshineGraphSamplingHeight
        {
            get => sunshineGraphSamplingHeight;
            set => sunshineGraphSamplingHeight = value;
        }

        public Bitmap MonoPreview { get; set; }
        public OutputData OutputData { get; set; }

        // initial generation
        public MyGeneration(List<List<Building>> originalbuildings, int algorithmIndex)
        {
            // Keeps the grouped buildings as given without copying them. The search methods copy
            // them each time instead, so the same generation can run several searches from the
            // same start. Each construction of an initial generation also increments the shared
            // iteration counter.
            OriginalBuildings = originalbuildings;
            AlgorithmIndex = algorithmIndex;
            IsOriginal = true;
            IsModified = false;
            SunshineUptoDate = false;
            GenerationIterator.IterationTimes++;
        }

        // one generation be saved by serializing into json
        public MyGeneration(List<Building> buildingList, string id, bool original, bool modified, bool active,
            bool sunshineUptoDate, Bitmap preview)
        {
            // Rebuilds a saved option. Neighbours are computed before each building validates, the
            // same order Reset uses, so every neighbour list is filled first.
            foreach (var b in buildingList)
            {
                Buildings.Add(b);
            }

            CalNeighbours();
            foreach (var b in Buildings)
            {
                b.CheckValidation();
            }

            ID = id;
            IsOriginal = original;
            IsModified = modified;
            IsValid = true;
            SunshineUptoDate = sunshineUptoDate;
            // Display and MouseCallback must be created before IsActive is assigned, because On
            // uses both.
            DisplayInitialize(false);
            // Set after the display setup, since On needs Display and MouseCallback.
            IsActive = active;
            if (preview != null)
                MonoPreview = preview;
            else
            {
                // With no stored preview, a screenshot is rendered. That needs the display set up
                // just above.
                GetPreview();
            }

            OutputDataInitialize();
        }

        // create copied one generation
        private MyGeneration(MyGeneration myGeneration, bool original = false, bool modified = false)
        {
            // Each building is deep-copied through the Building copy constructor, so editing the
            // child does not move the parent's buildings.
            foreach (var b in myGeneration.Buildings)
            {
                Buildings.Add(new Building(b));
            }

            if (myGeneration.ColoredLandMesh != null)
                ColoredLandMesh = myGeneration.ColoredLandMesh.DuplicateMesh();
            AlgorithmIndex = myGeneration.AlgorithmIndex;
            IsValid = myGeneration.IsValid;
            // Display objects, the preview and the statistics are created only for a valid source,
            // which must then already have a MonoPreview to copy.
            if (IsValid)
            {
                DisplayInitialize(false);
                MonoPreview = new Bitmap(myGeneration.MonoPreview);
                OutputDataInitialize();
            }

            IsOriginal = original;
            IsModified = modified;
            // isActive starts false, so this assignment returns at once in the setter. Off
            // therefore never runs, which matters for invalid copies whose Display is still null.
            IsActive = false;
            IsFavorite = myGeneration.IsFavorite;
            SunshineUptoDate = myGeneration.SunshineUptoDate;
            SunshineGraphSamplingHeight = myGeneration.SunshineGraphSamplingHeight;
            // The copy records the source's ID as its parent before it draws a fresh GUID of its
            // own.
            ParentID = myGeneration.ID;
            NewID();
        }

        public void CreateChildDesignOption()
        {
            ChildGeneration.Add(new MyGeneration(this));
        }

        /// <summary>
        /// A group counts as point-placed by its first building only. The loop stops at the first
        /// group that matches.
        /// </summary>
        private bool ThereIsPointBuilding()
        {
            var pointPosition = false;
            for (var j = 0; j < OriginalBuildings.Count; j++)
            {
                if (!OriginalBuildings[j][0].IsPointBuilding()) continue;
                pointPosition = true;
                break;
            }

            return pointPosition;
        }

        private void Generate()
        {
            var firstPhaseBuildings = new List<Building>();
            var listToBeSearch = new List<List<Building>>();
            var redLine = MySiteManager.Instance.MysiteObj.SiteRedline.Curve;
            if (redLine == null)
                throw new InvalidOperationException("RedLineInvalid");

            // Index 0 does nothing. Index 1 runs six surrounding-population rounds, each from a
            // fresh deep copy. Any other index feeds every original building, uncopied and
            // flattened, straight into the MAS step.
            switch (AlgorithmIndex)
            {
                case 0:
                    break;

                case 1: //SearchSurroundingPopulation
                    for (var i = 0; i < 6; i++)
                    {
                        // A fresh copy each round keeps the originals unchanged by the solver's
                        // rotations, so every round starts from the same layout.
                        listToBeSearch = CopyBuildingListList();
                        IsValid = Solver.SurroundingPopulation(listToBeSearch, redLine, out firstPhaseBuildings);
                        //Gen1: successed;Gen0: failed
                        if (firstPhaseBuildings.Count > 0) // deep copy to avoid propRotating every time a loop start
                        {
                            IsValid = true;
                            NonRandomMAS(firstPhaseBuildings);
                        }
                    }

                    break;

                default: // NonRandom

                    IsValid = true;
                    for (var k = 0; k < OriginalBuildings.Count; k++)
                    {
                        for (var i = 0; i < OriginalBuildings[k].Count; i++)
                        {
                            firstPhaseBuildings.Add(OriginalBuildings[k][i]);
                        }
                    }

                    IsValid = true;
                    NonRandomMAS(firstPhaseBuildings);
                    break;
            }
        }

        /// <summary>
        /// The four grid searches differ only in the angle index and rotation flag given to
        /// Solver.SearchInGrid. This one passes the caller's angle index and allows rotation. Each
        /// search throws when the site red line is missing, works on a deep copy of the originals
        /// and always hands the solver's output to NonRandomMAS.
        /// </summary>
        public void SearchPositionWithPointAndRotation(int angleRangeIndex, List<Point3d> grid)
        {
            var firstPhaseBuildings = new List<Building>();
            var redLine = MySiteManager.Instance.MysiteObj.SiteRedline.Curve;
            if (redLine == null)
                throw new InvalidOperationException("RedLineInvalid");

            var listToBeSearch = CopyBuildingListList();
            IsValid = Solver.SearchInGrid(angleRangeIndex, listToBeSearch, redLine, grid, true, out firstPhaseBuildings,
                false);
            NonRandomMAS(firstPhaseBuildings);
        }

        /// <summary>
        /// Uses angle index 0 and lets the caller decide whether buildings may be placed at an
        /// angle.
        /// </summary>
        public void SearchPositionWithoutPointButWithRotation(bool placeBuildingWithAngle, List<Point3d> grid)
        {
            var firstPhaseBuildings = new List<Building>();
            var redLine = MySiteManager.Instance.MysiteObj.SiteRedline.Curve;
            if (redLine == null)
                throw new InvalidOperationException("RedLineInvalid");

            var listToBeSearch = CopyBuildingListList();
            IsValid = Solver.SearchInGrid(0, listToBeSearch, redLine, grid, placeBuildingWithAngle,
                out firstPhaseBuildings, false);
            NonRandomMAS(firstPhaseBuildings);
        }

        /// <summary>
        /// Passes the caller's angle index but disables rotation.
        /// </summary>
        public void SearchPositionWithPointWithoutRotation(int angleRangeIndex, List<Point3d> grid)
        {
            var firstPhaseBuildings = new List<Building>();
            var redLine = MySiteManager.Instance.MysiteObj.SiteRedline.Curve;
            if (redLine == null)
                throw new InvalidOperationException("RedLineInvalid");

            var listToBeSearch = CopyBuildingListList();
            IsValid = Solver.SearchInGrid(angleRangeIndex, listToBeSearch, redLine, grid, false, out firstPhaseBuildings,
                false);
            NonRandomMAS(firstPhaseBuildings);
        }

        /// <summary>
        /// Uses angle index 0 with rotation disabled.
        /// </summary>
        public void SearchPositionWithoutPointWithoutRotation(List<Point3d> grid)
        {
            var firstPhaseBuildings = new List<Building>();
            var redLine = MySiteManager.Instance.MysiteObj.SiteRedline.Curve;
            if (redLine == null)
                throw new InvalidOperationException("RedLineInvalid");

            var listToBeSearch = CopyBuildingListList();
            IsValid = Solver.SearchInGrid(0, listToBeSearch, redLine, grid, false, out firstPhaseBuildings, false);
            NonRandomMAS(firstPhaseBuildings);
        }

        public void SearchSurroundingPopulation()
        {
            var firstPhaseBuildings = new List<Building>();
            var redLine = MySiteManager.Instance.MysiteObj.SiteRedline.Curve;
            if (redLine == null)
                throw new InvalidOperationException("RedLineInvalid");

            var listToBeSearch = CopyBuildingListList();
            IsValid = Solver.SurroundingPopulation(listToBeSearch, redLine, out firstPhaseBuildings);
            //Gen1: successed;Gen0: failed
            if (firstPhaseBuildings.Count > 0) // deep copy to avoid propRotating every time a loop start
            {
                IsValid = true;
                NonRandomMAS(firstPhaseBuildings);
            }
        }

        public void SearchRandomPopulation(int angleRangeIndex, bool isRotated)
        {
            var redLine = MySiteManager.Instance.MysiteObj.SiteRedline.Curve;
            if (redLine == null)
                throw new InvalidOperationException("RedLineInvalid");

            // Unlike the grid searches, this skips Solver. It flattens deep copies of all groups
            // and asks MASGenerator for its random mode with the caller's rotation settings.
            var gen = new MASGenerator(FlattenBuildingListList(OriginalBuildings), AlgorithmIndex, true, isRotated,
                angleRangeIndex);
            MASComplete(gen);
        }

        /// <summary>
        /// Returns new Building copies in group order. For example, groups of 2 and 3 buildings
        /// give a list of 5 copies.
        /// </summary>
        private List<Building> FlattenBuildingListList(List<List<Building>> buildings)
        {
            var ret = new List<Building>();
            for (var i = 0; i < buildings.Count; i++)
            {
                for (var j = 0; j < buildings[i].Count; j++)
                {
                    ret.Add(new Building(buildings[i][j]));
                }
            }

            return ret;
        }

        private List<List<Building>> CopyBuildingListList()
        {
            return OriginalBuildings.Select(buildings => buildings.Select(b => new Building(b)).ToList()).ToList();
        }

        /// <summary>
        /// Replaces Buildings with the generator's result. A fitness above 0.9 marks the option
        /// invalid: 0.85 gives a valid option, 0.95 an invalid one. Only a valid option gets a new
        /// ID, is added to the global DesignOptions.Options list and gets its statistics built.
        /// </summary>
        private void MASComplete(MASGenerator generator)
        {
            Buildings = generator.Run();
            IsValid = generator.Fitness > 0.9 ? false : true;
            Fitness = generator.Fitness;

            if (IsValid)
            {
                NewID();
                DesignOptions.Options.Add(this);
                OutputDataInitialize();
            }
        }

        private void NonRandomMAS(List<Building> firstPhaseBuildings)
        {
            IsValid = true;
            if (IsValid)
            {
                // The false argument selects MASGenerator's non-random mode, starting from the
                // buildings already placed by the solver.
                var generator = new MASGenerator(firstPhaseBuildings, AlgorithmIndex, false, true, 0);
                MASComplete(generator);
            }
        }

        private void NewID()
        {
            ID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Rebuilds every neighbour list from scratch, so repeated calls do not pile up duplicates.
        /// Each pair is tested once and linked both ways when their origins are strictly closer
        /// than maxDistance. With the default 100, origins 99.9 apart are neighbours and origins
        /// exactly 100 apart are not.
        /// </summary>
        public void CalNeighbours(double maxDistance = 100)
        {
            foreach (var b in Buildings)
            {
                b.Neighbors = new List<Building>();
            }

            for (var i = 0; i < Buildings.Count - 1; i++)
            {
                var b1 = Buildings[i];
                for (var j = i + 1; j < Buildings.Count; j++)
                {
                    var b2 = Buildings[j];
                    if (b1.Position.Origin.DistanceTo(b2.Position.Origin) < maxDistance)
                    {
                        b1.Neighbors.Add(b2);
                        b2.Neighbors.Add(b1);
                    }
                }
            }
        }

        private void CheckValidation()
        {
            // fitState
            foreach (var b in Buildings)
            {
                b.CheckValidation();
            }
        }

        /// <summary>
        /// Order matters: the surrounding buildings must exist and be analysed against the current
        /// Buildings before CalFitness reads their light counts. The partial scores are then
        /// written to the Rhino command line.
        /// </summary>
        private void CalTotalFitness()
        {
            InitOutBuildings();

            AlalyzeLightOut();

            CalFitness();

            RhinoApp.WriteLine(string.Format("Fitness：{0:F2}; FitBound: {1:F2}; FitBuilding: {2:F2}; FitObstacle: ",
                                   Fitness, fitBound, fitBuilding) +
                               string.Format("{0:F2}; FitLightIn: {1:F2}; FitLightOut: {2:F2}", fitObstacle, fitLightIn,
                                   fitLightOut));
        }

        private void InitOutBuildings()
        {
            // Built only once per generation. Later calls reuse the same list, and the light
            // analysis is rerun on it.
            if (OutBuildings != null) return;
            OutBuildings = new List<OutBuilding>();
            foreach (var t in MySiteManager.Instance.ResiBuildingList)
            {
                OutBuildings.Add(new OutBuilding(t.Brep));
            }
        }

        /// <summary>
        /// The three conflict terms are the share of buildings in each kind of conflict, each
        /// between 0 and 1. For example, 4 buildings with one bound conflict give fitBound = 0.25.
        /// The two light terms divide the summed first light count by the summed second one, and
        /// fall back to 0 when that second sum is 0. Fitness is the plain sum of all five terms.
        /// </summary>
        private void CalFitness()
        {
            var sumConfBound = 0;
            var sumConfBuilding = 0;
            var sumConfObstacle = 0;
            var total = Buildings.Count;

            var lightIn = new List<int>(new[] { 0, 0 });
            var lightOut = new List<int>(new[] { 0, 0 });

            foreach (var t in Buildings)
            {
                sumConfBound += t.IsConfWithBound ? 1 : 0;
                sumConfBuilding += t.IsConfWithBuilding ? 1 : 0;
                sumConfObstacle += t.IsConfWithObstacle ? 1 : 0;
                lightIn[0] += t.LightStatus[0];
                lightIn[1] += t.LightStatus[1];
            }

            foreach (var outBuilding in OutBuildings)
            {
                lightOut[0] += outBuilding.LightStatus[0];
                lightOut[1] += outBuilding.LightStatus[1];
            }

            fitBound = (double)sumConfBound / total;
            fitBuilding = (double)sumConfBuilding / total;
            fitObstacle = (double)sumConfObstacle / total;
            if (lightIn[1] == 0)
                fitLightIn = 0;
            else
            {
                fitLightIn = (double)lightIn[0] / lightIn[1];
            }

            if (lightOut[1] == 0)
                fitLightOut = 0;
            else
            {
                fitLightOut = (double)lightOut[0] / lightOut[1];
            }

            Fitness = fitBound + fitBuilding + fitObstacle + fitLightIn + fitLightOut; //last two is LightFitness
        }

        private void AlalyzeLightOut()
        {
            // fitState
            foreach (var outBuilding in OutBuildings)
            {
                outBuilding.FinalAnalyze(Buildings);
            }
        }

        /// <summary>
        /// The steps run in dependency order: neighbours, then per-building validation, then
        /// fitness, then the dimensions and labels that read the validation flags. With modify
        /// false the sunshine flag is left as is, so a refresh that is not an edit can reuse the
        /// existing mesh.
        /// </summary>
        public void Reset(bool modify = true)
        {
            // fitState
            CalNeighbours();
            CheckValidation();
            CalTotalFitness();
            UpdateAnnotation();
            UpdateComment();
            // A user edit moves buildings, so the sunshine colouring is stale. The mesh is
            // recomputed only while it is shown. Otherwise it is left to the next display request.
            if (modify)
                SunshineUptoDate = false;
            if (Display.ShowMeshes)
            {
                UpdateSunshineMeshDisplay();
            }

            IsModified = modify;
        }

        public void CloseAllGumballs()
        {
            foreach (var b in Buildings)
            {
                b.Gumball.HideGumball();
            }
        }

        public void ClearDisplayObject()
        {
            Display.Enabled = false;
            MouseCallback.Enabled = false;

            CloseAllGumballs();
        }

        public void UpdateSunshineMeshDisplay()
        {
            ColoringSite();
            UpdateDisplayMesh();
        }

        /// <summary>
        /// A CurIndex of -1 means no building is selected, so there is no editor to apply.
        /// </summary>
        public void ApplyCurBuildingEditor()
        {
            var curIndex = MouseCallback.CurIndex;
            if (curIndex == -1)
                return;

            var editor = Buildings[curIndex].Gumball.BuildingEditor;
            if (editor != null)
            {
                editor.ApplyEditor();
                editor.Building.Gumball.HideGumball();
                RhinoDoc.ActiveDoc.Views.Redraw();
            }
        }

        private void On()
        {
            Display.Enabled = true;
            MouseCallback.Enabled = true;
            AdjustDisplay();
            ViewModel.MainViewModel.Instance.SunshineGraphHeight = SunshineGraphSamplingHeight;
        }

        private void Off()
        {
            DeleteDisplayHelpingGeo();
            Display.Enabled = false;
            MouseCallback.Enabled = false;
            CloseAllGumballs();
        }

        public void DisplayInitialize(bool displayEnable)
        {
            foreach (var b in Buildings)
            {
                b.Gumball = new MyGumball(b);
            }

            MouseCallback = new MyMouseCallback(Buildings);
            Display = new BuildingDisplayConduit(Buildings);
            UpdateAnnotation();
            UpdateComment();
            Display.Enabled = displayEnable;
        }

        /// <summary>
        /// Detail curves and unit tags are raised to each prototype's site height plus its building
        /// height, so they draw on top of the volume. Every tag is centred with text height 10.
        /// </summary>
        private void UpdateDetailPlan()
        {
            Display.UnitTags = new List<TextEntity>();
            DisplayDetailedCurves = new List<Curve>();
            for (var j = 0; j < Buildings.Count; j++)
            {
                foreach (var prototype in Buildings[j].Template.BuildingPrototypes)
                {
                    var heightData = prototype.HeightData;
                    var lineHeight = heightData.SiteHeight + heightData.ArchHeight;
                    var curves = prototype.DetailPlanCurve();
                    foreach (var t in curves)
                        t.Translate(new Vector3d(0, 0, lineHeight));
                    DisplayDetailedCurves.AddRange(curves);
                    foreach (var unit in prototype.UnitsOneFloor)
                    {
                        var tag = unit.Tag;
                        var plane = unit.UnitPlane.ToRhinoPlane();
                        plane.Translate(new Vector3d(0, 0, lineHeight));
                        var entity = new TextEntity
                        {
                            Plane = plane,
                            RichText = tag,
                            TextHeight = 10,
                            Justification = TextJustification.Center
                        };
                        Display.UnitTags.Add(entity);
                    }
                }
            }

            Display.DetailCurves = DisplayDetailedCurves;
        }

        private void PostProcessing()
        {
            ColoringSite();
        }

        private void ColoringSite()
        {
            // A change of graph height in the view model makes the stored mesh stale, even when
            // the buildings have not moved.
            if (SunshineGraphSamplingHeight != ViewModel.MainViewModel.Instance.SunshineGraphHeight)
            {
                SunshineGraphSamplingHeight = ViewModel.MainViewModel.Instance.SunshineGraphHeight;
                SunshineUptoDate = false;
            }

            if (SunshineUptoDate)
                return;

            // The boundary is moved up to the sampling height before meshing, so the colours
            // describe that level. The move does not change the area computed next.
            var analyzeBoundary = GetAnalyzeBoundary();
            analyzeBoundary.Translate(new Vector3d(0, 0, SunshineGraphSamplingHeight));
            var siteArea = AreaMassProperties.Compute(analyzeBoundary).Area;
            var param = new QuadRemeshParameters();
            // One quad is aimed at for every 4 area units, with at least 2000. An area of 6000
            // gives 1500, which is raised to 2000. An area of 20000 gives 5000.
            var convert = Convert.ToInt32(siteArea / 4);
            if (convert < 2000)
            {
                convert = 2000;
            }

            param.TargetQuadCount = convert;
            var quadMesh = Mesh.CreateFromPlanarBoundary(analyzeBoundary, MeshingParameters.Default,
                RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            quadMesh = quadMesh.QuadRemesh(param);

            var outBs = GetOutBuildings();
            // Shadows come from both the generation's buildings and every residential and other
            // site building, across the sun positions held by SunlightManager.
            ColoredLandMesh =
                HoursShadowOutline.ShadowColorMesh(quadMesh, Buildings, outBs, SunlightManager.Instance.SunLightList);

            SunshineUptoDate = true;
        }

        /// <summary>
        /// Covers the red line and all residential buildings. The first four bounding-box corners
        /// form the bottom face, and they are closed into a rectangle by repeating the first
        /// corner.
        /// </summary>
        private Curve GetAnalyzeBoundary()
        {
            var redline = MySiteManager.Instance.MysiteObj.SiteRedline.Curve;
            var boundingBox = BoundingBox.Empty;
            boundingBox.Union(redline.GetBoundingBox(true));
            foreach (var building in MySiteManager.Instance.ResiBuildingList)
            {
                boundingBox.Union(building.Brep.GetBoundingBox(true));
            }

            var corners = boundingBox.GetCorners();
            var a = corners[0];
            var b = corners[1];
            var c = corners[2];
            var d = corners[3];

            var plgn = new Polyline(new List<Point3d>() { a, b, c, d, a });
            return plgn.ToNurbsCurve();
        }

        private List<Brep> GetOutBuildings()
        {
            var Bs = new List<Brep>();
            foreach (var b in MySiteManager.Instance.ResiBuildingList)
            {
                Bs.Add(b.Brep);
            }

            foreach (var b in MySiteManager.Instance.OtherBuildingList)
            {
                Bs.Add(b.Brep);
            }

            return Bs;
        }

        private void DisplaySunshineLandMesh()
        {
            if (ColoredLandMesh == null)
                throw new InvalidOperationException("No effective sunshine mesh.");

            DisplayMeshes.Add(ColoredLandMesh);
        }


        private void UpdateDisplayMesh()
        {
            if (ColoredLandMesh == null)
                throw new InvalidOperationException("No effective sunshine mesh.");

            var Ms = new List<Mesh>() { ColoredLandMesh };
            Display.UpdateMesh(Ms);
        }

        /// <summary>
        /// Relies on Display already existing. The conduit is on only while the hidden view is
        /// drawn, with meshes and comments hidden, and the 800 by 600 screenshot is kept as
        /// MonoPreview. Comments are turned back on afterwards, but ShowMeshes stays false.
        /// </summary>
        public void GetPreview()
        {
            Display.Enabled = true;
            RhinoView hiddenView = MyCommand.HiddenView(null, null,
                new List<Curve>() { MySiteManager.Instance.MysiteObj.SiteRedline.Curve });
            Display.ShowMeshes = false;
            Display.ShowComments = false;

            hiddenView.Redraw();
            MonoPreview = MyCommand.TakeHiddenScreenshot(hiddenView, 800, 600);
            Display.ShowComments = true;
            Display.Enabled = false;
            hiddenView.Close();
        }

        /// <summary>
        /// Neighbours are refreshed first. Every pair of buildings is then offered to
        /// GetlinearDimension with distance 100, and pairs for which it returns null get no
        /// dimension.
        /// </summary>
        private void UpdateAnnotation()
        {
            CalNeighbours();

            DisplayAnnotation = new List<AnnotationBase>();

            for (var i = 0; i < Buildings.Count - 1; i++)
            {
                var b1 = Buildings[i];
                for (var j = i + 1; j < Buildings.Count; j++)
                {
                    var b2 = Buildings[j];
                    var annotations = b1.GetlinearDimension(b2, 100);
                    if (annotations != null)
                        DisplayAnnotation.Add(annotations);
                }
            }

            Display.Annotations = DisplayAnnotation;
        }

        /// <summary>
        /// Only invalid buildings get a label, placed at the building's origin. The first conflict
        /// found supplies the full text, and any further conflicts add a single "..." once: a
        /// building with spacing, setback and obstacle conflicts shows the spacing text followed by
        /// "...". The sunlight check counts as failing whenever the building's first light count is
        /// positive.
        /// </summary>
        private void UpdateComment()
        {
            if (Buildings == null)
                return;
            DisplayComments = new List<TextDot>();
            foreach (var b in Buildings)
            {
                if (b.IsValid)
                    continue;
                var nullCondition = 0;
                var conflictInfo = "";
                if (b.IsConfWithBuilding)
                {
                    if (nullCondition < 1)
                    {
                        conflictInfo += "建筑间距碰撞";
                    }
                    else if (!conflictInfo.EndsWith("..."))
                    {
                        conflictInfo += "...";
                    }

                    nullCondition++;
                }

                if (b.IsConfWithBound)
                {
                    if (nullCondition < 1)
                    {
                        conflictInfo += "场地退线碰撞";
                    }
                    else if (!conflictInfo.EndsWith("..."))
                    {
                        conflictInfo += "...";
                    }

                    nullCondition++;
                }

                if (b.IsConfWithObstacle)
                {
                    if (nullCondition < 1)
                    {
                        conflictInfo += "场地障碍碰撞";
                    }
                    else if (!conflictInfo.EndsWith("..."))
                    {
                        conflictInfo += "...";
                    }

                    nullCondition++;
                }

                if ((double)b.LightStatus[0] / b.LightStatus[1] > 0)
                {
                    if (nullCondition < 1)
                    {
                        conflictInfo += "建筑日照不满足";
                    }
                    else if (!conflictInfo.EndsWith("..."))
                    {
                        conflictInfo += "...";
                    }

                    nullCondition++;
                }

                var comment = new TextDot(conflictInfo, b.Position.Origin);
                DisplayComments.Add(comment);
            }

            Display.Comments = DisplayComments;
        }

        /// <summary>
        /// Creates a fresh statistics object from this generation. ReCalculate only refreshes an
        /// existing one, so this must run before it.
        /// </summary>
        public void OutputDataInitialize()
        {
            OutputData = new OutputData(this);
        }

        public void ReCalculate()
        {
            OutputData.GetData(this);
        }

        /// <summary>
        /// Copies the statistics into view model objects. The title numbers from one, so index 0
        /// becomes option 1. The coverage ratio becomes an integer percentage: 0.356 shows as 36.
        /// </summary>
        public ViewModel.Output.OutputData OutputToViewModel(int i)
        {
            var outputData = new ViewModel.Output.OutputData()
            {
                Tag = i,
                Title = "方案 " + (i + 1).ToString(),
                SiteArea = OutputData.SiteArea,
                SumBuildingArea = OutputData.SumBuildingArea,
                AreaRatio = OutputData.AreaRatio,
                CoverageArea = OutputData.CoverageArea,
                CoverageRatio = Convert.ToInt32(OutputData.CoverageRatio * 100), //为了实时显示所以此处用了整数
                BuildingNumTotal = OutputData.BuildingNumTotal,
                Score = OutputData.Score
            };

            foreach (var output in OutputData.BuildingDatas)
            {
                outputData.BuildingDatas.Add(BuildingOutputToViewModel(output));
            }

            foreach (var output in OutputData.UnitDatas)
            {
                outputData.UnitDatas.Add(UnitOutputToViewModel(output));
            }

            outputData.PieChartBitmap = OutputData.BuildingRatioPieChart;
            outputData.OptionBitmap = OutputData.OptionBitmap;
            return outputData;
        }

        private ViewModel.Output.BuildingStatics BuildingOutputToViewModel(BuildingStatics buildingData)
        {
            return new ViewModel.Output.BuildingStatics()
            {
                Tag = buildingData.Tag,
                BuildingArea = buildingData.BuildingArea,
                FloorCount = buildingData.FloorCount,
                Height = buildingData.Height,
                BuildingNumber = buildingData.BuildingNumber,
                ThisTypeSumArea = buildingData.ThisTypeSumArea,
                UnitNumber = buildingData.UnitNumber
            };
        }

        private ViewModel.Output.UnitStatics UnitOutputToViewModel(UnitStatics unitData)
        {
            return new ViewModel.Output.UnitStatics()
            {
                NameTag = unitData.NameTag,
                UnitArea = unitData.UnitArea,
                UnitNumber = unitData.UnitNumber,
                ThisTypeSumArea = unitData.ThisTypeSumArea,
                UnitNumRatio = unitData.UnitNumRatio,
                UnitAreaRatio = unitData.UnitAreaRatio
            };
        }


        public List<Guid> DisplayHelpingGeoIds { get; set; }
        public string HelpingGeoLayerID { get; set; }

        /// <summary>
        /// Collects the bounding box of all document geometry and the building volumes, then
        /// doubles it about its centre. A box from (0,0,0) to (10,10,10) becomes (-5,-5,-5) to
        /// (15,15,15). Points are added at its two opposite corners on a locked layer named from a
        /// freshly baked ID, and their ids are recorded for DeleteDisplayHelpingGeo.
        /// </summary>
        public void AdjustDisplay()
        {
            var doc = RhinoDoc.ActiveDoc;
            DisplayHelpingGeoIds = new List<Guid>();
            var table = doc.Objects;
            var boundingBox = BoundingBox.Empty;
            foreach (var geo in table.Select(rhinoObj => rhinoObj.Geometry))
            {
                if (geo != null)
                    boundingBox.Union(geo.GetBoundingBox(true));
            }

            foreach (var b in Buildings)
            {
                boundingBox.Union(b.Volume.GetBoundingBox(true));
            }

            var param = Transform.Scale(boundingBox.Center, 2);
            boundingBox.Transform(param);
            var item = boundingBox.Corner(true, true, true);
            var item1 = boundingBox.Corner(false, false, false);
            new Line(item, item1).ToNurbsCurve();

            HelpingGeoLayerID = MyCommand.BakeID();
            var layerName = HelpingGeoLayerID + "(from AutoPlanning,don't touch)";
            var layer = doc.Layers.FindName(layerName, RhinoMath.UnsetIntIndex);
            // An existing layer of the same name is reused through its index. Otherwise a new
            // locked layer is added and its index is used for both points.
            int layerIndex = layer?.Index ?? RhinoMath.UnsetIntIndex;
            if (layer == null)
            {
                var display = new Layer
                {
                    Name = layerName,
                    IsLocked = true
                };
                layer = display;
                layerIndex = doc.Layers.Add(layer);
            }

            DisplayHelpingGeoIds.Add(doc.Objects.AddPoint(item,
                new ObjectAttributes { LayerIndex = layerIndex }));
            DisplayHelpingGeoIds.Add(doc.Objects.AddPoint(item1,
                new ObjectAttributes { LayerIndex = layerIndex }));

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Uses the ids and layer name recorded by the latest AdjustDisplay, so it is meant to
        /// follow an On call. The layer is unlocked before it is deleted.
        /// </summary>
        private void DeleteDisplayHelpingGeo()
        {
            var doc = RhinoDoc.ActiveDoc;
            doc.Objects.Delete(DisplayHelpingGeoIds, true);
            var layerName = HelpingGeoLayerID + "(from AutoPlanning,don't touch)";
            var layer = doc.Layers.FindName(layerName, RhinoMath.UnsetIntIndex);
            if (layer != null)
            {
                layer.IsLocked = false;
                doc.Layers.Delete(layer, true);
            }
        }

        /// <summary>
        /// Buildings are matched to the prototype by Tag rather than by reference. The search stops
        /// at the first building template that contains a prototype with the same tag.
        /// </summary>
        public bool UsingPrototypeTag(BuildingPrototype buildingPrototype)
        {
            foreach (var building in Buildings)
            {
                foreach (var prototype in building.Template.BuildingPrototypes)
                {
                    if (prototype.Tag == buildingPrototype.Tag)
                        return true;
                }
            }

            return false;
        }
    }
}
