/*
 * Holds two bindable lists of formatted table rows, one per building and one per unit type, and
 * fills them from MainViewModel.Instance.CalculateData each time LoadGridData runs. The
 * constructor registers the newest instance in a static property so other code can reach it. The
 * rows hold only strings, so all number formatting happens in LoadGridData. The rows keep no link
 * back to their source data.
 */
using System.Collections.ObjectModel;

namespace ViewModel
{
    public class CalculateViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private ObservableCollection<BuildingData> buildingDataList = new ObservableCollection<BuildingData>();
        private ObservableCollection<UnitData> unitDataList = new ObservableCollection<UnitData>();
        /// <summary>
        /// Each constructor call overwrites this, so it refers to the most recently created view
        /// model and is null until one is built.
        /// </summary>
        public static CalculateViewModel Instance { get; set; }

        public CalculateViewModel() 
        {
            Instance = this;
        }

        public ObservableCollection<BuildingData> BuildingDataList
        {
            get { return buildingDataList; }
        }

        public ObservableCollection<UnitData> UnitDataList
        {
            get { return unitDataList; }
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        public void LoadGridData()
        {
            // Clearing first means a repeated call replaces the rows instead of appending
            // duplicates; each ObservableCollection raises its own change events for bound views.
            BuildingDataList.Clear();
            UnitDataList.Clear();

            // MainViewModel.Instance and its CalculateData must already exist here; the loop reads
            // them directly.
            foreach(var data in MainViewModel.Instance.CalculateData.BuildingDatas)
            {
                // TotalArea is computed here as BuildingArea times BuildingNumber, e.g. 120.5 × 3
                // gives "361.50", because "F2" always prints two decimals.
                BuildingDataList.Add(new BuildingData
                {
                    BuildingName = data.Tag,
                    TotalArea = (data.BuildingArea * data.BuildingNumber).ToString("F2"),
                    BuildingArea = data.BuildingArea.ToString("F2"),
                    LevelNum = data.FloorCount.ToString(),
                    BuildingNum = data.BuildingNumber.ToString(),
                    UnitNum = data.UnitNumber.ToString()
                });
            }

            // Unit rows compute nothing: the total area and both ratios come precomputed from the
            // source and are only formatted to two decimals.
            foreach(var data in MainViewModel.Instance.CalculateData.UnitDatas)
            {
                UnitDataList.Add(new UnitData
                {
                    UnitName = data.NameTag,
                    TotalArea = data.ThisTypeSumArea.ToString("F2"),
                    UnitArea = data.UnitArea.ToString("F2"),
                    UnitNum = data.UnitNumber.ToString(),
                    UnitAreaRatio = data.UnitAreaRatio.ToString("F2"),
                    UnitNumRatio = data.UnitNumRatio.ToString("F2")
                });
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Display row for one building; every value is already a formatted string.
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

        /// <summary>
        /// Display row for one unit type; ratios and areas are strings with two decimals.
        /// </summary>
        public class UnitData
        {
            public string UnitName { get; set; }
            public string TotalArea { get; set; }
            public string UnitArea { get; set; }
            public string UnitNum { get; set; }
            public string UnitNumRatio { get; set; }
            public string UnitAreaRatio { get; set; }
        }
    }
}
