/*
 * Backs the statistics tables and the single-building editor panel. The constructor publishes
 * itself as the static Instance and wires the apply command to the given Rhino service. LoadData
 * rebuilds two display collections from MainViewModel.Instance.OutputData and turns each number
 * into text. Two visibility strings switch between the statistics panel and the editor panel, and
 * IsInBuildingEditing sets one to "Visible" and the other to "Collapsed". Editing cannot be turned
 * on while MainViewModel shows annotations, the detail plan or sunshine colors. Each editor field
 * raises PropertyChanged on every set.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.Geometry;
using CommunityToolkit.Mvvm.Input;

namespace ViewModel
{
    public class OutputViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently created instance.
        /// </summary>
        public static OutputViewModel Instance { get; set; }

        private ObservableCollection<BuildingData> buildingDataList = new ObservableCollection<BuildingData>();

        private ObservableCollection<UnitData> unitDataList = new ObservableCollection<UnitData>();
        public OutputViewModel(IRhinoService rhinoService)
        {
            Instance = this;
            // The lambda keeps the service passed in; the command has no can-execute test, so it
            // stays enabled.
            ApplyBuildingEditorCommand = new RelayCommand(
                () => rhinoService.ApplyCurrentBuildingEditor()
            );
        }

        /// <summary>
        /// Get-only, so bound views keep the same collection; LoadData clears and refills it in
        /// place.
        /// </summary>
        public ObservableCollection<BuildingData> BuildingDataList { get { return buildingDataList; } }

        public ObservableCollection<UnitData> UnitDataList { get { return unitDataList; } }

        public void LoadData() // 该方法用于拼接统计表格内容
        {
            // Clearing first keeps repeated calls from adding duplicate rows.
            BuildingDataList.Clear();
            UnitDataList.Clear();
            foreach (var item in MainViewModel.Instance.OutputData.BuildingDatas)
            {
                // Total area is computed here; for example an area of 1200.5 with BuildingNumber 3
                // gives "3601.50". BuildingNumber is a double printed with default formatting, so
                // 3 shows as "3".
                BuildingDataList.Add(new BuildingData { BuildingName = item.Tag, TotalArea = (item.BuildingArea * item.BuildingNumber).ToString("F2"), BuildingArea = item.BuildingArea.ToString("F2"), LevelNum = item.FloorCount.ToString(), BuildingNum = item.BuildingNumber.ToString(), UnitNum = item.UnitNumber.ToString() });
            }
            foreach (var item in MainViewModel.Instance.OutputData.UnitDatas)
            {
                // Unlike the building rows, the total area is taken from ThisTypeSumArea as stored
                // and is not multiplied here.
                UnitDataList.Add(new UnitData { UnitName = item.NameTag, TotalArea = (item.ThisTypeSumArea).ToString("F2"), UnitArea = item.UnitArea.ToString("F2"), UnitNum = item.UnitNumber.ToString(), UnitAreaRatio = item.UnitAreaRatio.ToString("F2"), UnitNumRatio = item.UnitNumRatio.ToString("F2") });
            }
        }

        /// <summary>
        /// One table row, with every value already formatted as text.
        /// </summary>
        public class BuildingData
        {
            public string BuildingName { get; set; }
            public string TotalArea { get; set; }
            public string BuildingArea { get; set; }
            public string LevelNum { get; set; }
            public string BuildingNum { get; set; }
            public string UnitNum { get; set; }
        }

        public class UnitData
        {
            public string UnitName { get; set; }
            public string TotalArea { get; set; }
            public string UnitArea { get; set; }
            public string UnitNum { get; set; }
            public string UnitNumRatio { get; set; }
            public string UnitAreaRatio { get; set; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // 控制面板显示隐藏的处理
        private enum PanelVisibility
        {
            Visible,
            Collapsed
        }

        /// <summary>
        /// The enum names give the text "Visible" and "Collapsed"; the editor starts hidden and the
        /// statistics start shown.
        /// </summary>
        private string buildingEditPanelVisibility = PanelVisibility.Collapsed.ToString();
        private string globalStatisticsPanelVisibility = PanelVisibility.Visible.ToString();

        public string BuildingEditPanelVisibility
        {
            get => buildingEditPanelVisibility;
            set
            {
                buildingEditPanelVisibility = value;
                OnPropertyChanged(nameof(BuildingEditPanelVisibility));
            }
        }

        public string GlobalStatisticsPanelVisibility
        {
            get => globalStatisticsPanelVisibility;
            set
            {
                globalStatisticsPanelVisibility = value;
                OnPropertyChanged(nameof(GlobalStatisticsPanelVisibility));
            }
        }

        // 处理单栋面板打开的逻辑
        private bool isInBuildingEditing;
        private string buildingPrototypeTag;
        private int bottomFloorCount;   // 表示该楼型低区的层数
        private int floorCount; // 表示首层到结构顶层总层数，除去屋顶特殊层、底部地下层
        private double bottomFloorHeight;   // 表示该楼型低区的层高
        private double standardFloorHeight; // 表示该楼型标准层的层高
        private double refugeFloorHeight; // 表示该楼型避难层的层高
        private string buildingRotateAngle; // 表示该楼型的旋转角度
        private bool applyToAll;  // 表示是否应用到所有

        public bool IsInBuildingEditing
        {
            get => isInBuildingEditing;
            set
            {
                // While any of the three display modes is on, every value is stored as false, so a
                // request to start editing is turned down.
                if (!MainViewModel.Instance.ShowAnnotation && !MainViewModel.Instance.ShowDetailPlan && !MainViewModel.Instance.ShowSunshineColor) isInBuildingEditing = value;
                else isInBuildingEditing = false;
                // IsInBuildingEditing raises no event of its own; views learn of the change
                // through the two visibility properties.
                if (isInBuildingEditing)
                {
                    BuildingEditPanelVisibility = PanelVisibility.Visible.ToString();
                    GlobalStatisticsPanelVisibility = PanelVisibility.Collapsed.ToString();
                }
                else
                {
                    BuildingEditPanelVisibility = PanelVisibility.Collapsed.ToString();
                    GlobalStatisticsPanelVisibility = PanelVisibility.Visible.ToString();
                }
            }
        }
        public string BuildingTag
        {
            get => buildingPrototypeTag;
            set
            {
                buildingPrototypeTag = value;
                OnPropertyChanged(nameof(BuildingTag));
            }
        }
        public int BottomFloorCount
        {
            get => bottomFloorCount;
            set
            {
                bottomFloorCount = value;
                OnPropertyChanged(nameof(BottomFloorCount));
            }
        }
        public int FloorCount
        {
            get => floorCount;
            set
            {
                floorCount = value;
                OnPropertyChanged(nameof(FloorCount));
            }
        }
        public double BottomFloorHeight
        {
            get => bottomFloorHeight;
            set
            {
                bottomFloorHeight = value;
                OnPropertyChanged(nameof(BottomFloorHeight));
            }
        }
        public double StandardFloorHeight {
            get => standardFloorHeight;
            set
            {
                standardFloorHeight = value;
                OnPropertyChanged(nameof(StandardFloorHeight));
            }
        }
        public double RefugeFloorHeight
        {
            get => refugeFloorHeight;
            set
            {
                refugeFloorHeight = value;
                OnPropertyChanged(nameof(RefugeFloorHeight));
            }
        }
        public string BuildingRotateAngle
        {
            get => buildingRotateAngle;
            set
            {
                buildingRotateAngle = value;
                OnPropertyChanged(nameof(BuildingRotateAngle));
            }
        }

        /// <summary>
        /// A plain property with no change event; it starts at 0.
        /// </summary>
        public double PreviousAngle { get; set; } = 0;

        public bool ApplyToAll {
            get => applyToAll;
            set
            {
                applyToAll = value;
                OnPropertyChanged(nameof(ApplyToAll));
            }
        }

        /// <summary>
        /// Assigned once, in the constructor.
        /// </summary>
        public ICommand ApplyBuildingEditorCommand { get; }
    }
}
