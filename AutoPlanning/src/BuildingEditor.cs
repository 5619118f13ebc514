/*
 * Edits one building's floor counts, floor heights and rotation from values held in the shared
 * OutputViewModel singleton, then pushes the result into the first child generation of the current
 * design option. The constructor copies the building's values into that singleton. ApplyEditor
 * compares the panel values against the building through CheckUpdate. A height change runs Update
 * and can copy the result to matching buildings, while a pure rotation only re-rotates.
 * ReCalculateCurGeneration then refreshes the generation. Update first tries to reuse an existing
 * matching building or registered prototype, and creates a new custom prototype only when nothing
 * matches.
 */
using Rhino.Geometry;

namespace AutoPlanning
{
    public class BuildingEditor
    {
        /// <summary>
        /// Smallest difference between the panel angle and Building.RotateAngle that counts as a
        /// rotation; e.g. stored 30 and panel 30.4 differ by 0.4 &lt; 0.5, so the rotation is left
        /// alone.
        /// </summary>
        public const double BuildingRotateAngleTolerance = 0.5;

        #region Properties
        public Building Building { get; set; }
        /// <summary>
        /// Becomes true when CheckUpdate sets either HeightDataUpdate or TransformUpdate;
        /// ReCalculateCurGeneration uses it to mark the generation stale.
        /// </summary>
        public bool IsUpdate { get; set; }
        /// <summary>
        /// Set to true only by CheckUpdate; a new editor starts with these flags false.
        /// </summary>
        public bool HeightDataUpdate { get; set; }
        public bool TransformUpdate { get; set; }
        /// <summary>
        /// Rotation produced by Building.SetRotation; UpdateTransformToUnit applies it to the
        /// building's unit entities on a pure rotation.
        /// </summary>
        public Transform Transform { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Marks the singleton as editing, fills the panel from this building and records the
        /// current angle as PreviousAngle.
        /// </summary>
        public BuildingEditor(Building building)
        {
            Building = building;
            ViewModel.OutputViewModel.Instance.IsInBuildingEditing = true;
            if (ViewModel.OutputViewModel.Instance.IsInBuildingEditing)
            {
                this.InitBuildingEditPanel();
                ViewModel.OutputViewModel.Instance.PreviousAngle = Building.RotateAngle;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// A height change wins over rotation: Update already calls UpdateRotateAngle, so the else
        /// branch handles only a rotation-only edit.
        /// </summary>
        public void ApplyEditor()
        {
            this.CheckUpdate();
            if (HeightDataUpdate)
            {
                var buildingsWaitTobeUpdated = new System.Collections.Generic.List<Building>();
                // Matching buildings are collected before Update, because the match compares this
                // building's current HeightData and Update may replace it.
                if (ViewModel.OutputViewModel.Instance.ApplyToAll)
                {
                    buildingsWaitTobeUpdated = FindSameBuildingTemplate();
                }

                this.Update();
                ApplyToAll(buildingsWaitTobeUpdated);
            }
            else if (TransformUpdate)
            {
                UpdateRotateAngle();
            }
            // Runs even when nothing changed; it does nothing when no flag is set.
            ReCalculateCurGeneration();
        }

        public void RefreshRotateAngle()
        {
            ViewModel.OutputViewModel.Instance.BuildingRotateAngle = Building.RotateAngle.ToString();
        }

        /// <summary>
        /// Scans the current design's first child generation, skips this building by ID, and keeps
        /// buildings whose template is SimilarTo this one and whose HeightData is Equal to it;
        /// returns an empty list when none qualify.
        /// </summary>
        private System.Collections.Generic.List<Building> FindSameBuildingTemplate()
        {
            var result = new System.Collections.Generic.List<Building>();
            var buildings = DesignOptions.Options[ViewModel.MainViewModel.Instance.CurrentDesignIndex].ChildGeneration[0].Buildings;
            foreach (var bd in buildings)
            {
                if (this.Building.ID != bd.ID)
                {
                    if (this.Building.Template.SimilarTo(bd.Template))
                    {
                        if (this.Building.Template.HeightData.Equals(bd.Template.HeightData))
                        {
                            result.Add(bd);
                        }
                    }
                }
            }
            return result;
        }

        private void CheckUpdate()
        {
            var hd = Building.Template.HeightData;
            var op = ViewModel.OutputViewModel.Instance;

            if (op.BottomFloorCount != hd.BottomFloorCount
                || op.FloorCount != hd.FloorCount
                || op.BottomFloorHeight != hd.BottomFloorHeight
                || op.StandardFloorHeight != hd.StandardFloorHeight
                || op.RefugeFloorHeight != hd.RefugeFloorHeight)
            {
                HeightDataUpdate = true;
            }

            if (System.Math.Abs(System.Convert.ToDouble(op.BuildingRotateAngle) - Building.RotateAngle) >= BuildingRotateAngleTolerance)
            {
                TransformUpdate = true;
            }

            if (HeightDataUpdate)
            {
                IsUpdate = true;
            }
            if (TransformUpdate)
            {
                IsUpdate = true;
            }
        }

        /// <summary>
        /// True only when all five height fields equal the panel and the panel angle is within
        /// tolerance of this building's own angle. The angle test ignores heightData, so whenever a
        /// rotation is requested it returns false for every candidate.
        /// </summary>
        private bool IsConsistent(ViewModel.HeightData heightData)
        {
            var op = ViewModel.OutputViewModel.Instance;
            if (op.BottomFloorCount != heightData.BottomFloorCount
                || op.FloorCount != heightData.FloorCount
                || op.BottomFloorHeight != heightData.BottomFloorHeight
                || op.StandardFloorHeight != heightData.StandardFloorHeight
                || op.RefugeFloorHeight != heightData.RefugeFloorHeight
                || System.Math.Abs(System.Convert.ToDouble(op.BuildingRotateAngle) - Building.RotateAngle) >= BuildingRotateAngleTolerance)
            {
                return false;
            }
            return true;
        }

        public static void Close()
        {
            ViewModel.OutputViewModel.Instance.IsInBuildingEditing = false;
        }

        /// <summary>
        /// ApplyToAll is cleared each time the panel is filled, so copying to matching buildings
        /// must be chosen again for every edit.
        /// </summary>
        void InitBuildingEditPanel()
        {
            ViewModel.HeightData hd = Building.Template.HeightData;
            ViewModel.OutputViewModel p = ViewModel.OutputViewModel.Instance;
            p.BuildingTag = Building.Template.Tag;
            p.BottomFloorCount = hd.BottomFloorCount;
            p.FloorCount = hd.FloorCount;
            p.BottomFloorHeight = hd.BottomFloorHeight;
            p.StandardFloorHeight = hd.StandardFloorHeight;
            p.RefugeFloorHeight = hd.RefugeFloorHeight;
            p.BuildingRotateAngle = Building.RotateAngle.ToString();
            p.ApplyToAll = false;
        }

        /// <summary>
        /// Each building receives this building's data but keeps its own ID, then refreshes its
        /// output.
        /// </summary>
        private void ApplyToAll(System.Collections.Generic.List<Building> buildingsWaitTobeUpdated)
        {
            for (int i = 0; i < buildingsWaitTobeUpdated.Count; i++)
            {
                Building building = buildingsWaitTobeUpdated[i];
                var tempID = building.ID;
                building.ReplaceBuildingData(this.Building, tempID);
                building.SetOutput();
            }
        }

        /// <summary>
        /// First reuses the data of another building in the generation whose template is similar
        /// and whose height data matches the panel; the first such building wins. Otherwise each
        /// prototype of the template is matched or created in turn.
        /// </summary>
        private void Update()
        {
            MyGeneration mg = DesignOptions.Options[ViewModel.MainViewModel.Instance.CurrentDesignIndex].ChildGeneration[0];
            bool find = false;
            for (int i = 0; i < mg.Buildings.Count; i++)
            {
                Building bd = mg.Buildings[i];
                if (bd.ID == this.Building.ID)
                {
                    continue;
                }
                BuildingTemplate t = bd.Template;
                if (Building.Template.SimilarTo(t))
                {
                    ViewModel.HeightData hd = t.HeightData;
                    if (IsConsistent(hd))
                    {
                        var tempID = Building.ID;
                        Building.ReplaceBuildingData(bd, tempID);
                        find = true;
                        break;
                    }
                }
            }
            if (!find)
            {
                // Built-in prototypes come before custom ones, so a built-in match is found first.
                BuildingPrototypeList buildingPrototypes = new BuildingPrototypeList();
                buildingPrototypes.AddRange(BuildingTypeManager.BuildingPrototypes);
                buildingPrototypes.AddRange(BuildingTypeManager.CustomBuildingPrototypes);

                for (int i = 0; i < Building.Template.BuildingPrototypes.Count; i++)
                {
                    BuildingPrototype bp = Building.Template.BuildingPrototypes[i];
                    bool foundBp = false;

                    foreach (var bpp in buildingPrototypes)
                    {
                        if (bp.BasePrototypeID == bpp.BasePrototypeID
                        && IsConsistent(bpp.HeightData))
                        {
                            // The matching prototype is copied into a new object carrying the
                            // matched height data, ID and tag, which replaces the list entry.
                            bp = new BuildingPrototype(bp);
                            bp.SetHeightData(bpp.HeightData);
                            bp.SetID(bpp.ID); bp.Tag = bpp.Tag;
                            Building.Template.BuildingPrototypes[i] = bp;
                            foundBp = true;
                            break;
                        }
                    }
                    if(!foundBp)
                    {
                        string bpType = bp.BasePrototypeID;
                        // Requires an imported prototype whose ID equals the base prototype ID;
                        // otherwise Find returns null and reading Tag throws.
                        string baseTag = BuildingTypeManager.ImportedPrototypes.Find(p => p.ID == bpType).Tag;
                        // With no match, the template's own prototype object is changed in place:
                        // it gets a fresh ID and the panel heights, and is registered as custom so
                        // later edits can reuse it.
                        bp.NewID();
                        UpdateHeightData(bp);
                        bp.Tag = baseTag;
                        buildingPrototypes.AdjustTagIfNecessary(bp);
                        BuildingTypeManager.CustomBuildingPrototypes.Add(bp);
                        Building.Template.BuildingPrototypes[i] = bp;
                    }
                }

                // Recomputes tag, area and height from the replaced prototypes and gives the
                // template a new ID before the building refreshes.
                Building.Template.ResetFromPrototypes(true);
                Building.Refresh();
            }
            UpdateRotateAngle();
        }

        /// <summary>
        /// Rotates when the panel angle differs by at least the tolerance and syncs the gumball;
        /// otherwise it only refreshes the building output. Either way the unit entities are then
        /// updated.
        /// </summary>
        private void UpdateRotateAngle()
        {
            double angle = System.Convert.ToDouble(ViewModel.OutputViewModel.Instance.BuildingRotateAngle);
            if (System.Math.Abs(angle - Building.RotateAngle) >= BuildingRotateAngleTolerance)
            {
                this.Transform = Building.SetRotation(angle);
                Building.Gumball.SetFromBuilding();
            }
            else
            {
                Building.SetOutput();
            }
            UpdateTransformToUnit();
        }

        /// <summary>
        /// A height change rebuilds all unit entities and returns, so the stored Transform is
        /// applied only on a rotation-only edit.
        /// </summary>
        private void UpdateTransformToUnit()
        {
            var index = ViewModel.MainViewModel.Instance.CurrentDesignIndex;
            var generation = DesignOptions.Options[index].ChildGeneration[0];
            if (HeightDataUpdate)
            {
                generation.Display.GetUnitEntities(); return;
            }
            if (TransformUpdate)
            {
                generation.Display.TransformUnitEntities(Building, Transform);
            }
        }

        /// <summary>
        /// A height change recalculates the generation, replaces the output data at this design
        /// index, makes it current and reloads the panel. Any change marks sunshine results stale
        /// and resets the generation.
        /// </summary>
        private void ReCalculateCurGeneration()
        {
            var index = ViewModel.MainViewModel.Instance.CurrentDesignIndex;
            var generation = DesignOptions.Options[index].ChildGeneration[0];
            if (HeightDataUpdate)
            {
                generation.ReCalculate();
                ViewModel.MainViewModel.Instance.OutputDatas[index] = generation.OutputToViewModel(index);
                ViewModel.MainViewModel.Instance.OutputData = ViewModel.MainViewModel.Instance.OutputDatas[index];
                ViewModel.OutputViewModel.Instance.LoadData();
            }
            if (IsUpdate)
            {
                generation.SunshineUptoDate = false;
                generation.Reset(true);
            }
        }

        /// <summary>
        /// Writes the panel values into the prototype's own HeightData, then recalculates the
        /// derived values and levels.
        /// </summary>
        private void UpdateHeightData(BuildingPrototype buildingPrototype)
        {
            ViewModel.HeightData hd = buildingPrototype.HeightData;
            ViewModel.OutputViewModel p = ViewModel.OutputViewModel.Instance;
            hd.BottomFloorCount = p.BottomFloorCount;
            hd.FloorCount = p.FloorCount;
            hd.BottomFloorHeight = p.BottomFloorHeight;
            hd.StandardFloorHeight = p.StandardFloorHeight;
            hd.RefugeFloorHeight = p.RefugeFloorHeight;
            hd.Calculate();
            buildingPrototype.CalLevels();
        }
        #endregion
    }
}
