/*
 * Holds the results of one scheme: site, building and coverage areas and ratios, a score that
 * starts at 0.6, building and unit lists, a selection flag and two chart images.
 * OutputViewModel.LoadData reads the two lists from MainViewModel.Instance.OutputData to fill its
 * tables. Setting either Bitmap also builds the matching BitmapImage through
 * MainViewModel.Bitmap2BitmapImage, as JPEG for the pie chart and PNG for the option chart, so a
 * view can bind to the image while code works with the Bitmap. Plain auto-properties such as
 * SiteArea and Score raise no change event.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace ViewModel.Output
{
    public class OutputData : INotifyPropertyChanged
    {
        private string areaRatioStr;
        private double areaRatio;
        private bool isSelected;

        //用于存放物理饼状图
        private Bitmap pieChartBitmap;
        private BitmapImage pieChartImage;

        //用于存放方案对比选项图
        private Bitmap optionBitmap;
        private BitmapImage optionImage;               

        public int Tag { get; set; }
        public string Title { get; set; }
        public double SiteArea { get; set; }
        public double Score { get; set; } = 0.6;     // 转化得分
        public double SumBuildingArea { get; set; }  // 建筑的总面积 = 建筑面积*建筑数量
        public List<BuildingStatics> BuildingDatas { get; set; } = new List<BuildingStatics>();
        public List<UnitStatics> UnitDatas { get; set; } = new List<UnitStatics>();
        public string AreaRatioStr {
            get { return areaRatioStr; }
            set
            {
                // Raises the event only when the text actually changes.
                if (areaRatioStr != value)
                {
                    areaRatioStr = value;
                    OnPropertyChanged(nameof(AreaRatioStr));
                }
            }
        }
        public double AreaRatio
        {
            get { return areaRatio; }
            set
            {
                if (areaRatio != value)
                {
                    areaRatio = value;
                }
                // Runs on every set, even with an unchanged value; for example 1.5 becomes "1.50".
                // AreaRatio raises no event of its own, so only AreaRatioStr notifies views.
                AreaRatioStr = areaRatio.ToString("F2");
            }
        }
        public double CoverageArea { get; set; }
        public double CoverageRatio { get; set; }
        public int BuildingNumTotal { get; set; }
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Notifies on every set, whether the value changed or not.
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public Bitmap PieChartBitmap
        {
            get => pieChartBitmap;
            set
            {
                pieChartBitmap = value;
                // 当 PieChartBitmap 设置时，也更新 PieChartImage
                PieChartImage = MainViewModel.Bitmap2BitmapImage(pieChartBitmap, "jpeg");
                OnPropertyChanged(nameof(PieChartBitmap));
            }
        }

        public BitmapImage PieChartImage
        {
            get => pieChartImage;
            set
            {
                pieChartImage = value;
                OnPropertyChanged(nameof(PieChartImage));
            }
        }

        public Bitmap OptionBitmap
        {
            get => optionBitmap;
            set
            {
                optionBitmap = value;
                // 设置额外设置的属性值
                OptionImage = MainViewModel.Bitmap2BitmapImage(optionBitmap, "png");
                OnPropertyChanged(nameof(OptionBitmap));
            }
        }

        public BitmapImage OptionImage
        {
            get => optionImage;
            set
            {
                optionImage = value;
                OnPropertyChanged(nameof(OptionImage));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
