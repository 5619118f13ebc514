/*
 * Collects the plugin's command handlers, which carry user input from the view models into the
 * shared managers, validate it, run the solvers and copy their results back into the view-model
 * collections. Calculation and generation follow one order: clear old results, check inputs,
 * process the red line when site curves are needed, copy settings, solve, check that results
 * exist, fill the view models, then sync a labelled commit through Uploader. RetrieveData goes the
 * other way: it walks the commit history and reloads settings, prototypes and generations by those
 * same labels. State lives mostly in static singletons (DesignOptions, MySiteManager,
 * SettingManager, BuildingTypeManager, MainViewModel.Instance), and several lists there must stay
 * index-aligned with each other. Prototype and unit-library edits each end by rebuilding the unit
 * ratios, building ratios and dual-composition connectors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using AutoPlanning.Database;
using AutoPlanning.Manager;
using MyToolkit;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using ViewModel;
using ViewModel.Commit;
using ViewModel.Output;
using ViewCapture = Rhino.Display.ViewCapture;

namespace AutoPlanning
{
    /// <summary>
    /// Most members are static and work only on the shared singletons. The instance members are the
    /// ones that read the injected ViewModel: PreCheckValue, the ReadInput family and
    /// CalculateHeight.
    /// </summary>
    public class MyCommand
    {
        /// <summary>
        /// Only this class can read the value, but anyone can set it. The input checks and the Get*
        /// copy methods take their values from here. Other code reads MainViewModel.Instance
        /// directly, so the two can differ if a different instance was injected.
        /// </summary>
        public MainViewModel ViewModel { private get; set; }

        public MyCommand(MainViewModel viewModel)
        {
            this.ViewModel = viewModel;
        }

        #region 项目管理
        /// <summary>
        /// Runs four checks in order and throws on the first failure: unit system, empty name,
        /// length, then duplicate name. A 21-character name therefore throws TooLongProjectName
        /// before any duplicate check. Only after all checks pass is the project added to the local
        /// list and synced.
        /// </summary>
        public void AddNewProject()
        {
            // The checks below throw exception messages that the caller shows; every model is
            // assumed to be in meters.
            if (CheckUnit() == false)
                throw new InvalidCastException("NotInMeterUnit");
            var name = ProjectViewModel.Instance.ProjectName;
            if (name == "")
                throw new InvalidOperationException("NullProjectName");
            if (name.Length > 20)
                throw new InvalidOperationException("TooLongProjectName");
            var allNames = CurrentProjectInfo.Instance.UsedNames;
            // Names must be unique among the user's projects. The comparison is case-sensitive and
            // exact.
            for (int i = 0; i < allNames.Count; i++)
                if (name == allNames[i])
                    throw new InvalidOperationException("RepeatProjectName");
            var targetProject = new ProjectData(name, null);
            ProjectViewModel.Instance.ProjectDataList.Add(targetProject);

            // The project is added locally first and then synced. After that, the used-name list
            // is reloaded so the next duplicate check sees it.
            var uploader = new Uploader();
            // The server sync uses the name and the ProjectID of the ProjectData built just above,
            // so the local entry and the server entry share an ID.
            uploader.SyncNewProject(targetProject.Name, targetProject.ProjectID);
            var reader = new Reader();
            reader.GetUsedProjectNames();
        }

        /// <summary>
        /// Deletes the project selected in the filtered view: it is soft-deleted on the server and
        /// removed from the full local list. The used-name list is refreshed afterwards so the
        /// freed name can be reused.
        /// </summary>
        public void RemoveProject()
        {
            var allProjects = ProjectViewModel.Instance.ProjectDataList;

            var allFilteredProjects = ProjectViewModel.Instance.FilteredProjectDataList;
            var index = ProjectViewModel.Instance.ProjectSelectedIndex;
            // The index refers to the filtered list. The match in the full list is found by
            // ProjectID, not by position.
            if (allFilteredProjects.Count != 0 && index != -1)
            {
                var targetProject = allFilteredProjects[index];
                // The loop walks backwards, so RemoveAt does not shift any index still to be
                // visited. The break means at most one entry is removed even if two share a
                // ProjectID.
                for (int i = allProjects.Count - 1; i >= 0; i--)
                {
                    var project = allProjects[i];
                    if (project.ProjectID == targetProject.ProjectID)
                    {
                        var uploader = new Uploader();
                        uploader.SoftDeleteUserProject(project.ProjectID);
                        allProjects.RemoveAt(i);
                        break;
                    }
                }
            }
            // This reload runs even when nothing was removed, for example when the filtered list
            // is empty or the selection index is -1.
            var reader = new Reader();
            reader.GetUsedProjectNames();
            // Selection is reset whether or not anything was removed.
            ProjectViewModel.Instance.ProjectSelectedIndex = -1;
        }

        /// <summary>
        /// Rebuilds the session from the stored commit history and prints the elapsed time on each
        /// of its three exit paths. If the current commit, after edit commits are stepped over,
        /// carries neither known label, only the history itself is loaded.
        /// </summary>
        public void RetrieveData()
        {
            RhinoApp.WriteLine("读取数据中，请稍等……");
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            var reader = new Reader();
            reader.ReadCommitHistory();
            // A root commit with no parent means nothing has been computed yet, so there is
            // nothing more to restore.
            if (CommitManager.Instance.CurrentCommitNode.ParentCommit == null)
            {
                stopwatch.Stop();
                RhinoApp.WriteLine("数据读取完成，用时" + stopwatch.Elapsed.TotalSeconds.ToString("F2") + "s");
                return;
            }
            // Commits for edited layouts are stepped over, so loading resumes from the last
            // calculation or generation commit.
            while (CommitManager.Instance.CurrentCommitNode.Content.Contains("调整方案"))
                CommitManager.Instance.CommitBack();
            var currentCommit = CommitManager.Instance.CurrentCommitNode;
            // A calculation commit restores its own settings, prototypes and ratios. It then steps
            // back to its parent commit.
            if (currentCommit.Content == "编辑楼型 + 配比测算")
            {
                reader.ReadUserSetting(currentCommit.Id);
                reader.BuildingPrototypeReader(currentCommit.Id);
                reader.RatioListReader(currentCommit.Id);
                // After a calculation commit is restored, the UI switches to tab 0. A generation
                // restore switches to tab 3 further down.
                MainViewModel.Instance.TabControlSelectedIndex = 0;
                // currentCommit was captured before this step back, so the generation check below
                // still tests the calculation commit and is skipped. One call therefore restores
                // either a calculation or a generation, never both.
                CommitManager.Instance.CommitBack();
            }
            // A generation commit stores settings, prototypes and ratios on its parent calculation
            // commit. This is why previousCommit.Id is used for them.
            if (currentCommit.Content == "方案生成")
            {
                var previousCommit = currentCommit.ParentCommit;

                // The settings, prototypes and ratios come from the parent calculation commit,
                // while the generation data itself comes from the generation commit.
                reader.ReadUserSetting(previousCommit.Id);
                reader.BuildingPrototypeReader(previousCommit.Id, currentCommit.Id);
                reader.RatioListReader(previousCommit.Id);
                var jObjects = reader.GetGenerationDatas(currentCommit.Id);
                // No generation data leaves only the inputs restored, with no solutions parsed.
                if (jObjects.Count == 0)
                {
                    stopwatch.Stop();
                    RhinoApp.WriteLine("数据读取完成，用时" + stopwatch.Elapsed.TotalSeconds.ToString("F2") + "s");
                    return;
                }

                // Site geometry is re-read from the live Rhino document. If the referenced curves
                // changed or vanished, the stored generations cannot be trusted, so the failure is
                // rethrown with guidance to restart.
                try
                {
                    // The same three calls as CalculationSolution run here, in the same order, so
                    // the site angle and the north/south edge lists are rebuilt before the stored
                    // solutions and generations are parsed.
                    PreCheckValue(false);
                    ProcessRedline();
                    ReadInput();
                }
                catch (Exception e)
                {
                    stopwatch.Stop();
                    RhinoApp.WriteLine("数据读取完成，用时" + stopwatch.Elapsed.TotalSeconds.ToString("F2") + "s");
                    // The original check message is kept at the front and the restart guidance is
                    // appended. The stopwatch is stopped and the time printed before rethrowing.
                    throw new InvalidOperationException(e.Message + "\nRhino源文件发生变化，请新建项目或重新输入参数");
                }
                
                // Solutions are loaded before the generation objects fetched above are parsed.
                reader.SolutionsReader(currentCommit.Id);
                reader.ParseGenerations(jObjects);
                MainViewModel.Instance.TabControlSelectedIndex = 3;
            }
            stopwatch.Stop();
            RhinoApp.WriteLine("数据读取完成，用时" + stopwatch.Elapsed.TotalSeconds.ToString("F2") + "s");
        }

        /// <summary>
        /// Only manager state is reset. View-model collections such as CalculateDatas, OutputDatas
        /// and the bitmap lists keep their contents.
        /// </summary>
        public void ResetManagers()
        {
            BuildingTypeManager.Reset();
            DesignOptions.Reset();
            MySiteManager.Instance.Reset();
            SettingManager.Instance.Reset();
        }
        #endregion

        #region 方案计算
        /// <summary>
        /// Compares the enum name of the active document's model unit system with the text
        /// "Meters". Any other unit, millimeters included, returns false.
        /// </summary>
        public static bool CheckUnit()
        {
            const string lengthUnit = "Meters";
            if (RhinoDoc.ActiveDoc.ModelUnitSystem.ToString() != lengthUnit)
                return false;
            return true;
        }

        /// <summary>
        /// Sets a warning through PubSub only when the city-change flag is set and prototypes have
        /// already been chosen. Neither the flag nor the warning is cleared here.
        /// </summary>
        public static void UpdateSelectedBuildingPrototypeSuggestion()
        {
            if (MainViewModel.Instance.CityChangeFlag &&
                BuildingTypeManager.BuildingPrototypes.Count > 0)
                PubSub.Instance.Error = "地理位置已更新，规范可能会有不同，"+
                    "建议清空已选楼型并重新添加";
        }

        /// <summary>
        /// Pre-calculation needs only the numeric inputs and building type list; it does not need
        /// site curves. That is why it skips ProcessRedline.
        /// </summary>
        public void PreCalculationSolution()
        {
            // The timed span covers clearing, checks, reading and the solver. The result check and
            // the view-model fill come after the stopwatch stops.
            Stopwatch stopWatch = new Stopwatch ();
            stopWatch.Start ();

            // Clearing runs before validation, so a failed check still leaves the earlier
            // calculation results removed.
            ClearCalculationAndRestart();
            PreCheckValue(true);
            ReadInput();
            Solver.PreRatioCalculation();

            stopWatch.Stop ();
            // TotalSeconds is printed with no format string, so the full double precision appears.
            RhinoApp.WriteLine (string.Format ("计算完成，实际耗时{0} s", 
                stopWatch.Elapsed.TotalSeconds));

            // If the solver produced no pre-calculation solutions, this throws before anything is
            // added to CalculateDatas.
            PostCheckPreValue();
            AddPreCalSolutionsToViewModel();
        }

        /// <summary>
        /// The full calculation needs the red line processed before ReadInput. The upload runs only
        /// after PostCheckValue confirms that at least one solution exists.
        /// </summary>
        public void CalculationSolution()
        {
            // As in pre-calculation, old results are cleared before the checks run, so a rejected
            // input leaves the result list empty.
            ClearCalculationAndRestart();
            PreCheckValue(false);
            ProcessRedline();
            ReadInput();
            // The solver's output is read back from DesignOptions.CalSolutions by the next two
            // calls.
            Solver.RatioCalculation();
            PostCheckValue();
            AddCalSolutionsToViewModel();

            // Uploads begin only after the view model is filled, so an upload failure still leaves
            // the new results visible locally. The commit is synced before the data uploads that
            // follow it.
            var uploader = new Uploader();
            // This commit content string is matched exactly in RetrieveData, so the two must stay
            // identical.
            var commit = new Commit("编辑楼型 + 配比测算");
            uploader.SyncCommit(commit);
            uploader.SyncBuildingPrototypeCommitRelationship();
            uploader.UploadGlobalManager();
            uploader.UploadRatioSettings();
            uploader.UploadUnitLibrary();
            uploader.UploadCreatedBuildingPrototypes();
            uploader.UploadUsingBuildingPrototypes();
            uploader.UploadCalSolutions();
        }

        /// <summary>
        /// Each pre-calculation solution initializes its output data before conversion and receives
        /// its list position as the display index. CalculateDatas is cleared by
        /// ClearCalculationAndRestart beforehand, so entry i matches solution i.
        /// </summary>
        public static void AddPreCalSolutionsToViewModel()
        {
            var preCalSolutions = DesignOptions.PreCalSolutions;
            for (int i = 0; i < preCalSolutions.Count; i++)
            {
                var preCalSolution = preCalSolutions[i];
                preCalSolution.CalOutputDataInitialize();
                var calculateData = preCalSolution.CalOutputToViewModel(i);
                MainViewModel.Instance.CalculateDatas.Add(calculateData);
            }
        }

        /// <summary>
        /// Builds CalculateDatas in the same order as DesignOptions.CalSolutions.
        /// CalculateDualSolutions and CalculateSingleSolutions rely on this one-to-one alignment
        /// when they copy selections back by index.
        /// </summary>
        public static void AddCalSolutionsToViewModel()
        {
            var calSolutions = DesignOptions.CalSolutions;
            for (int i = 0; i < calSolutions.Count; i++)
            {
                var calSolution = calSolutions[i];
                calSolution.CalOutputDataInitialize();
                var calculateData = calSolution.CalOutputToViewModel(i);
                MainViewModel.Instance.CalculateDatas.Add(calculateData);
            }
        }

        /// <summary>
        /// The chosen entry is set as CalculateData before LoadGridData runs, so the grid loads the
        /// newly selected solution. An index outside CalculateDatas throws before anything changes.
        /// </summary>
        public static void ShowCurrentCalData(int index)
        {
            var data = MainViewModel.Instance.CalculateDatas[index];
            MainViewModel.Instance.CalculateData = data;
            CalculateViewModel.Instance.LoadGridData();
        }

        /// <summary>
        /// Clears the calculation results and also the compositions and generated options built
        /// from them, so a new calculation discards any earlier layouts. OutputDatas, the bitmap
        /// lists and PreCalSolutions are not touched here.
        /// </summary>
        public static void ClearCalculationAndRestart()
        {
            SwitchOffOptions();
            DesignOptions.CalSolutions.Clear();
            DesignOptions.CompositionSolutions.Clear();
            DesignOptions.Options.Clear();
            MainViewModel.Instance.CalculateDatas.Clear();

            EditViewModel.Instance.UnitSetup.Clear();
        }
        #endregion

        #region 方案生成
        /// <summary>
        /// Turns the selected calculation solutions into layouts. The steps are: build
        /// compositions, run three iterator levels per composition, require at least one option,
        /// build each option's preview and editable child, fill the output view models, then sync a
        /// generation commit. OutputDatas and MonoBitmaps are appended in Options order, so index i
        /// in each refers to the same option.
        /// </summary>
        public void AutoPlanningSolution()
        {
            TurnOffSelectionHighlight();
            // Earlier options are switched off and every index-aligned output list is emptied
            // before new compositions are created. CalSolutions are kept, so generation can be
            // rerun from the same calculation.
            ClearGenerationAndRestart();
            CreateUsableSolutions();

            // The iteration counter is a static shared by every iterator built in this run, so it
            // is reset once, before the level loop.
            GenerationIterator.IterationTimes = 0;

            // Each composition is iterated at three levels, 0 to 2. The GenerationIterator
            // constructor does the work and records options as a side effect.
            for (int level = 0; level < 3; level++)
            {
                for (int i = 0; i < DesignOptions.CompositionSolutions.Count; i++)
                {
                    CompositionSolution compositionSolution = 
                        DesignOptions.CompositionSolutions[i];
                    // GetInputBuilding creates new Building objects on every call, so each level
                    // and composition works on its own instances rather than ones moved by a
                    // previous iteration.
                    List<List<Building>> buildingList = 
                        GetInputBuilding(compositionSolution);
                    GenerationIterator _ = new GenerationIterator(
                        buildingList, level
                    );
                }
            }

            // A fresh, empty OutputData replaces the one from the previous run before the
            // per-option list is filled.
            MainViewModel.Instance.OutputData = new ViewModel.Output.OutputData();

            // Throws NoSolutionFound when no iterator produced an option. The upload below is then
            // skipped, but the cleared lists stay cleared.
            SolutionPostCheck();
            // Each option gets one child generation, and index 0 is the editable copy that the
            // view shows. The methods below assume ChildGeneration[0] exists.
            for (int i = 0; i < DesignOptions.Options.Count; i++)
            {
                // Each option's display is initialized and GetPreview called before MonoPreview is
                // read for the bitmap list.
                DesignOptions.Options[i].DisplayInitialize(false);
                DesignOptions.Options[i].GetPreview();
                MainViewModel.Instance.MonoBitmaps.Add(
                    DesignOptions.Options[i].MonoPreview
                );
                // The editable child must exist before ChildGeneration[0] is read on the next
                // line.
                DesignOptions.Options[i].CreateChildDesignOption();
                MainViewModel.Instance.OutputDatas.Add(
                    DesignOptions.Options[i].ChildGeneration[0].OutputToViewModel(i)
                );
            }

            
            var uploader = new Uploader();
            // This label is matched exactly in RetrieveData, where a generation commit is
            // recognised and its parent calculation commit is used for settings.
            var commit = new Commit("方案生成");
            uploader.SyncCommit(commit);
            uploader.UploadDesignOptions();
            uploader.UploadCalSolutions();
        }

        /// <summary>
        /// Clears the document selection and runs the scripted, non-echoed form of the PointsOff
        /// command, so no object is left selected or showing control points before generation
        /// starts.
        /// </summary>
        public static void TurnOffSelectionHighlight()
        {
            RhinoDoc.ActiveDoc.Objects.UnselectAll();
            RhinoApp.RunScript("_-PointsOff", false);
        }

        /// <summary>
        /// Turns each template group of a composition into a list of new Building objects. Empty
        /// groups are dropped. Example: template groups [A, A], [] and [B] give two lists, [A, A]
        /// and [B].
        /// </summary>
        private List<List<Building>> GetInputBuilding(CompositionSolution solution)
        {
            var buildingList = new List<List<Building>>();
            foreach (var templateList in solution.TemplateList)
            {
                var list = new List<Building>();
                foreach (var template in templateList)
                {
                    var building = new Building(template);
                    list.Add(building);
                }

                if (list.Count > 0)
                    buildingList.Add(list);
            }
            return buildingList;
        }

        /// <summary>
        /// Leaves edit mode on the current option and keeps the saved state. isModified and the
        /// child ID are read first because an edited child is removed from the list below.
        /// </summary>
        public static void ReturnWithoutSaving()
        {
            var index = MainViewModel.Instance.CurrentDesignIndex;
            var parentGeneration = DesignOptions.Options[index];
            bool isModified = parentGeneration.ChildGeneration[0].IsModified;
            var childId = parentGeneration.ChildGeneration[0].ID;

            // The child is deactivated before it is possibly dropped, so it stops reacting in the
            // active view.
            parentGeneration.ChildGeneration[0].IsActive = false;

            // An edited child is dropped and rebuilt from the parent. The server copy is replaced
            // too, and the output data saved on entry is restored.
            if (isModified)
            {
                parentGeneration.ChildGeneration.Clear();
                var uploader = new Uploader();

                // The old child is removed from the server by its saved ID before the rebuilt
                // child is uploaded, so the server ends with one child per option.
                uploader.HardCleanGeneration(childId);

                parentGeneration.CreateChildDesignOption();
                uploader.UploadGeneration(parentGeneration.ChildGeneration[0]);

                // PreviousOutputData is captured by ShowCurrentOptionData. When it is null, the
                // edited output data stays in the list.
                if (MainViewModel.Instance.PreviousOutputData != null)
                {
                    MainViewModel.Instance.OutputDatas[index] = MainViewModel.Instance.PreviousOutputData;
                    MainViewModel.Instance.OutputData = MainViewModel.Instance.OutputDatas[index];
                }
            }

            // The redraw runs whether or not anything was modified, so the viewport drops the
            // edit-mode display either way.
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Leaves edit mode on the current option and keeps the edits. Display objects are cleared
        /// first; a modified child then gets a new preview, and both image lists are updated at the
        /// option's index.
        /// </summary>
        public static void SaveAndReturn()
        {
            var index = MainViewModel.Instance.CurrentDesignIndex;
            var parentGeneration = DesignOptions.Options[index];
            parentGeneration.ChildGeneration[0].ClearDisplayObject();

            // Only a modified child regenerates its preview. The output card's image and
            // MonoBitmapImages at this index receive separate conversions of the same bitmap;
            // MonoBitmaps keeps the earlier bitmap.
            if (parentGeneration.ChildGeneration[0].IsModified)
            {
                parentGeneration.ChildGeneration[0].Display.Enabled = true;
                parentGeneration.ChildGeneration[0].GetPreview();
                var mono = parentGeneration.ChildGeneration[0].MonoPreview;
                MainViewModel.Instance.OutputDatas[index].OptionImage = 
                    MainViewModel.Bitmap2BitmapImage(mono);
                MainViewModel.Instance.MonoBitmapImages[index] =
                    MainViewModel.Bitmap2BitmapImage(mono);
            }

            // Both flags are reset only after the preview work, so the next ReturnWithoutSaving
            // sees an unmodified child and keeps it.
            parentGeneration.ChildGeneration[0].IsActive = false;
            parentGeneration.ChildGeneration[0].IsModified = false;

            // The commit label starts with "调整方案", which RetrieveData skips when loading. The
            // commit is stepped back right after upload, so the current node stays on the
            // generation commit.
            var commit = new Commit("调整方案" + parentGeneration.ChildGeneration[0].ID);

            // The commit and the generation upload run whether or not the child was modified, so
            // every save adds an edit commit.
            var uploader = new Uploader();
            uploader.SyncCommit(commit);
            uploader.UploadGeneration(parentGeneration.ChildGeneration[0]);

            CommitManager.Instance.CommitBack();
            uploader.UploadCustomBuildingPrototypes();
            uploader.SyncCustomBuildingPrototypeCommitRelationship();
        }

        /// <summary>
        /// Display conduits, mouse callbacks and gumballs are switched off, and the active layout's
        /// helper points removed, before the lists are cleared. Otherwise, detached generations
        /// would keep drawing and reacting to input.
        /// </summary>
        private static void SwitchOffOptions()
        {
            // Every child of every option is switched off, not only the editable one at index 0.
            foreach (var designOption in DesignOptions.Options)
                foreach (var child in designOption.ChildGeneration)
                {
                    child.IsActive = false;
                    child.ClearDisplayObject();
                }
        }

        /// <summary>
        /// Clears everything tied to generated layouts, including custom prototypes. The
        /// calculation solutions are kept, so generation can rerun from the same calculation
        /// results.
        /// </summary>
        public static void ClearGenerationAndRestart()
        {
            SwitchOffOptions();

            BuildingTypeManager.CustomBuildingPrototypes.Clear();
            DesignOptions.CompositionSolutions.Clear();
            DesignOptions.Options.Clear();
            EditViewModel.Instance.UnitSetup.Clear();
            MainViewModel.Instance.OutputDatas.Clear();
            MainViewModel.Instance.MonoBitmaps.Clear();
            MainViewModel.Instance.MonoBitmapImages.Clear();
            MainViewModel.Instance.ColorBitmaps.Clear();
            MainViewModel.Instance.ColorBitmapImages.Clear();
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Deactivates the editable child of every other option, then activates the one at index.
        /// Only ChildGeneration[0] of each option is touched. An index outside Options throws only
        /// after the others have been deactivated.
        /// </summary>
        public static void ShowCurrentDesignOption(int index)
        {
            for (int i = 0; i < DesignOptions.Options.Count; ++i)
            {
                var generation = DesignOptions.Options[i].ChildGeneration[0];
                if (i != index) generation.IsActive = false;
            }
            DesignOptions.Options[index].ChildGeneration[0].IsActive = true;
        }

        /// <summary>
        /// PreviousOutputData is set from the value just assigned. It is what ReturnWithoutSaving
        /// puts back when an edit is discarded.
        /// </summary>
        public static void ShowCurrentOptionData(int index)
        {
            MainViewModel.Instance.OutputData = MainViewModel.Instance.OutputDatas[index];
            MainViewModel.Instance.PreviousOutputData = MainViewModel.Instance.OutputData;
        }
        #endregion

        #region 成果矢量导出
        /// <summary>
        /// All buildings in one bake share a single bake ID, so buildings with the same makeup
        /// reuse one block definition. A later bake gets a new ID and therefore new definitions.
        /// Afterwards the layout's mouse callback is disabled and its gumballs are closed.
        /// </summary>
        public static void BakeCurrentDesignOption(int index)
        {
            var generation = DesignOptions.Options[index].ChildGeneration[0];
            var bakeId = BakeID();
            foreach (var building in generation.Buildings)
                CreateBuildingBlock(bakeId, building, RhinoDoc.ActiveDoc);
            generation.MouseCallback.Enabled = false;
            generation.CloseAllGumballs();
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        public static string BakeID()
        {
            var guid = Guid.NewGuid();
            // The first 8 characters of a GUID keep block names short. Collisions are unlikely but
            // not ruled out.
            return guid.ToString().Substring(0, 8);
        }

        /// <summary>
        /// Builds a block name from the composition, defines the block once per name and places an
        /// instance at the building's position. Example: bake ID a1b2c3d4 and a single building
        /// whose prototypes are tagged A and B give the name Bakea1b2c3d4:AB. A dual building
        /// appends its DualComposition text instead.
        /// </summary>
        private static void CreateBuildingBlock(string bakeId, Building building, RhinoDoc doc)
        {
            var template = building.Template;
            var compositionTag = template.CompositionTag;
            // Block names are built from the bake ID plus prototype tags or the dual composition.
            // Buildings with the same makeup in one bake reuse a single definition.
            var blockName = "Bake" + bakeId + ":";
            if (compositionTag == "独栋")
                foreach (var buildingPrototype in template.BuildingPrototypes)
                    blockName += buildingPrototype.Tag;
            else if (compositionTag == "双拼")
            {
                var dualComposition = template.DualComposition;
                blockName += dualComposition.ToString();
            }

            // The world origin is the block's base point, matching the geometry after it is moved
            // into world XY.
            Point3d origin = Point3d.Origin;
            Plane oldPlane = building.Position;
            // Geometry is moved from the building's plane to world XY to define the block. The
            // inverse transform then places the instance back where it was.
            Transform trans = Transform.PlaneToPlane(oldPlane, Plane.WorldXY);
            Transform backTrans = Transform.PlaneToPlane(Plane.WorldXY, oldPlane);
            List<GeometryBase> geos = new List<GeometryBase>();
            // Geometry is duplicated before the transform, so the building's own breps and layer
            // lines stay in place.
            foreach (var brep in building.BuildingRealBreps)
            {
                var dup = brep.Duplicate();
                dup.Transform(trans);
                geos.Add(dup);
            }

            foreach (var layerLine in building.LayerLines)
            {
                var dup = layerLine.Duplicate();
                dup.Transform(trans);
                geos.Add(dup);
            }

            // A name with no suffix means the composition tag was neither single nor dual. Such
            // buildings are not baked.
            if (blockName != "Bake" + bakeId + ":")
            {
                // Definitions are looked up by name, so a second building with the same makeup in
                // this bake reuses the first definition. InstanceDefinitions.Add returns a
                // negative index on failure, and then no instance is placed.
                var instanceDef = doc.InstanceDefinitions.Find(blockName);
                if (instanceDef == null)
                {
                    var id = doc.InstanceDefinitions.Add(blockName, string.Empty, 
                        origin, geos);
                    if (id >= 0)
                        doc.Objects.AddInstanceObject(id, backTrans);
                }
                else
                    doc.Objects.AddInstanceObject(instanceDef.Index, backTrans);
            }
        }

        /// <summary>
        /// Collects every non-null real profile of each building's prototypes, plus the red line
        /// and both setback curves, and hands them to DxfBaker. A building that carries several
        /// prototypes contributes one profile per prototype.
        /// </summary>
        public static void BakeBuildingProfileToCAD(int index)
        {
            var generation = DesignOptions.Options[index].ChildGeneration[0];

            var polylines = new List<Polyline>();
            var curves = new List<Curve>();
            foreach (var building in generation.Buildings)
                foreach (var prototype in building.Template.BuildingPrototypes)
                    if (prototype.BuildingProfile.RealProfile != null)
                        polylines.Add(prototype.BuildingProfile.RealProfile);

            // The three site curves are dereferenced without null checks. PreCheckValue(false)
            // requires them before any calculation or generation exists.
            var site = MySiteManager.Instance.MysiteObj;
            // Curves that are polylines are exported as polylines; all others go out as general
            // curves.
            if (site.SiteRedline.Curve.TryGetPolyline(out Polyline result))
                polylines.Add(result);
            else
                curves.Add(site.SiteRedline.Curve);
            if (site.SetbackMulti.Curve.TryGetPolyline(out Polyline result1))
                polylines.Add(result1);
            else
                curves.Add(site.SetbackMulti.Curve);
            if (site.SetbackHighrise.Curve.TryGetPolyline(out Polyline result2))
                polylines.Add(result2);
            else
                curves.Add(site.SetbackHighrise.Curve);

            var dxfBaker = new DxfBaker(curves, polylines);
            dxfBaker.Execute();
        }

        /// <summary>
        /// Adds each non-null curve to the active document, selects it, exports the selection to
        /// filePath, then deselects and deletes the temporary objects. UnselectAll runs first so
        /// only these curves are exported.
        /// </summary>
        [Obsolete]
        public static void ExportCAD(List<Curve> curves, string filePath)
        {
            RhinoDoc activeDoc = RhinoDoc.ActiveDoc;
            activeDoc.Objects.UnselectAll();
            List<Guid> addedIds = new List<Guid>();
            foreach (Curve curve in curves)
                if (curve != null)
                {
                    Guid addedId = activeDoc.Objects.AddCurve(curve);
                    addedIds.Add(addedId);
                    activeDoc.Objects.Find(addedId).Select(true);
                }
            activeDoc.ExportSelected(filePath);
            // The fixed wait and the Enter keystroke answer the export options prompt that
            // ExportSelected opens.
            System.Threading.Thread.Sleep(1000);
            RhinoApp.RunScript("_Enter", false);
            // Each added object is looked up again before deletion, so an object already gone is
            // skipped.
            foreach (Guid addedId in addedIds)
            {
                RhinoObject addedObj = activeDoc.Objects.Find(addedId);
                if (addedObj != null)
                {
                    addedObj.Select(false);
                    activeDoc.Objects.Delete(addedId, true);
                }
            }
        }

        public static void SunshineColorSwitch(bool isOn)
        {
            foreach (var designOption in DesignOptions.Options)
            {
                // Only the active generation recomputes its sunshine mesh. The others just toggle
                // visibility.
                if (designOption.ChildGeneration[0].IsActive)
                    designOption.ChildGeneration[0].UpdateSunshineMeshDisplay();
                designOption.ChildGeneration[0].Display.ShowMeshes = isOn;
            }

            // Turning on an overlay closes the building editor, so editing and overlay display are
            // not active together.
            if (isOn)
                BuildingEditor.Close();

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Annotation visibility is set on every option's editable child, unlike the sunshine
        /// switch, which also recomputes the active one.
        /// </summary>
        public static void AnnotationSwitch(bool isOn)
        {
            foreach (var designOption in DesignOptions.Options)
                designOption.ChildGeneration[0].Display.ShowAnnotation = isOn;

            if (isOn)
                BuildingEditor.Close();

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Turning on shows the detail plan only for the current option. Turning off hides it on
        /// every option. Example: turning it on for option 2, switching to option 3 and turning it
        /// on again leaves both flagged until it is turned off.
        /// </summary>
        public static void DetailPlanSwitch(bool isOn)
        {
            var index = MainViewModel.Instance.CurrentDesignIndex;
            var curDesignOption = DesignOptions.Options[index].ChildGeneration[0];

            if (!isOn)
            {
                foreach (var designOption in DesignOptions.Options)
                    designOption.ChildGeneration[0].Display.ShowDetailPlan = false;
            }
            else
            {
                curDesignOption.Display.ShowDetailPlan = true;
                BuildingEditor.Close();
            }

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Captures the view at the requested size, which may differ from the view's own 50×50
        /// window, with axes and grids hidden and a transparent background.
        /// </summary>
        public static Bitmap TakeHiddenScreenshot(RhinoView hiddenView, 
            int width, int height)
        {
            var viewCapture = new ViewCapture
            {
                DrawAxes = false,
                DrawGrid = false,
                DrawGridAxes = false,
                Width = width,
                Height = height,
                TransparentBackground = true
            };
            return viewCapture.CaptureToBitmap(hiddenView);
        }

        public static RhinoView HiddenView(List<Mesh> meshes = null, List<Brep> breps = null, 
            List<Curve> curves = null)
        {
            // A small 50×50 top view is created and zoomed to the geometry so it can be captured
            // off-screen. The caller keeps the returned view.
            var hiddenView = RhinoDoc.ActiveDoc.Views.Add("HiddenView", 
                DefinedViewportProjection.Top, new System.Drawing.Rectangle(0, 0, 50, 50), false);

            // Null lists are skipped. The box grows to enclose every mesh, brep and curve passed
            // in, using accurate bounding boxes.
            var bbox = BoundingBox.Empty;
            if (meshes != null)
                foreach (var mesh in meshes)
                    bbox.Union(mesh.GetBoundingBox(true));
            if (breps != null)
                foreach (var brep in breps)
                    bbox.Union(brep.GetBoundingBox(true));
            if (curves != null)
                foreach (var curve in curves)
                    bbox.Union(curve.GetBoundingBox(true));

            hiddenView.ActiveViewport.ZoomBoundingBox(bbox);
            hiddenView.Redraw();

            return hiddenView;
        }

        /// <summary>
        /// Does the same as the other overload for breps, dot breps and 3D text. Here none of the
        /// three lists is checked for null, so every one must be supplied.
        /// </summary>
        public static RhinoView HiddenView(List<Brep> geos, List<Brep> dots, 
            List<Text3d> texts)
        {
            var hiddenView = RhinoDoc.ActiveDoc.Views.Add("HiddenView", 
                DefinedViewportProjection.Top, new System.Drawing.Rectangle(0, 0, 50, 50), false);

            var bbox = BoundingBox.Empty;
            foreach (var geo in geos)
                bbox.Union(geo.GetBoundingBox(true));
            foreach (var dot in dots)
                bbox.Union(dot.GetBoundingBox(true));
            foreach (var text in texts)
                bbox.Union(text.BoundingBox);  

            hiddenView.ActiveViewport.ZoomBoundingBox(bbox);
            hiddenView.Redraw();

            return hiddenView;
        }
        #endregion

        #region 层层判断

        /// <summary>
        /// Checks the injected ViewModel values first and throws on the first failure, so later
        /// checks do not run. isPreCalculation then chooses between the list checks for
        /// pre-calculation and the site and prototype checks for the full calculation.
        /// </summary>
        private void PreCheckValue(bool isPreCalculation)
        {
            var areaRatio = ViewModel.AreaRatio;
            // Accepted ranges: area ratio (0.2, 10], coverage ratio [0.01, 0.7], site area (1000,
            // 90000] in square meters, and maximum height of at least 10 m.
            if (areaRatio <= 0.2 || areaRatio > 10)
                throw new InvalidOperationException("AreaRatioInvalid");
            // Example: a coverage ratio of 0.7 passes and 0.71 is rejected. A site area of exactly
            // 1000 is rejected, while 90000 passes.
            var coverageRatio = ViewModel.CoverageRatio;
            if (coverageRatio < 0.01 || coverageRatio > 0.7)
                throw new InvalidOperationException("CoverageRatioInvalid");
            var siteArea = ViewModel.SiteArea;
            if (siteArea <= 1000 || siteArea > 90000)
                throw new InvalidOperationException("SiteAreaInvalid");
            var otherArea = ViewModel.OtherBuildingArea;
            if (otherArea < 0)
                throw new InvalidOperationException("OtherBuildingAreaInvalid");
            var maxHeight = ViewModel.MaxHeight;
            if (maxHeight < 10)
                throw new InvalidOperationException("MaxHeightInvalid");

            if (isPreCalculation)
            {
                // Pre-calculation needs at least one building type, and every unit ratio in
                // MainViewModel.Instance.UnitRatioList2 must be at least 0.01. Example: a ratio of
                // 0.005 fails the whole check, even though the other units pass.
                if (InputViewModel.Instance.BuildingTypeList.Count == 0)
                    throw new InvalidOperationException("BuildingTypeInvalid");
                var pass = true;
                foreach (var unit in MainViewModel.Instance.UnitRatioList2)
                    if (unit.UnitRatio < 0.01)
                        pass = false;
                if (pass == false)
                    throw new InvalidCastException("UnitRatioTooLittle");
            }
            else
            {
                // The full calculation needs all three site curves and at least one prototype.
                // Obstacles, surrounding buildings and control curves are optional.
                if (MySiteManager.Instance.MysiteObj.SiteRedline == null)
                    throw new InvalidOperationException("RedLineInvalid");
                if (MySiteManager.Instance.MysiteObj.SetbackMulti == null)
                    throw new InvalidOperationException("MultiSetbackInvalid");
                if (MySiteManager.Instance.MysiteObj.SetbackHighrise == null)
                    throw new InvalidOperationException("HighriseSetbackInvalid");
                if (BuildingTypeManager.BuildingPrototypes.Count == 0)
                    throw new InvalidOperationException("BuildingPrototypeInvalid");
            }

        }

        private void PostCheckPreValue()
        {
            if (DesignOptions.PreCalSolutions.Count == 0)
                throw new InvalidOperationException("NoCalculateSolutionFound");
        }

        /// <summary>
        /// Shares its exception message with the pre-calculation check, so the caller cannot tell
        /// from the text which calculation found nothing.
        /// </summary>
        private void PostCheckValue()
        {
            if (DesignOptions.CalSolutions.Count == 0)
                throw new InvalidOperationException("NoCalculateSolutionFound");
        }

        /// <summary>
        /// A null curve fails without any call on it, because the conditions short-circuit.
        /// Non-planar curves and open curves also fail.
        /// </summary>
        public static bool IsValidCurve(Curve curve)
        {
            if (curve != null && curve.IsPlanar() && curve.IsClosed)
                return true;
            return false;
        }

        public static bool IsValidBrep(Brep brep)
        {
            return true;
        }

        private void SolutionPostCheck()
        {
            if (DesignOptions.Options.Count == 0)
                throw new InvalidOperationException("NoSolutionFound");
        }
        #endregion

        #region Reader
        /// <summary>
        /// Copies every solver input from the ViewModel into the managers. The flags and mode are
        /// copied first because GetUnitArea, GetUnitRatio and the branches below read them from
        /// SettingManager.
        /// </summary>
        private void ReadInput()
        {
            //IsConfirmed
            GetIsBTypePrepared();
            //Input
            GetAreaRatio();
            GetCoverageRatio();
            GetSiteArea();
            GetOtherArea();
            GetMaxHeight();
            GetIsHeightControl();
            GetSelectedMode();
            GetSelectedUnit();
            // Mode 0 uses unit areas and ratios; any other mode uses building ratios.
            if (SettingManager.Instance.SelectedMode == 0)
            {
                GetUnitArea();
                GetUnitRatio();
            }
            else
                GetBuildingRatio();
            GetDuableStatus();
            GetIsSMLimited();
            // When the limit is off, SMLimit and SMRatio are not read, so SettingManager keeps
            // whatever values it held before.
            if (SettingManager.Instance.IsSMLimited)
            {
                GetSMLimit();
                GetSMRatio();
            }
            // CalSiteInformation needs the area values read above, so it must run after them.
            CalSiteInformation();
            // The pre-building types come from the input list only when building types are not
            // prepared.
            if (!SettingManager.Instance.IsBTypePrepared)
                GetPreBuildingTypes();
        }

        /// <summary>
        /// Copies the subset of inputs that CalculateHeight needs, including the height-control
        /// flag passed into HeightData.
        /// </summary>
        private void ReadCalInput()
        {
            GetIsBTypePrepared();
            //Input
            GetAreaRatio();
            GetCoverageRatio();
            GetSiteArea();
            GetOtherArea();
            GetMaxHeight();
            GetIsHeightControl();
        }

        /// <summary>
        /// Prompts for curves, validates the first pick and stores it by object ID. It also records
        /// the site area and sets the visibility flag to Visible. An invalid curve sets the error,
        /// sets the flag to Hidden and leaves the earlier red line in place.
        /// </summary>
        public static void GetRedLine()
        {
            using GetObject go = new GetObject();
            // Preselected objects are not accepted, so the user always picks at the prompt.
            go.EnablePreSelect(false, true);
            go.SetCommandPrompt("输入场地红线");
            go.GeometryFilter = ObjectType.Curve;
            // Zero as the maximum allows any number of picks. Only the first is used as the red
            // line; a cancelled pick changes nothing.
            if (go.GetMultiple(1, 0) != GetResult.Object)
                return;
            var curve = go.Object(0).Curve();
            try
            {
                if (!IsValidCurve(curve))
                    throw new InvalidOperationException("RedLineInvalid");
            }
            catch (InvalidOperationException e)
            {
                MainViewModel.Instance.PubSub.Error = e.Message;
                MainViewModel.Instance.RedLineValidCheck = "Hidden";
                return;
            }
            var id = go.Object(0).ObjectId;
            MySiteManager.Instance.MysiteObj.SiteRedline = new ReferencedCurve(id);
            MainViewModel.Instance.PubSub.Error = string.Empty;
            MainViewModel.Instance.RedLineValidCheck = "Visible";

            // The area is truncated to whole square meters.
            MainViewModel.Instance.SiteArea = (int)AreaMassProperties.Compute(curve).Area;
        }

        /// <summary>
        /// Sets the north and south edge lists and the site angle from the red line. Example: a 100
        /// × 50 rectangle aligned with X keeps its two long edges, each at angle 0, and drops the
        /// vertical ones. The bottom edge's test point lies inside, so it goes to the south list
        /// and the top edge to the north list. The site angle is 0.
        /// </summary>
        private static void ProcessRedline()
        {
            Curve curveXY = Curve.ProjectToPlane(
                MySiteManager.Instance.MysiteObj.SiteRedline.Curve,
                Plane.WorldXY);
            List<double> angles = new List<double>();
            // In the conversion to a polyline, 3 is the minimum segment length and 0 sets no
            // maximum, so fine curves are reduced to segments at least that long.
            var polygon = curveXY.ToPolyline(
                RhinoDoc.ActiveDoc.ModelAbsoluteTolerance,
                RhinoDoc.ActiveDoc.ModelAngleToleranceRadians,
                3,
                0).ToPolyline();
            // Vertices are simplified with a 20° threshold before splitting into edges, so short
            // kinks do not become separate segments.
            polygon = MyToolkit.Geometry_2D.SimplifyPolylineByAngle(polygon, 20);
            List<Curve> allLines = new List<Curve>();
            List<Curve> stablesLXY = new List<Curve>();

            // The bound is Count - 1, so the i == Count - 1 branch never runs. For a closed
            // polyline, whose last point repeats the first, this still covers every edge.
            for (int i = 0; i < polygon.Count - 1; i++)
            {
                Point3d sp;
                Point3d ep;
                if (i == polygon.Count - 1)
                {
                    sp = polygon[i];
                    ep = polygon[0];
                }
                else
                {
                    sp = polygon[i];
                    ep = polygon[i + 1];
                }
                // Each segment is oriented left to right, so its angle to the X axis falls between
                // 0 and π. The sign of the cross product then says whether it tilts up or down.
                if (sp.X > ep.X) (ep, sp) = (sp, ep);

                Vector3d axisX = Vector3d.XAxis;
                Vector3d curVec = ep - sp;
                Vector3d cross = Vector3d.CrossProduct(axisX, curVec);
                // VectorAngle returns a value between 0 and π, with no sign. The sign is added
                // from the cross product below.
                var segAngle = Vector3d.VectorAngle(axisX, curVec);

                var line = new Line(sp, ep).ToNurbsCurve();
                allLines.Add(line);
                // Only segments within 45° of horizontal are kept. They feed the north/south split
                // and the choice of site angle.
                if (segAngle <= Math.PI / 4 || segAngle > Math.PI * 3 / 4)
                {
                    stablesLXY.Add(line);
                    // A negative cross product Z means the segment points below the X axis, so the
                    // angle is made negative. Kept angles lie in (-π/4, π/4] or (3π/4, π].
                    if (cross.Z < 0)
                        segAngle = -segAngle;
                    angles.Add(segAngle);
                }
            }

            //合并直线
            var stablesLXYJoined = Curve.JoinCurves(stablesLXY);
            List<Curve> stablesLXYJoinedUp = new List<Curve>();
            List<Curve> stablesLXYJoinedDown = new List<Curve>();
            foreach (var curve in stablesLXYJoined)
            {
                // A test point one metre north of each joined edge's midpoint is checked. If it
                // lies inside the red line, the edge is on the south side of the site.
                var point = curve.PointAtNormalizedLength(0.5);
                point += Vector3d.YAxis;
                var contain = curveXY.Contains(point, Plane.WorldXY, 0.001);
                if (contain == PointContainment.Inside)
                {
                    stablesLXYJoinedUp.Add(curve);
                }
                else
                {
                    stablesLXYJoinedDown.Add(curve);
                }
            }

            MySiteManager.Instance.MysiteObj.SiteRedlineSouth = 
                stablesLXYJoinedUp;
            MySiteManager.Instance.MysiteObj.SiteRedlineNorth =
                stablesLXYJoinedDown;

            //获取最大值对应的索引
            int maxIndex = -1;
            double maxLength = double.MinValue;
            // maxIndex indexes both stablesLXY and angles, which works because both are appended
            // together in the same branch. If no segment passes the angle filter, maxIndex stays
            // -1 and the lookup below throws.
            for (int i = 0; i < stablesLXY.Count; i++)
            {
                double length = stablesLXY[i].GetLength();
                if (length > maxLength)
                {
                    maxIndex = i;
                    maxLength = length;
                }
            }
            var siteAngle = angles[maxIndex];
            //计算名义角度
            MySiteManager.Instance.Angle = siteAngle;
        }

        /// <summary>
        /// Works like GetRedLine for the multi-storey setback, but computes no area. Only the first
        /// picked curve is used.
        /// </summary>
        public static void GetMultiSetback()
        {
            using GetObject go = new GetObject();
            go.EnablePreSelect(false, true);
            go.SetCommandPrompt("输入场地多层退界线");
            go.GeometryFilter = ObjectType.Curve;
            if (go.GetMultiple(1, 0) != GetResult.Object)
                return;
            var curve = go.Object(0).Curve();
            try
            {
                if (!IsValidCurve(curve))
                    throw new InvalidOperationException("MultiSetbackInvalid");
            }
            catch (InvalidOperationException e)
            {
                MainViewModel.Instance.PubSub.Error = e.Message;
                MainViewModel.Instance.MultiSetbackValidCheck = "Hidden";
                return;
            }
            var id = go.Object(0).ObjectId;
            MySiteManager.Instance.MysiteObj.SetbackMulti = new ReferencedCurve(id);
            MainViewModel.Instance.PubSub.Error = string.Empty;
            MainViewModel.Instance.MultiSetbackValidCheck = "Visible";
        }

        /// <summary>
        /// Works like GetMultiSetback for the high-rise setback line.
        /// </summary>
        public static void GetHighriseSetback()
        {
            using GetObject go = new GetObject();
            go.EnablePreSelect(false, true);
            go.SetCommandPrompt("输入场地高层退界线");
            go.GeometryFilter = ObjectType.Curve;
            if (go.GetMultiple(1, 0) != GetResult.Object)
                return;
            var curve = go.Object(0).Curve();
            try
            {
                if (!IsValidCurve(curve))
                    throw new InvalidOperationException("HighriseSetbackInvalid");
            }
            catch (InvalidOperationException e)
            {
                MainViewModel.Instance.PubSub.Error = e.Message;
                MainViewModel.Instance.HighriseSetbackValidCheck = "Hidden";
                return;
            }
            var id = go.Object(0).ObjectId;
            MySiteManager.Instance.MysiteObj.SetbackHighrise = new ReferencedCurve(id);
            MainViewModel.Instance.PubSub.Error = string.Empty;
            MainViewModel.Instance.HighriseSetbackValidCheck = "Visible";
        }

        /// <summary>
        /// Unlike the red line and setback pickers, every picked curve is kept as an obstacle, each
        /// stored by object ID.
        /// </summary>
        public static void GetObstacle()
        {
            using GetObject go = new GetObject();
            go.EnablePreSelect(false, true);
            go.SetCommandPrompt("输入障碍曲线");
            go.GeometryFilter = ObjectType.Curve;
            go.GetMultiple(1, 0);
            // The list is cleared before validation. An invalid curve stops the loop and keeps
            // only the obstacles accepted before it.
            MySiteManager.Instance.ObstacleList.Clear();
            foreach (var objRef in go.Objects())
            {
                var curve = objRef.Curve();
                try
                {
                    if (!IsValidCurve(curve))
                        throw new InvalidOperationException("ObstacleInvalid");
                }
                catch (InvalidOperationException e)
                {
                    MainViewModel.Instance.PubSub.Error = e.Message;
                    MainViewModel.Instance.ObstacleValidCheck = "Hidden";
                    return;
                }
                var id = objRef.ObjectId;
                MySiteManager.Instance.ObstacleList.Add(new ReferencedCurve(id));
                MainViewModel.Instance.PubSub.Error = string.Empty;
                MainViewModel.Instance.ObstacleValidCheck = "Visible";
            }
        }

        /// <summary>
        /// The previous list is cleared before the prompt runs, whatever the pick result. Each
        /// picked brep is then stored by object ID.
        /// </summary>
        public static void GetResiBuilding()
        {
            MySiteManager.Instance.ResiBuildingList.Clear();
            using GetObject go = new GetObject();
            go.EnablePreSelect(false, true);
            go.SetCommandPrompt("输入周边住宅建筑");
            go.GeometryFilter = ObjectType.Brep;
            go.GetMultiple(1, 0);
            foreach (var objRef in go.Objects())
            {
                var brep = objRef.Brep();
                try
                {
                    if (!IsValidBrep(brep))
                        throw new InvalidOperationException("ResiBuildingInvalid");
                }
                catch (InvalidOperationException e)
                {
                    MainViewModel.Instance.PubSub.Error = e.Message;
                    MainViewModel.Instance.ResiBuildingValidCheck = "Hidden";
                    return;
                }
                var id = objRef.ObjectId;
                MySiteManager.Instance.ResiBuildingList.Add(new ReferencedBrep(id));
                MainViewModel.Instance.PubSub.Error = string.Empty;
                MainViewModel.Instance.ResiBuildingValidCheck = "Visible";
            }
        }

        /// <summary>
        /// Works like GetResiBuilding, but fills the list of other surrounding buildings.
        /// </summary>
        public static void GetOtherBuilding()
        {
            MySiteManager.Instance.OtherBuildingList.Clear();
            using GetObject go = new GetObject();
            go.EnablePreSelect(false, true);
            go.SetCommandPrompt("输入周边其他建筑");
            go.GeometryFilter = ObjectType.Brep;
            go.GetMultiple(1, 0);
            foreach (var objRef in go.Objects())
            {
                var brep = objRef.Brep();
                try
                {
                    if (!IsValidBrep(brep))
                        throw new InvalidOperationException("OtherBuildingInvalid");
                }
                catch (InvalidOperationException e)
                {
                    MainViewModel.Instance.PubSub.Error = e.Message;
                    MainViewModel.Instance.OtherBuildingValidCheck = "Hidden";
                    return;
                }
                var id = objRef.ObjectId;
                MySiteManager.Instance.OtherBuildingList.Add(new ReferencedBrep(id));
                MainViewModel.Instance.PubSub.Error = string.Empty;
                MainViewModel.Instance.OtherBuildingValidCheck = "Visible";
            }
        }

        /// <summary>
        /// This and the Get* methods after it each copy one ViewModel value into SettingManager or
        /// MySiteManager. ReadInput calls them in the order their dependencies need.
        /// </summary>
        public void GetIsBTypePrepared()
        {
            SettingManager.Instance.IsBTypePrepared = ViewModel.IsBTypePrepared;
        }

        public void GetAreaRatio()
        {
            MySiteManager.Instance.AreaRatio = ViewModel.AreaRatio;
        }

        public void GetCoverageRatio()
        {
            MySiteManager.Instance.CoverageRatio = ViewModel.CoverageRatio;
        }

        public void GetSiteArea()
        {
            MySiteManager.Instance.SiteArea = ViewModel.SiteArea;
        }

        public void GetOtherArea()
        {
            MySiteManager.Instance.OtherBuildingArea = ViewModel.OtherBuildingArea;
        }

        public void GetMaxHeight()
        {
            MySiteManager.Instance.MysiteObj.MaxHeight = ViewModel.MaxHeight;
        }

        public void GetIsHeightControl()
        {
            MySiteManager.Instance.IsHeightControl = ViewModel.IsHeightControl;
        }

        public void GetSelectedMode()
        {
            SettingManager.Instance.SelectedMode = ViewModel.SelectedMode;
        }

        public void GetSelectedUnit()
        {
            SettingManager.Instance.SelectedUnit = ViewModel.SelectedUnit;
        }

        /// <summary>
        /// Runs only when building types are not prepared; otherwise UnitArea keeps its earlier
        /// value. Unit names must be unique, because Dictionary.Add throws on a repeated key.
        /// </summary>
        public void GetUnitArea()
        {
            if (!SettingManager.Instance.IsBTypePrepared)
            {
                var units = ViewModel.UnitRatioList2;
                Dictionary<string, double> unitAreas = new Dictionary<string, double>();
                foreach (var unit in units)
                    unitAreas.Add(unit.UnitName, unit.UnitArea);
                SettingManager.Instance.UnitArea = unitAreas;
            }
        }

        /// <summary>
        /// Prepared building types key the ratios by area-range text from UnitRatioList1; otherwise
        /// they are keyed by unit name from UnitRatioList2. Either way they are normalized to
        /// percentages. Example: ratios 30 and 10 become 75 and 25.
        /// </summary>
        public void GetUnitRatio()
        {
            if (SettingManager.Instance.IsBTypePrepared)
            {
                var units = ViewModel.UnitRatioList1;
                var units1 = new Dictionary<string, double>();
                foreach (var unit in units)
                    units1.Add(unit.UnitAreaRange, unit.UnitRatio);
                SettingManager.Instance.UnitRatio = CalRatio(units1, out _);
            }
            else
            {
                var units = ViewModel.UnitRatioList2;
                var units2 = new Dictionary<string, double>();
                foreach (var unit in units)
                    units2.Add(unit.UnitName, unit.UnitRatio);
                SettingManager.Instance.UnitRatio = CalRatio(units2, out _);
            }
        }

        /// <summary>
        /// Building ratios are normalized the same way. Example: the 33, 33, 33 that ReadRatioData
        /// sets for three prototypes become 33.33 each.
        /// </summary>
        public void GetBuildingRatio()
        {
            var buildings = new Dictionary<string, double>();
            foreach (var building in ViewModel.BuildingRatioList)
                buildings.Add(building.BuildingName, building.BuildingRatio);
            SettingManager.Instance.BuildingRatio = CalRatio(buildings, out _);
        }

        /// <summary>
        /// The dual-composition checkbox becomes SettingManager's IsDuable flag.
        /// CreateUsableSolutions reads the checkbox directly instead.
        /// </summary>
        public void GetDuableStatus()
        {
            SettingManager.Instance.IsDuable = ViewModel.UseDualComposition;
        }

        /// <summary>
        /// Turns raw weights into percentages of their total, rounded to two decimals, so the sum
        /// may differ slightly from 100. Example: weights 1 and 2 give 33.33 and 66.67. When every
        /// weight is zero, each entry becomes 0 rather than dividing by zero. The total is returned
        /// through sum.
        /// </summary>
        private Dictionary<string, double> CalRatio(Dictionary<string, double> values, out double sum)
        {
            sum = 0;
            Dictionary<string, double> keys = new Dictionary<string, double>();
            foreach (var value in values.Values)
                sum += value;
            foreach (var key in values.Keys)
            {
                var value = values[key];
                double per;
                // The zero-sum case is checked for each key, so an all-zero input still yields one
                // entry per key.
                if (sum == 0) per = 0;
                else
                {
                    per = Math.Round(Convert.ToDouble(value) / sum * 100, 2);
                }
                keys.Add(key, per);
            }
            return keys;
        }

        public void GetIsSMLimited()
        {
            SettingManager.Instance.IsSMLimited = ViewModel.IsSMLimited;
        }

        public void GetSMLimit()
        {
            SettingManager.Instance.SMLimit = ViewModel.SMLimit;
        }

        public void GetSMRatio()
        {
            SettingManager.Instance.SMRatio = ViewModel.SMRatio;
        }

        public void CalSiteInformation()
        {
            // Capacity is the area ratio times the site area. Example: 2.0 × 10000 gives 20000.
            // The other building area, weighted by OutsideRatio, is then subtracted.
            MySiteManager.Instance.CapacityBuildingArea = MySiteManager.Instance.AreaRatio * 
                MySiteManager.Instance.SiteArea;
            // Example: capacity 20000, other area 5000 and an OutsideRatio of 0.5 give 20000 −
            // 2500 = 17500.
            MySiteManager.Instance.CalBuildingArea = MySiteManager.Instance.CapacityBuildingArea -
                MySiteManager.Instance.OtherBuildingArea * MySiteManager.Instance.OutsideRatio;
        }

        /// <summary>
        /// Rebuilds the list from the input view each time. Every type receives its own copy of the
        /// shared unit-area list, because ToList runs once per type.
        /// </summary>
        public void GetPreBuildingTypes()
        {
            BuildingTypeManager.PreBuildingTypes.Clear();
            foreach (var preBuildingType in InputViewModel.Instance.BuildingTypeList)
                BuildingTypeManager.PreBuildingTypes.Add(
                    new PreBuildingType(
                        preBuildingType.Tag,
                        preBuildingType.UnitNums,
                        InputViewModel.Instance.UnitAreas.ToList(),
                        preBuildingType.LevelMin,
                        preBuildingType.LevelMax)
                    );
        }

        public static void GetCtrlCurve()
        {
            using GetObject go = new GetObject();
            go.EnablePreSelect(false, true);
            go.SetCommandPrompt("输入场地轴线或控制线（optional）");
            go.GeometryFilter = ObjectType.Curve;
            go.GetMultiple(1, 0);
            // Control curves are appended without clearing, so repeated picks accumulate.
            for (int i = 0; i < go.ObjectCount; i++)
            {
                var objectRef = go.Object(i);
                var id = objectRef.ObjectId;
                MySiteManager.Instance.CtrlCurveList.Add(new ReferencedCurve(id));
            }
        }

        /// <summary>
        /// Only the first picked curve is appended. As with control curves, earlier view curves are
        /// not cleared.
        /// </summary>
        public static void GetViewCurve()
        {
            using GetObject go = new GetObject();
            go.EnablePreSelect(false, true);
            go.SetCommandPrompt("输入景观面控制线（optional）");
            go.GeometryFilter = ObjectType.Curve;
            if (go.GetMultiple(1, 0) != GetResult.Object)
                return;
            var objectRef = go.Object(0);
            var id = objectRef.ObjectId;
            MySiteManager.Instance.ViewCurveList.Add(new ReferencedCurve(id));
        }
        #endregion

        #region 导入楼型
        /// <summary>
        /// Returns "Cancel" when the dialog is dismissed, "Failure" when the file cannot be read,
        /// and otherwise the processor's message. File3dm.Read returns null for a file it cannot
        /// read.
        /// </summary>
        public static string ImportBuildingPrototype()
        {
            var openFileDialog = new Rhino.UI.OpenFileDialog
            {
                Filter = "Rhino Files (*.3dm)|*.3dm",
                Title = "选择一个Rhino文件",
                MultiSelect = false
            };
            if (openFileDialog.ShowOpenDialog() == false) return "Cancel";
            var rhinofile = Rhino.FileIO.File3dm.Read(openFileDialog.FileName);
            if (rhinofile == null) return "Failure";
            var importBuildingRhinoProcessor = new ImportBuildingRhinoProcessor(rhinofile);
            // The processor is constructed before this flag is set. Ratios and connectors are then
            // rebuilt from the updated prototypes.
            Uploader.RefreshCreatingBuildingPrototype = true;

            ReadRatioData();
            GetDualableComposition();
            return importBuildingRhinoProcessor.Message;
        }

        /// <summary>
        /// Keeps only library units whose tag is still used by some prototype. Example: prototypes
        /// using tags A and B turn a library of A, B and C into A and B. The library is replaced
        /// with a new collection instead of being edited in place.
        /// </summary>
        private static void UpdateUnitData()
        {
            var unitTags = new HashSet<string>();
            foreach (var buildingPrototype in BuildingTypeManager.BuildingPrototypes)
                foreach (var unit in buildingPrototype.UnitsOneFloor)
                    unitTags.Add(unit.Tag);

            var newUnitTypeLibrary = new ObservableCollection<MyUnit>();
            foreach (var unit in EditViewModel.Instance.UnitTypeLibrary)
                if (unitTags.Contains(unit.Tag))
                    newUnitTypeLibrary.Add(unit);
            EditViewModel.Instance.UnitTypeLibrary = newUnitTypeLibrary;
        }

        /// <summary>
        /// One row of the unit-ratio table. It holds the area range, the tags grouped under it and
        /// a count. The count is first the number of units in use and becomes a percentage after
        /// SimplifyRatioInPlace.
        /// </summary>
        public class UnitRatioData
        {
            public AreaRange AreaRange { get; set; }
            public List<string> Tags { get; set; }
            public int Number { get; set; }
            
            public UnitRatioData(AreaRange areaRange, List<string> tags, int number)
            {
                AreaRange = areaRange;
                Tags = tags;
                Number = number;
            }
        }

        /// <summary>
        /// Rebuilds both ratio tables shown to the user. Unit rows come from the library grouped by
        /// area range, and building rows split 100 across the current prototypes.
        /// </summary>
        public static void ReadRatioData()
        {
            MainViewModel.Instance.UnitRatioList1.Clear();

            var unitAreaRangeList = UnitAreaRangeList();
            unitAreaRangeList = SimplifyRatioInPlace(unitAreaRangeList);
            if (unitAreaRangeList.Count > 0)
            {
                foreach (var unitArea in unitAreaRangeList)
                {
                    var tags = unitArea.Tags;
                    string tagsToShow = "";
                    foreach (var tag in tags)
                        tagsToShow += tag + ", ";
                    // Tags are joined with ", " and the trailing separator is trimmed. Example: A1
                    // and B2 give "A1, B2". An empty tag list leaves the name empty.
                    if (tagsToShow.Length > 2)
                        tagsToShow = tagsToShow.Substring(0, tagsToShow.Length - 2);
                    MainViewModel.Instance.UnitRatioList1.Add(
                        new MainViewModel.Unit()
                        {
                            UnitName = tagsToShow,
                            UnitAreaRange = unitArea.AreaRange.ToString(),
                            UnitRatio = unitArea.Number
                        });
                }
            }

            MainViewModel.Instance.BuildingRatioList.Clear();
            if (BuildingTypeManager.BuildingPrototypes.Count > 0)
            {
                // Integer division splits 100 evenly and drops the remainder. Example: three
                // prototypes give 33 each, totalling 99.
                var buildingRatio = 100 / BuildingTypeManager.BuildingPrototypes.Count;
                foreach (var prototype in BuildingTypeManager.BuildingPrototypes)
                    MainViewModel.Instance.BuildingRatioList.Add(
                        new MainViewModel.Building()
                        {
                            BuildingName = prototype.Tag,
                            BuildingRatio = buildingRatio
                        }
                    );
            }

        }

        /// <summary>
        /// Rescales each count to a whole-number percentage of the total, truncating toward zero.
        /// Example: counts 1, 1 and 1 each become 33, so the result adds up to 99, not 100. When
        /// the total is zero, NaN is cast to int, so callers should expect meaningless values for
        /// an empty library.
        /// </summary>
        private static List<UnitRatioData> SimplifyRatioInPlace(
            List<UnitRatioData> datas)
        {
            // Multiplying by 1.0 makes the division floating point. Example: counts 2 and 6 give a
            // total of 8, so the results are 25 and 75.
            var total = datas.Sum(d => d.Number);
            foreach (var data in datas)
                data.Number = (int)(data.Number * 1.0 / total * 100);
            return datas;
        }

        /// <summary>
        /// Divides each number by the greatest common divisor of the whole list and changes the
        /// passed list itself. Example: 4, 6 and 8 have a divisor of 2 and become 2, 3 and 4. An
        /// empty list is returned as it is.
        /// </summary>
        private static List<int> SimplifyRatios(List<int> nums)
        {
            if (nums.Count > 0)
            {
                int gcd = nums[0];
                for (int i = 1; i < nums.Count; i++)
                    gcd = FindGCD(gcd, nums[i]);
                for (int i = 0; i < nums.Count; i++)
                    nums[i] = nums[i] / gcd;
            }
            return nums;
        }

        /// <summary>
        /// Euclid's algorithm. Example: FindGCD(12, 18) gives 6. An all-zero list gives 0, and
        /// dividing by that throws.
        /// </summary>
        static int FindGCD(int a, int b)
        {
            while (b != 0)
            {
                int temp = b;
                b = a % b;
                a = temp;
            }
            return a;
        }

        /// <summary>
        /// Groups the library's tag-plus-subtag names by area range, keeping the library's order
        /// within each group.
        /// </summary>
        private static Dictionary<AreaRange, List<string>> GetUnitAreaRange()
        {
            Dictionary<AreaRange, List<string>> dict = new
                Dictionary<AreaRange, List<string>>();
            foreach (var unit in EditViewModel.Instance.UnitTypeLibrary)
            {
                // Grouping relies on AreaRange equality, so that type must compare by value.
                if (dict.Keys.Contains(unit.AreaRange))
                    dict[unit.AreaRange].Add(unit.Tag + unit.SubTag);
                else
                {
                    var list = new List<string>();
                    list.Add(unit.Tag + unit.SubTag);
                    dict.Add(unit.AreaRange, list);
                }
            }
            return dict;
        }

        /// <summary>
        /// Merges library units with an equal area range into one row, keeping ranges in first-seen
        /// order. Example: units A1 and A2 sharing a range, used 3 and 1 times, give one row with
        /// tags A1 and A2 and a count of 4.
        /// </summary>
        private static List<UnitRatioData> UnitAreaRangeList()
        {
            var list = new List<UnitRatioData>();
            foreach (var unit in EditViewModel.Instance.UnitTypeLibrary)
            {
                var index = list.FindIndex(d => d.AreaRange == unit.AreaRange);
                if (index != -1)
                {
                    var data = list[index];
                    data.Tags.Add(unit.Tag + unit.SubTag);
                    var num = GetUnitTotalInUse(unit);
                    data.Number = data.Number + num;
                }
                else
                {
                    var num = GetUnitTotalInUse(unit);
                    var ratioData = new UnitRatioData(
                        unit.AreaRange, new List<string> { unit.Tag + unit.SubTag }, num);
                    list.Add(ratioData);
                }
            }
            return list;
        }

        /// <summary>
        /// Counts every occurrence of the unit's tag-plus-subtag on the one-floor unit lists of all
        /// prototypes. A unit that appears twice on one floor counts twice.
        /// </summary>
        private static int GetUnitTotalInUse(MyUnit unit)
        {
            int num = 0;
            foreach (var building in BuildingTypeManager.BuildingPrototypes)
                foreach (var buildingUnit in building.UnitsOneFloor)
                    if (buildingUnit.Tag + buildingUnit.SubTag == 
                        unit.Tag + unit.SubTag)
                        num++;
            return num;
        }

        /// <summary>
        /// Rebuilds the connector list from every pair of prototypes. Because j starts at i, each
        /// unordered pair is visited once, and each prototype is also paired with itself. Example:
        /// three prototypes give six pairs.
        /// </summary>
        public static void GetDualableComposition()
        {
            MainViewModel.Instance.ConnectorList.Clear();
            for (int i = 0; i < BuildingTypeManager.BuildingPrototypes.Count; i++)
                for (int j = i; j < BuildingTypeManager.BuildingPrototypes.Count; j++)
                {
                    BuildingPrototype a = BuildingTypeManager.BuildingPrototypes[i];
                    BuildingPrototype b = BuildingTypeManager.BuildingPrototypes[j];
                    // Only non-point prototypes with equal height data can be joined into a dual
                    // composition.
                    if (a.HeightData.Equals(b.HeightData) &&
                        !a.IsPoint && !b.IsPoint)
                    {
                        foreach (var dualComposition in a.CreateDualComposition(b))
                        {
                            bool added = false;
                            // Compositions are put into the first connector that includes them. A
                            // new connector is created only when none matches.
                            foreach (var connector in MainViewModel.Instance.ConnectorList)
                            {
                                if (dualComposition.IncludeInConnector(connector))
                                {
                                    connector.DualCompositionList.Add(dualComposition);
                                    added = true;
                                    break;
                                }
                            }
                            if (!added)
                            {
                                var connector = new MainViewModel.Connector(
                                    dualComposition.LeftUnitTag,
                                    dualComposition.RightUnitTag, 
                                    true);
                                connector.DualCompositionList.Add(dualComposition);
                                MainViewModel.Instance.ConnectorList.Add(connector);
                            }
                        }
                    }
                }
        }
        #endregion

        #region 高级设置
        private static void CheckCalSolutionDataEffection()
        {
            // Selections are copied across by index, so the two lists must line up one to one.
            if (MainViewModel.Instance.CalculateDatas.Count != DesignOptions.CalSolutions.Count)
                throw new InvalidOperationException("For some reason, the list at backend is not the same with the one in the viewmodel");
        }

        /// <summary>
        /// Copies each row's selection into the matching calculation solution. For each selected
        /// one, it runs the dual calculator on the building counts truncated to whole numbers.
        /// </summary>
        public static void CalculateDualSolutions()
        {
            CheckCalSolutionDataEffection();

            for (int i = 0; i < MainViewModel.Instance.CalculateDatas.Count; i++)
            {
                var data = MainViewModel.Instance.CalculateDatas[i];
                var calSolution = DesignOptions.CalSolutions[i];
                calSolution.IsSelected = data.IsSelected;
                if (data.IsSelected)
                {
                    var calculator = new DualSolutionCalculator(
                        DictionaryTranslate(calSolution.BuildingNums));
                    calculator.OutputCompositionSolution();
                }
            }
        }

        /// <summary>
        /// Builds one composition per selected solution, with one template group per tag. Each
        /// group uses the first prototype with that tag and holds the rounded count of templates.
        /// Example: counts A = 2 and B = 1 give groups [A, A] and [B]. A tag with no matching
        /// prototype adds nothing.
        /// </summary>
        public static void CalculateSingleSolutions()
        {
            CheckCalSolutionDataEffection();

            for (int i = 0; i < MainViewModel.Instance.CalculateDatas.Count; i++)
            {
                var data = MainViewModel.Instance.CalculateDatas[i];
                DesignOptions.CalSolutions[i].IsSelected = data.IsSelected;
                if (data.IsSelected)
                {
                    var buildingNums = DesignOptions.CalSolutions[i].BuildingNums;
                    // Convert.ToInt32 rounds halves to the even neighbour, so 2.5 gives 2 and 3.5
                    // gives 4. The dual path instead truncates, so 2.6 gives 3 here but 2 there.
                    var compositionSolution = new CompositionSolution();
                    foreach (var tag in buildingNums.Keys)
                        foreach (var prototype in BuildingTypeManager.BuildingPrototypes)
                            if (prototype.Tag == tag)
                            {
                                var buildingTemplateList = new List<BuildingTemplate>();
                                // BuildingNums values are doubles; Convert.ToInt32 rounds them to
                                // the nearest whole count.
                                for (int j = 0; j < Convert.ToInt32(buildingNums[tag]); j++)
                                {
                                    var template = new BuildingTemplate(prototype);
                                    buildingTemplateList.Add(template);
                                }
                                compositionSolution.TemplateList.Add(buildingTemplateList);
                                break;
                            }
                    DesignOptions.CompositionSolutions.Add(compositionSolution);
                }
            }
        }

        /// <summary>
        /// The choice follows MainViewModel's UseDualComposition checkbox at the moment generation
        /// starts, not the IsDuable value copied into SettingManager.
        /// </summary>
        public static void CreateUsableSolutions()
        {
            if (MainViewModel.Instance.UseDualComposition)
                CalculateDualSolutions();
            else
                CalculateSingleSolutions();
        }

        /// <summary>
        /// The cast truncates toward zero. Example: 2.9 becomes 2 and −0.5 becomes 0. A key seen
        /// twice keeps the later value.
        /// </summary>
        public static Dictionary<string, int> DictionaryTranslate(Dictionary<string, double> dict)
        {
            Dictionary<string, int> newDict = new Dictionary<string, int>();
            foreach (KeyValuePair<string, double> pair in dict)
                newDict[pair.Key] = (int)pair.Value;
            return newDict;
        }


        public static void EditBuildingPrototype()
        {
            // The selected tag holds a list index as text. "-1" means nothing is selected.
            if (Int32.TryParse(EditViewModel.Instance.SelectedProtoypeTag, out int index) && index != -1)
            {
                // An index that parses but lies outside BuildingPrototypes throws here, before any
                // flag changes.
                var prototype = BuildingTypeManager.BuildingPrototypes[index];
                var baseId = prototype.BasePrototypeID;
                foreach (var prototype1 in BuildingTypeManager.ImportedPrototypes)
                    if (baseId == prototype1.ID)
                    {
                        prototype1.IsPoint = EditViewModel.Instance.IsPoint;
                        break;
                    }
                // The point flag is shared by every prototype derived from the same base
                // prototype.
                foreach (var prototype1 in BuildingTypeManager.BuildingPrototypes)
                    if (baseId == prototype1.BasePrototypeID)
                        prototype1.IsPoint = EditViewModel.Instance.IsPoint;
                // Only the selected prototype resets its building input, although the point flag
                // changed on all prototypes sharing its base.
                prototype.ResetBuildingInput();
            }
        }

        /// <summary>
        /// Removes the selected prototype and its bitmap, then rebuilds the unit library, ratio
        /// tables and connectors. The rebuild and the selection reset run even when nothing was
        /// selected.
        /// </summary>
        public static void DeleteBuildingPrototype()
        {
            if (Int32.TryParse(EditViewModel.Instance.SelectedProtoypeTag, out int index) && index != -1)
            {
                BuildingTypeManager.BuildingPrototypes.RemoveAt(index);
                // The bitmap list is kept index-aligned with BuildingPrototypes, so both must be
                // removed together.
                MainViewModel.Instance.BPrototypeSelectedBitmapImages.RemoveAt(index);
            }

            UpdateUnitData();
            ReadRatioData();
            GetDualableComposition();
            EditViewModel.Instance.SelectedProtoypeTag = "-1";
        }

        /// <summary>
        /// With no prototypes left, UpdateUnitData empties the unit library, so the ratio tables
        /// and connector list are rebuilt empty too.
        /// </summary>
        public static void ClearBuildingPrototype()
        {
            BuildingTypeManager.BuildingPrototypes.Clear();
            MainViewModel.Instance.BPrototypeSelectedBitmapImages.Clear();

            UpdateUnitData();
            ReadRatioData();
            GetDualableComposition();
            EditViewModel.Instance.SelectedProtoypeTag = "-1";
        }

        /// <summary>
        /// Applies the edit form's point flag to the imported prototype and every prototype derived
        /// from it. It then adds a new derived prototype with its height set, adds its unseen units
        /// to the library and recomputes every library area range.
        /// </summary>
        public static void AddImportedBuildingPrototype(int index)
        {
            var importedBuilding = BuildingTypeManager.ImportedPrototypes[index];
            importedBuilding.IsPoint =
                EditViewModel.Instance.IsPoint;
            foreach (var prototype in BuildingTypeManager.BuildingPrototypes)
            {
                if (prototype.BasePrototypeID == importedBuilding.ID)
                    prototype.IsPoint = importedBuilding.IsPoint;
            }
            var newBuilding = new BuildingPrototype(importedBuilding, true);
            newBuilding.SetHeight();
            BuildingTypeManager.BuildingPrototypes.Add(newBuilding);

            AddUsingUnitsIntoLibrary(newBuilding);
            CalculateAreaRange();
        }

        /// <summary>
        /// Units are matched by Tag only, so a unit that differs just by SubTag is not added. The
        /// library grows during the loop: building units A, B, B against a library holding A add
        /// only the first B.
        /// </summary>
        public static void AddUsingUnitsIntoLibrary(BuildingPrototype buildingPrototype)
        {
            foreach (var buildingUnit in buildingPrototype.UnitsOneFloor)
            {
                bool isIdenticalExist = false;
                foreach (var libraryUnit in EditViewModel.Instance.UnitTypeLibrary)
                    if (libraryUnit.Tag == buildingUnit.Tag)
                    {
                        isIdenticalExist = true;
                        break;
                    }
                if (!isIdenticalExist)
                    EditViewModel.Instance.UnitTypeLibrary.Add(buildingUnit);
            }
        }

        /// <summary>
        /// Builds a temporary prototype only to fill the edit form with its adjusted tag and point
        /// flag. Nothing is added to BuildingPrototypes here.
        /// </summary>
        public static void AddImportedBuildingPrototypeButtonClick(int index)
        {
            var importedBuilding = new BuildingPrototype(
                BuildingTypeManager.ImportedPrototypes[index], true);
            BuildingTypeManager.BuildingPrototypes.AdjustTagIfNecessary(
                importedBuilding, true);
            if (importedBuilding.Tag != null)
                EditViewModel.Instance.TempBuildingTag = importedBuilding.Tag;
            EditViewModel.Instance.IsPoint = importedBuilding.IsPoint;
        }

        /// <summary>
        /// Fills the edit form from a copy of the selected prototype's height data. FloorCount is
        /// converted to text, and the other fields are assigned as they are.
        /// </summary>
        public static void EditImportedBuildingPrototypeButtonClick(int index)
        {
            BuildingPrototype building = new BuildingPrototype(
                BuildingTypeManager.BuildingPrototypes[index], false);
            if (building.Tag != null)
                EditViewModel.Instance.TempBuildingTag = building.Tag;
            EditViewModel.Instance.FloorCount = building.HeightData.FloorCount.ToString();
            EditViewModel.Instance.BottomFloorCount = building.HeightData.BottomFloorCount;
            EditViewModel.Instance.BottomFloorHeight = building.HeightData.BottomFloorHeight;
            EditViewModel.Instance.StandardFloorHeight = building.HeightData.StandardFloorHeight;
            EditViewModel.Instance.RefugeFloorHeight = building.HeightData.RefugeFloorHeight;
            EditViewModel.Instance.SiteHeight = building.HeightData.SiteHeight;
            EditViewModel.Instance.InOutHeight = building.HeightData.InOutHeight;
            EditViewModel.Instance.StiltHeight = building.HeightData.StiltHeight;
            EditViewModel.Instance.CoreHeight = building.HeightData.CoreHeight;
            EditViewModel.Instance.CraneHeight = building.HeightData.CraneHeight;
            EditViewModel.Instance.RoofHeight = building.HeightData.RoofHeight;
            EditViewModel.Instance.IsPoint = building.IsPoint;
        }


        /// <summary>
        /// 根据建筑楼型重新计算并设置单元的面积范围。
        /// </summary>
        public static void CalculateAreaRange()
        {
            // Every library unit is recomputed, so adding a prototype can shift the ranges of
            // units it does not contain when they share a first tag character.
            foreach (var baseUnit in EditViewModel.Instance.UnitTypeLibrary)
                CalculateUnitAreaRange(baseUnit);
        }

        /// <summary>
        /// Averages the gross area of every prototype unit whose tag starts with the same character
        /// as the base unit's tag. The range built from that average goes to the base unit and to
        /// each matching unit. Example: matching units of 90 and 110 give an average of 100. Tags
        /// must be non-empty, because First throws on an empty string.
        /// </summary>
        private static void CalculateUnitAreaRange(MyUnit baseUnit)
        {
            double totalArea = 0;
            double totalNum = 0;
            double areaAverage;
            AreaRange areaRange;
            foreach (var building in BuildingTypeManager.BuildingPrototypes)
                foreach (var unit in building.UnitsOneFloor)
                    if (unit.Tag.First() == baseUnit.Tag.First())
                    {
                        totalArea += unit.GrossArea;
                        totalNum++;
                    }

            // totalNum is zero when no prototype unit shares the first tag character. The average
            // then becomes NaN, because the division is done in double and does not throw.
            areaAverage = totalArea / totalNum;
            areaRange = new AreaRange(areaAverage);
            // Each unit gets its own AreaRange copy, so later edits to one unit do not alias
            // another.
            baseUnit.AreaRange = new AreaRange(areaRange);

            foreach (var building in BuildingTypeManager.BuildingPrototypes)
                foreach (var unit in building.UnitsOneFloor)
                    if (unit.Tag.First() == baseUnit.Tag.First())
                        unit.AreaRange = new AreaRange(areaRange);
        }

        /// <summary>
        /// Copies the inputs, then builds HeightData from the text fields of the first height
        /// entry. The derived floor count, refuge floor count and height are written back to the
        /// input view. int.Parse and double.Parse throw on text that is not a number in the current
        /// culture.
        /// </summary>
        public void CalculateHeight()
        {
            ReadCalInput();
            var heights = MainViewModel.Instance.InputViewModel.HeightDataList;
            if (heights.Count != 0)
            {
                // Only the first height entry is used.
                var second = heights[0];
                var heightData = new HeightData(
                    MySiteManager.Instance.IsHeightControl,
                    int.Parse(second.BottomFloorCount),
                    double.Parse(second.BottomFloorHeight),
                    double.Parse(second.StandardFloorHeight),
                    double.Parse(second.RefugeFloorHeight),
                    double.Parse(second.SiteHeight),
                    double.Parse(second.InOutHeight),
                    double.Parse(second.StiltHeight),
                    double.Parse(second.CoreHeight),
                    double.Parse(second.CraneHeight),
                    double.Parse(second.RoofHeight));
                MainViewModel.Instance.InputViewModel.FloorCount =
                    heightData.FloorCount;
                MainViewModel.Instance.InputViewModel.RefugeFloorCount =
                    heightData.RefugeFloorCount;
                MainViewModel.Instance.InputViewModel.ArchHeight =
                    heightData.ArchHeight;
            }
        }
        #endregion

        #region 方案微调
        public static void ApplyCurrentBuildingEditor()
        {
            // A rejected angle restores the previous value before throwing, so the box never holds
            // an invalid angle.
            if (!IsValidAngle(OutputViewModel.Instance.BuildingRotateAngle))
            {
                OutputViewModel.Instance.BuildingRotateAngle =
                    OutputViewModel.Instance.PreviousAngle.ToString();
                throw new InvalidOperationException("角度范围为-45°～45°，请重新输入");
            }
            // Only the editable child of the option currently shown applies the editor.
            DesignOptions.Options[MainViewModel.Instance.CurrentDesignIndex].
                ChildGeneration[0].ApplyCurBuildingEditor();
        }

        /// <summary>
        /// Parses with the current culture and accepts −45 to 45 inclusive. Example: "30" and "-45"
        /// pass, while "45.5" and "abc" fail.
        /// </summary>
        private static bool IsValidAngle(string text)
        {
            return double.TryParse(text, out double angle) && angle >= -45 && angle <= 45;
        }
        #endregion
    }
}
