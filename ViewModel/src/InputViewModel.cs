/*
 * Holds the input form's floor and height figures, its default height rows and its building types.
 * It turns per-unit areas into a single-level area for each building type. Its one command asks
 * the Rhino service to calculate height from MainViewModel.Instance, which is read when the
 * command runs. Each constructor call sets Instance.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace ViewModel
{
    public class InputViewModel : INotifyPropertyChanged
    {
        // The service that this view model uses to interact with the Rhino environment.
        private IRhinoService RhinoService;
        private IRhinoService WpfService;

        public static InputViewModel? Instance { get; set; }

        public InputViewModel(IRhinoService rhinoService, IRhinoService wpfService)
        {
            Instance = this;

            RhinoService = rhinoService;

            WpfService = wpfService;

            // Uses the constructor parameter directly, which is the same object stored in
            // RhinoService.
            CalculateHeightCommand = new RelayCommand(() => rhinoService.CalculateHeight(MainViewModel.Instance));
        }
        public ICommand CalculateHeightCommand { get; }

        #region 属性
        private int floorCount;
        public int FloorCount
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

        private int refugeFloorCount;
        public int RefugeFloorCount
        {
            get
            {
                return refugeFloorCount;
            }
            set
            {
                refugeFloorCount = value;
                OnPropertyChanged("RefugeFloorCount");
            }
        }
        private double archHeight;
        public double ArchHeight
        {
            get
            {
                return archHeight;
            }
            set
            {
                archHeight = value;
                OnPropertyChanged("ArchHeight");
            }
        }

        /// <summary>
        /// A row type that stores every value as text, unlike the numeric fields of EditViewModel.
        /// </summary>
        public class HeightData
        {
            public string? BottomFloorCount { get; set; }
            public string? BottomFloorHeight { get; set; }
            public string? StandardFloorHeight { get; set; }
            public string? RefugeFloorHeight { get; set; }
            public string? SiteHeight { get; set; }
            public string? InOutHeight { get; set; }
            public string? StiltHeight { get; set; }
            public string? CoreHeight { get; set; }
            public string? CraneHeight { get; set; }
            public string? RoofHeight { get; set; }
        }
        /// <summary>
        /// The list starts with one default row: a single bottom floor of 4.5, standard and refuge
        /// heights of 3.0, and zero site and stilt heights.
        /// </summary>
        private ObservableCollection<HeightData> heightDataList = new ObservableCollection<HeightData>()
        {
            new HeightData(){BottomFloorCount = "1", BottomFloorHeight = "4.5", StandardFloorHeight = "3.0", RefugeFloorHeight= "3.0", SiteHeight = "0",InOutHeight = "0.3",StiltHeight = "0",CoreHeight = "5",CraneHeight = "10",RoofHeight = "0.3"}
        };
        public ObservableCollection<HeightData> HeightDataList
        {
            get { return heightDataList; }
            set
            {
                heightDataList = value;
                OnPropertyChanged("HeightDataList");
            }
        }
        private double currentArea = 90;
        public double CurrentArea
        {
            get { return currentArea; }
            set
            {
                currentArea = value;
                OnPropertyChanged("CurrentArea");
            }
        }
        /// <summary>
        /// UnitNums holds one count per UnitAreas entry, in the same order; CalArea writes
        /// SingleLevelArea.
        /// </summary>
        public class BuildingType
        {
            public string? Tag { get; set; }
            public List<int> UnitNums { get; set; }
            public int LevelMin { get; set; }
            public int LevelMax { get; set; }
            public double SingleLevelArea { get; set; }
        }
        private ObservableCollection<double> unitAreas = new();
        public ObservableCollection<double> UnitAreas
        {
            get { return unitAreas; }
            set
            {
                unitAreas = value;
                OnPropertyChanged("UnitAreas");
            }
        }
        private ObservableCollection<BuildingType> buildingTypeList = new();
        public ObservableCollection<BuildingType> BuildingTypeList
        {
            get { return buildingTypeList; }
            set
            {
                buildingTypeList = value;
                OnPropertyChanged("BuildingTypeList");
            }
        }
        #endregion


        #region 函数
        /// <summary>
        /// For each building type, this sums area × count over the unit areas; areas 90 and 120
        /// with counts 2 and 1 give 300. Each UnitNums needs at least as many entries as UnitAreas,
        /// or indexing throws ArgumentOutOfRangeException. Extra counts are ignored, and an empty
        /// UnitAreas yields 0.
        /// </summary>
        public void CalArea()
        {
            foreach(BuildingType building  in buildingTypeList)
            {
                double area = 0;
                for (int j = 0; j < unitAreas.Count; j++)
                {
                    area += UnitAreas[j] * building.UnitNums[j];
                }
                building.SingleLevelArea = area;
            }
        }
        #endregion


        #region 事件
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
