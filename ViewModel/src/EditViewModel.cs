/*
 * Backs the form that adds or edits building prototypes: it holds the floor and height values and
 * the unit setup the form binds to, validates them, then either builds a prototype itself or hands
 * the work to the Rhino service. A confirm runs PreCheckBuildingType, then branches on Status. For
 * an add, it also branches on whether SelectedBuildingTypeTag parses as an integer. Each
 * successful confirm ends in PostConfirmBuildingPrototype, which refreshes data through the
 * service and resets the selections. Shared state is read through the static Instance and
 * MainViewModel.Instance, and EstimateFloorRange keeps FloorRange current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using MyToolkit;

namespace ViewModel
{
    public class EditViewModel : INotifyPropertyChanged
    {
        // The service that this view model uses to interact with the Rhino environment.
        private IRhinoService RhinoService;
        /// <summary>
        /// A second service; in this class it is used only to show the selected-prototypes panel in
        /// RefreshSelectedBuildingPrototypesPanel.
        /// </summary>
        private IRhinoService WpfService;

        /// <summary>
        /// Every constructor call sets this, so it points at the most recently built view model.
        /// Several methods read their inputs through Instance rather than this, and the static
        /// EstimateFloorRange depends on it.
        /// </summary>
        public static EditViewModel Instance { get; set; }

        public EditViewModel(IRhinoService rhinoService, IRhinoService wpfService)
        {
            Instance = this;

            RhinoService = rhinoService;

            WpfService = wpfService;

            // Confirm and cancel run local logic. The other two commands forward straight to the
            // Rhino service, and PostConfirmBuildingPrototype also executes them after each
            // confirm.
            ConfirmBuildingPrototype = new RelayCommand(() => ConfirmBuildingPrototypeExcute());
            GetBackWithoutSaving = new RelayCommand(() => GetBackWithoutSavingExcute());
            ReadRatioData = new RelayCommand(() => RhinoService.ReadRatioDataExcute());
            GetDualableComposition = new RelayCommand(() => RhinoService.GetDualableComposition());
        }

        public ICommand ConfirmBuildingPrototype { get; }
        public ICommand GetBackWithoutSaving { get; }
        public ICommand ReadRatioData { get; }
        public ICommand GetDualableComposition { get; }
        /// <summary>
        /// These nullable commands start null. Each time their action runs, a fresh RelayCommand
        /// replaces them and is executed at once. The lambda captures its own argument, so the
        /// value passed to Execute is not what reaches the service.
        /// </summary>
        public ICommand? AddBuildingPrototypeToTypeManagerExcute { get; set; }
        public ICommand? AddImportedBuildingPrototypeExcute { get; set; }
        public ICommand? AddImportedBuildingPrototypeButtonClickExcute { get; set; }
        public ICommand? EditBuildingPrototypeExcute { get; set; }
        public ICommand? EditImportedBuildingPrototypeButtonClickExecute { get; set; }
        public ICommand? PanelAddBuildingPrototypeDisplay { get; set; }

        #region 小方法
        /// <summary>
        /// Validation comes first so that an invalid form never reaches either branch.
        /// PreCheckBuildingType throws InvalidOperationException with a key such as
        /// "ExceedMaxHeight" as its message, and the catch publishes that key through
        /// PubSub.Instance.Error rather than letting it escape the command. Only that exception
        /// type is caught. Status "add" creates or imports a prototype; any other value edits.
        /// </summary>
        private void ConfirmBuildingPrototypeExcute()
        {
            try
            {
                PreCheckBuildingType();

                if (Instance.Status == "add")
                {
                    AddBuildingPrototype();
                }
                else
                {
                    EditBuildingPrototype();
                }
            }
            catch (InvalidOperationException ex)
            {
                PubSub.Instance.Error = ex.Message;
            }
        }
        /// <summary>
        /// Forwards the imported prototype index to the service when SelectedBuildingTypeTag parses
        /// as an integer; a non-numeric type name does nothing. Unlike AddBuildingPrototype, it
        /// neither refreshes the panel nor resets the form.
        /// </summary>
        public void AddBuildingPrototypeButtonClick()
        {
            //添加导入的户型
            if (int.TryParse(selectedBuildingTypeTag, out int buildingTypeTag))
            {
                AddImportedBuildingPrototypeButtonClickExcute = new RelayCommand(() => RhinoService.AddImportedBuildingPrototypeButtonClick(buildingTypeTag));
                AddImportedBuildingPrototypeButtonClickExcute.Execute(buildingTypeTag);
            }
        }
        /// <summary>
        /// Asks the second service to redisplay the prototypes panel for the given tag, wrapping
        /// each call in a new command object.
        /// </summary>
        public void RefreshSelectedBuildingPrototypesPanel(string tag)
        {
            PanelAddBuildingPrototypeDisplay = new RelayCommand(() => WpfService.PanelAddBuildingPrototypeDisplay(tag));
            PanelAddBuildingPrototypeDisplay.Execute(tag);
        }

        /// <summary>
        /// There are two paths. A numeric SelectedBuildingTypeTag is an imported prototype index:
        /// the service adds it, and the panel is refreshed with that same tag text. Otherwise a new
        /// BuildingPrototype is assembled here from the form values, and its units are merged into
        /// UnitTypeLibrary. It then gets a letter tag, is stored, and is registered with the
        /// service's type manager.
        /// </summary>
        private void AddBuildingPrototype()
        {
            if (int.TryParse(selectedBuildingTypeTag, out int buildingTypeTag))
            {
                AddImportedBuildingPrototypeExcute = new RelayCommand(() => RhinoService.AddImportedBuildingPrototype(buildingTypeTag));
                AddImportedBuildingPrototypeExcute.Execute(buildingTypeTag);
                RefreshSelectedBuildingPrototypesPanel(selectedBuildingTypeTag);
            }
            else
            {
                //添加新建户型
                var newBuildingPrototype = new BuildingPrototype();
                // FloorCount is text. Convert.ToInt32 only succeeds here because
                // PreCheckBuildingType has already accepted that text, which is why confirm
                // validates first. Height control comes from MainViewModel; the rest comes from
                // this form.
                newBuildingPrototype.HeightData = new HeightData(
                        MainViewModel.Instance.IsHeightControl,
                        System.Convert.ToInt32(Instance.FloorCount),
                        Instance.BottomFloorCount,
                        Instance.BottomFloorHeight,
                        Instance.StandardFloorHeight,
                        Instance.RefugeFloorHeight,
                        Instance.SiteHeight,
                        Instance.InOutHeight,
                        Instance.StiltHeight,
                        Instance.CoreHeight,
                        Instance.CraneHeight,
                        Instance.RoofHeight);
                //添加UI户型中的户型
                switch (SelectedBuildingTypeTag)
                {
                    // A new MyUnit is constructed from each UnitSetup entry, so the prototype
                    // holds its own objects after PostConfirmBuildingPrototype clears UnitSetup.
                    case "宿舍型":
                        foreach (MyUnit unit in UnitSetup)
                        {
                            newBuildingPrototype.Units.Add(new MyUnit(unit));
                        }
                        break;
                    // A fixed layout: eight A1 units of 4.2 by 6.9 and two A2 units of 8.4 by 6.9,
                    // ten in all, every one at MyPlane.Original.
                    case "点式":
                        MyUnit unit1 = new MyUnit(4.2, 6.9, MyPlane.Original, "A1", "");
                        MyUnit unit2 = new MyUnit(8.4, 6.9, MyPlane.Original, "A2", "");
                        for (int i = 0; i < 8; ++i)
                            newBuildingPrototype.Units.Add(new MyUnit(unit1));
                        for (int i = 0; i < 2; ++i)
                            newBuildingPrototype.Units.Add(new MyUnit(unit2));
                        break;
                    // Any other type name leaves Units empty, and the prototype is still stored
                    // with no units.
                    default:
                        break;
                }


                //添加进户型类库
                foreach (MyUnit unit in newBuildingPrototype.Units)
                {
                    // A unit counts as present when length, depth, Tag and SubTag all match
                    // exactly. For the ten units of the second case, this adds at most two
                    // entries, A1 and A2. The object added is the same one held in the prototype's
                    // Units list.
                    bool isin = false;
                    foreach (MyUnit unitInLib in UnitTypeLibrary)
                    {
                        if (unit.Length == unitInLib.Length && unit.Depth == unitInLib.Depth && unit.Tag == unitInLib.Tag && unit.SubTag == unitInLib.SubTag)
                        {
                            isin = true;
                            break;
                        }
                    }
                    if (!isin)
                        UnitTypeLibrary.Add(unit);
                }

                //给户型标签
                int num = BuildingPrototypeLibrary.Count;
                // The tag letter comes from the library size before the add: 0 existing prototypes
                // gives char 65, "A", and 2 gives "C".
                newBuildingPrototype.Tag = System.Convert.ToChar(num + 65).ToString();
                // TypeTag keeps the built-in type name that chose the unit layout above.
                newBuildingPrototype.TypeTag = SelectedBuildingTypeTag;

                //添加进户型类库
                BuildingPrototypeLibrary.Add(newBuildingPrototype);

                //添加户型管理
                AddBuildingPrototypeToTypeManagerExcute = new RelayCommand(() => RhinoService.AddBuildingPrototypeToTypeManagerExcute(newBuildingPrototype));
                AddBuildingPrototypeToTypeManagerExcute.Execute(newBuildingPrototype);
            }
            // Runs after either branch, including the import path.
            PostConfirmBuildingPrototype();
        }
        /// <summary>
        /// The shared finish for add and edit. It refreshes ratio data, then the composition,
        /// through the service. It then empties the unit setup and restores both selections to
        /// their initial values.
        /// </summary>
        public void PostConfirmBuildingPrototype()
        {
            ReadRatioData.Execute(null);
            GetDualableComposition.Execute(null);
            UnitSetup.Clear();
            // The type goes back to its first, non-numeric value, so a later confirm without
            // reselecting does not take the imported branch.
            Instance.SelectedBuildingTypeTag = "";
            Instance.SelectedProtoypeTag = "-1";
        }
        /// <summary>
        /// Forwards the selected prototype index when SelectedProtoypeTag parses as an integer; any
        /// other text skips the call.
        /// </summary>
        public void EditBuildingPrototypeButtonClick()
        {
            //编辑导入的的户型
            if (int.TryParse(Instance.SelectedProtoypeTag, out int selectedIndex))
            {
                EditImportedBuildingPrototypeButtonClickExecute = new RelayCommand(() => RhinoService.EditImportedBuildingPrototypeButtonClick(selectedIndex));
                EditImportedBuildingPrototypeButtonClickExecute.Execute(selectedIndex);
            }
        }
        /// <summary>
        /// The service does the whole edit and receives no arguments from this view model; the form
        /// is then reset as after an add.
        /// </summary>
        private void EditBuildingPrototype()
        {
            //编辑的户型
            EditBuildingPrototypeExcute = new RelayCommand(() => RhinoService.EditBuildingPrototypeExcute());
            EditBuildingPrototypeExcute.Execute(null);

            PostConfirmBuildingPrototype();
        }
        /// <summary>
        /// Checks run in a fixed order and throw at the first failure, so each confirm reports only
        /// one error key. Floor count must be an integer of at least 2, and bottom floors must run
        /// from 0 to that count. Bottom floor height must be 2.5 to 10, and standard and refuge
        /// heights 2.5 to 5. The remaining heights need only be non-negative.
        /// </summary>
        public void PreCheckBuildingType()
        {
            int floorCount;
            if (int.TryParse(FloorCount, out floorCount))
            {
                if (System.Convert.ToInt32(FloorCount) < 2)
                {
                    throw new InvalidOperationException("FloorCountInvalid");
                }
            }
            else
            {
                throw new InvalidOperationException("FloorCountInvalid");
            }
            if (BottomFloorCount < 0 || BottomFloorCount > floorCount)
            {
                throw new InvalidOperationException("BottomFloorCountInvalid");
            }
            if (BottomFloorHeight < 2.5 || BottomFloorHeight > 10)
            {
                throw new InvalidOperationException("BottomFloorHeightInvalid");
            }
            if (StandardFloorHeight < 2.5 || StandardFloorHeight > 5)
            {
                throw new InvalidOperationException("StandardFloorHeightInvalid");
            }
            if (RefugeFloorHeight < 2.5 || RefugeFloorHeight > 5)
            {
                throw new InvalidOperationException("RefugeFloorHeightInvalid");
            }
            if (SiteHeight < 0)
            {
                throw new InvalidOperationException("SiteHeightInvalid");
            }
            if (InOutHeight < 0)
            {
                throw new InvalidOperationException("InOutHeightInvalid");
            }
            if (StiltHeight < 0)
            {
                throw new InvalidOperationException("StiltHeightInvalid");
            }
            if (CoreHeight < 0)
            {
                throw new InvalidOperationException("CoreHeightInvalid");
            }
            if (CraneHeight < 0)
            {
                throw new InvalidOperationException("CraneHeightInvalid");
            }
            if (RoofHeight < 0)
            {
                throw new InvalidOperationException("RoofHeightInvalid");
            }
            // The total height is the bottom floors at their height plus every other floor at the
            // standard height; refuge height does not enter this sum. With 18 floors, 1 bottom
            // floor of 4.5 and standard 3, the total is 4.5 + 17 × 3 = 55.5, which exceeds a limit
            // of 54.
            if (BottomFloorHeight * BottomFloorCount + StandardFloorHeight * (System.Convert.ToInt32(FloorCount) - BottomFloorCount) > MainViewModel.Instance.MaxHeight)
            {
                throw new InvalidOperationException("ExceedMaxHeight");
            }
        }
        /// <summary>
        /// Cancel performs the same reset as PostConfirmBuildingPrototype but without the service
        /// refreshes, so nothing is added or edited.
        /// </summary>
        private void GetBackWithoutSavingExcute()
        {
            UnitSetup.Clear();
            Instance.SelectedBuildingTypeTag = "";
            Instance.SelectedProtoypeTag = "-1";
        }
        #endregion

        #region 属性
        //判断是添加还是修改
        private string tempBuildingTag;
        /// <summary>
        /// Raises PropertyChanged only when the value changes, whereas most setters here raise on
        /// every assignment.
        /// </summary>
        public string TempBuildingTag
        {
            get
            {
                return tempBuildingTag;
            }
            set
            {
                if (tempBuildingTag != value)
                {
                    tempBuildingTag = value;
                    OnPropertyChanged("TempBuildingTag");
                }
            }
        }
        /// <summary>
        /// "add" selects the add path in ConfirmBuildingPrototypeExcute; any other string means
        /// edit.
        /// </summary>
        private string status = "add";
        public string Status
        {
            get { return status; }
            set { status = value; OnPropertyChanged("Status"); }
        }

        //添加与修改户型-形体信息
        private string selectedBuildingTypeTag = "";
        /// <summary>
        /// Holds either a built-in type name or, when it parses as an integer, an imported
        /// prototype index. That parse decides the branch in AddBuildingPrototype and
        /// AddBuildingPrototypeButtonClick.
        /// </summary>
        public string SelectedBuildingTypeTag
        {
            get
            {
                return selectedBuildingTypeTag;
            }
            set
            {
                selectedBuildingTypeTag = value;
                OnPropertyChanged("SelectedBuildingTypeTag");
            }
        }
        private string selectedProtoypeTag = "-1";
        /// <summary>
        /// Read as an integer index by EditBuildingPrototypeButtonClick; "-1" is the value both
        /// reset paths restore.
        /// </summary>
        public string SelectedProtoypeTag
        {
            get
            {
                return selectedProtoypeTag;
            }
            set
            {
                selectedProtoypeTag = value;
                OnPropertyChanged("SelectedProtoypeTag");
            }
        }
        private int bottomFloorCount = 1;
        public int BottomFloorCount
        {
            get { return bottomFloorCount; }
            set
            {
                bottomFloorCount = value;
                OnPropertyChanged("BottomFloorCount");
            }
        }
        private string floorCount = "";
        /// <summary>
        /// Kept as text so the form can hold any entry. The empty default fails
        /// PreCheckBuildingType until a whole number is typed.
        /// </summary>
        public string FloorCount
        {
            get
            {
                return floorCount;
            }
            set
            {
                floorCount = value;
                OnPropertyChanged("FloorCount");
            }
        }
        private string floorRange;
        /// <summary>
        /// Recomputed on every read: the getter calls UpdateFloorRange, which assigns through the
        /// setter. The setter raises PropertyChanged only when the text changes, so repeated reads
        /// with unchanged inputs raise nothing.
        /// </summary>
        public string FloorRange
        {
            get
            {
                UpdateFloorRange();
                return floorRange;
            }
            set 
            {
                if(floorRange != value)
                {
                    floorRange = value;
                    OnPropertyChanged("FloorRange");
                }
            }
        }
        /// <summary>
        /// Formats the estimate as "建议" followed by min~max; for example, (9, 17) becomes "建议9~17".
        /// </summary>
        public void UpdateFloorRange()
        {
            var res = EstimateFloorRange();
            FloorRange = "建议" + res.Item1 + "~" + res.Item2;
        }
        private double siteHeight;
        private double bottomFloorHeight = 4.5;
        /// <summary>
        /// Each of the three floor-height setters refreshes FloorRange after raising its own
        /// change, so the suggested range follows those edits; the other height setters do not.
        /// </summary>
        public double BottomFloorHeight
        {
            get { return bottomFloorHeight; }
            set
            {
                bottomFloorHeight = value;
                OnPropertyChanged("BottomFloorHeight");
                UpdateFloorRange();
            }
        }

        private double standardFloorHeight = 3;
        public double StandardFloorHeight
        {
            get { return standardFloorHeight; }
            set
            {
                standardFloorHeight = value;
                OnPropertyChanged("StandardFloorHeight");
                UpdateFloorRange();
            }
        }

        private double refugeFloorHeight = 3;
        public double RefugeFloorHeight
        {
            get { return refugeFloorHeight; }
            set
            {
                refugeFloorHeight = value;
                OnPropertyChanged("RefugeFloorHeight");
                UpdateFloorRange();
            }
        }
        public double SiteHeight
        {
            get { return siteHeight; }
            set
            {
                siteHeight = value;
                OnPropertyChanged("SiteHeight");
            }
        }
        private double inOutHeight = 0.1;
        public double InOutHeight
        {
            get { return inOutHeight; }
            set
            {
                inOutHeight = value;
                OnPropertyChanged("InOutHeight");
            }
        }
        private double stiltHeight;
        public double StiltHeight
        {
            get { return stiltHeight; }
            set
            {
                stiltHeight = value;
                OnPropertyChanged("StiltHeight");
            }
        }
        private double coreHeight = 5;
        public double CoreHeight
        {
            get { return coreHeight; }
            set
            {
                coreHeight = value;
                OnPropertyChanged("CoreHeight");
            }
        }
        private double craneHeight = 10;
        public double CraneHeight
        {
            get { return craneHeight; }
            set
            {
                craneHeight = value;
                OnPropertyChanged("CraneHeight");
            }
        }
        private double roofHeight = 0.3;
        public double RoofHeight
        {
            get { return roofHeight; }
            set
            {
                roofHeight = value;
                OnPropertyChanged("RoofHeight");
            }
        }
        private bool isPoint = false;
        public bool IsPoint
        {
            get { return isPoint; }
            set
            {
                isPoint = value;
                OnPropertyChanged("IsPoint");
            }
        }
        private ObservableCollection<MyUnit> unitSetup = new();
        /// <summary>
        /// These are the form's working units. The first built-in case copies them into a new
        /// prototype, and both the confirm finish and cancel clear them.
        /// </summary>
        public ObservableCollection<MyUnit> UnitSetup
        {
            get { return unitSetup; }
        }
        private double newUnitWidth;
        public double NewUnitWidth
        {
            get { return newUnitWidth; }
            set
            {
                newUnitWidth = value;
                OnPropertyChanged("NewUnitWidth");
            }
        }
        private double newUnitDepth;
        public double NewUnitDepth
        {
            get { return newUnitDepth; }
            set
            {
                newUnitDepth = value;
                OnPropertyChanged("NewUnitDepth");
            }
        }

        /// <summary>
        /// A stored prototype with a letter Tag, a built-in type name, its heights and its units;
        /// AddBuildingPrototype creates it here.
        /// </summary>
        public class BuildingPrototype
        {
            public string? Tag { get; set; }
            public string? TypeTag { get; set; }
            public HeightData HeightData { get; set; } = new HeightData();
            public List<MyUnit> Units { get; set; } = new List<MyUnit>();
        }
        private ObservableCollection<BuildingPrototype> buildingPrototypeLibrary = new();
        /// <summary>
        /// Get-only, so bindings keep one collection; its Count decides the next letter tag.
        /// </summary>
        public ObservableCollection<BuildingPrototype> BuildingPrototypeLibrary
        {
            get { return buildingPrototypeLibrary; }
        }
        private ObservableCollection<MyUnit> unitTypeLibrary = new();
        /// <summary>
        /// Holds deduplicated unit types gathered from each newly created prototype. Replacing the
        /// whole collection raises a change, while the other libraries are get-only.
        /// </summary>
        public ObservableCollection<MyUnit> UnitTypeLibrary { get { return unitTypeLibrary; } set { unitTypeLibrary = value;OnPropertyChanged("UnitTypeLibrary"); } }
        private ObservableCollection<MyUnit> allUnitsLibrary = new();
        public ObservableCollection<MyUnit> AllUnitsLibaray { get { return allUnitsLibrary; } }
        private ObservableCollection<MyUnit> importedUnitLibrary = new();
        public ObservableCollection<MyUnit> ImportedUnitLibrary { get { return importedUnitLibrary; } }
        #endregion

        #region 事件
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region 自定义方法
        /// <summary>
        /// 根据容积率和限高，估算建议层数的下限和上限
        /// </summary>

        private static (int, int) EstimateFloorRange()
        {
            // Starts from the most floors that fit under the height limit, then picks a lower
            // bound by area-ratio band. The bands are tested in order, and each returns only when
            // max clears its threshold; otherwise control falls through to the later tests.
            double areaRatio = MainViewModel.Instance.AreaRatio;
            double maxH = MainViewModel.Instance.MaxHeight;
            double standardHeight = Instance.StandardFloorHeight;
            double bottomHeight = Instance.BottomFloorHeight;
            // Suggested upper floor count: one bottom floor plus as many standard floors as fit
            // under the height limit, rounded down. With a limit of 54, bottom 4.5 and standard 3,
            // (54-4.5)/3 = 16.5 becomes 16, so max is 17.
            int max = (int)Math.Floor((maxH - bottomHeight) / standardHeight) + 1;
            // For a ratio up to 1, a max of 11 or more is capped at (5, 11), a max of 6 to 10
            // gives (5, max), and 5 or fewer falls through. A ratio in (1, 1.2] works the same way
            // with 6 and 12.
            if (areaRatio <= 1)
            {
                if (max >= 11) return (5, 11);
                else if (max < 11 && max > 5) return (5, max);
            }
            if (areaRatio > 1 && areaRatio <= 1.2)
            {
                if (max >= 12) return (6, 12);
                else if (max < 12 && max > 6) return (6, max);
            }
            // From ratio 1.2 up, the upper bound is max itself and only the lower bound grows: 9,
            // 10, 12, then 15 above 2.5. With ratio 1.5 and max 17, the result is (9, 17).
            if (areaRatio > 1.2 && areaRatio <= 1.7)
            {
                if (max > 9) return (9, max);
            }
            if (areaRatio > 1.7 && areaRatio <= 2)
            {
                if (max > 10) return (10, max);
            }
            if (areaRatio > 2 && areaRatio <= 2.5)
            {
                if (max > 12) return (12, max);
            }
            else
            {
                // Reached by any ratio outside (2, 2.5], including lower ratios that fell through
                // above. Ratio 3 with max 17 gives (15, 17).
                if (max > 15) return (15, max);
            }
            // When no band applies, both bounds are max; ratio 1.5 with max 8 gives (8, 8).
            return (max, max);
        }
        #endregion
    }
}
