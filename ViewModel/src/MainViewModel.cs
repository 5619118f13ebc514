/*
 * Holds the planning inputs, display flags and image lists that the WPF window binds to, and turns
 * each button into a call on one of two IRhinoService instances. The constructor builds the child
 * view models, wires every command, loads the province and city lists from a JSON file, and
 * subscribes handlers that convert each added System.Drawing bitmap into a WPF BitmapImage.
 * Several setters do more than store a value: AreaRatio and MaxHeight refresh the floor range,
 * SelectedProvince reselects a city and runs the suggestion command, the two index properties ask
 * the service to redraw, and the three Show toggles execute their commands. Reset restores
 * defaults by writing backing fields directly, so those setter side effects are skipped. The
 * static Instance points at the most recently constructed object.
 */
using CommunityToolkit.Mvvm.Input;
using MyToolkit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Bitmap = System.Drawing.Bitmap;
using System.Windows.Media.Imaging;
using ViewModel.UserInfo;
using System.ComponentModel;
using ViewModel.Output;
using System.Collections.Specialized;
using System.Windows;

namespace ViewModel
{
    /// <summary>
    /// 核心方法
    /// 当触发界面按钮时，通过RhinoService指挥RhinoMethodProject的方法执行功能。
    /// 在一个MethodProject里可以执行一连串多个相互联系的方法，具体来讲就是一个MethodProject对应AutoSitePlan里的一个工作阶段。
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// First constructor argument; it backs every command except login and apply, and the
        /// CurrentCalIndex, CurrentDesignIndex and CheckUnit members also call it directly.
        /// </summary>
        private readonly IRhinoService _RhinoService;
        /// <summary>
        /// Second constructor argument; it backs only the login and apply commands, and Reset also
        /// passes it to the replacement child view models.
        /// </summary>
        private readonly IRhinoService _WpfRhinoService;
        /// <summary>
        /// Assigned in the constructor, so a second construction replaces the reference that other
        /// code reads.
        /// </summary>
        public static MainViewModel Instance { get; private set; }
        #region 对象模型
        public GlobalSetting GSetting { get; }
        public LoginInfo LoginInfoViewModel { get; }
        public RegisterInfo RegisterInfoViewModel { get; }
        public ProjectViewModel ProjectViewModel { get; }
        public CurrentProjectInfo ProjectInfo { get; }
        /// <summary>
        /// The four child view models are settable and nullable; Reset swaps in new instances
        /// without a separate notice and relies on its final notice for all properties.
        /// </summary>
        public InputViewModel? InputViewModel { get; set; }
        public EditViewModel? EditViewModel { get; set; }
        public CalculateViewModel? CalculateViewModel { get; set; }
        public OutputViewModel? OutputViewModel { get; set; }
        /// <summary>
        /// CheckUnit reports a non-metre document by writing an error key into this object's Error
        /// property.
        /// </summary>
        public PubSub PubSub { get; }
        /// <summary>
        /// 根据输入地区名称在网上搜索相应指标，比如搜索成都市法定图则
        /// </summary>
        public ICommand UpdateDataWithLocationCommand { get; set; }
        /// <summary>
        /// 根据详规指标建议，当传入参数时更新楼型建议，否则初始化楼型建议
        /// </summary>
        public ICommand UpdateSelectedBuildingPrototypeSuggestionCommand { get; set; }
        /// <summary>
        /// 提取现有楼型
        /// 提取单体楼型模块编辑块中的变量，填入到输入窗口中
        /// </summary>
        public ICommand RetrieveDataCommand { get; }
        /// <summary>
        /// 提取红线(有用重写是为了减少运行时间，用到这里的ObjectId)
        /// </summary>
        public ICommand GetRedLineCommand { get; }
        /// <summary>
        /// 提取多类型退界(没用，纯粹是输入约束条件，首先要求退界数量与用地条件相符，其次要求最终生成需要的约束条件)
        /// </summary>
        public ICommand GetMultiSetbackCommand { get; }
        /// <summary>
        /// 提取高层退界(没用，等详规退界对接上，用全局参数表示即可，不用像其它的需要存储一个类)
        /// </summary>
        public ICommand GetHighriseSetbackCommand { get; }
        /// <summary>
        /// 提取障碍物
        /// </summary>
        public ICommand GetObstacleCommand { get; }
        /// <summary>
        /// 提取住宅楼（优化过）
        /// </summary>
        public ICommand GetResiBuildingCommand { get; }
        /// <summary>
        /// 提取其他建筑物（没用，只有高度差的约束条件，考虑手动显示即可）
        /// </summary>
        public ICommand GetOtherBuildingCommand { get; }
        /// <summary>
        /// 展示当前计算数据
        /// </summary>
        public ICommand ShowCurrentCalDataCommand { get; }
        /// <summary>
        /// 执行计算
        /// </summary>
        public ICommand StartCalculationCommand { get; }
        /// <summary>
        /// 生模 关键！牵扯到对接Web
        /// </summary>
        public ICommand StartGenerationCommand { get; }
        /// <summary>
        /// 输出模块
        /// 展示选中的方案
        /// </summary>
        public ICommand ShowCurrentDesignOptionCommand { get; }
        /// <summary>
        /// 展示日照分析彩版
        /// </summary>
        public ICommand ShowSunshineColoredLandCommand { get; }
        /// <summary>
        /// 展示图例
        /// </summary>
        public ICommand ShowAnnotationCommand { get; }
        /// <summary>
        /// 展示详图
        /// </summary>
        public ICommand ShowDetailPlanCommand { get; }
        /// <summary>
        /// 烘焙当前选中的方案
        /// </summary>
        public ICommand BakeCurrentDesignOptionCommand { get; }
        /// <summary>
        /// 烘焙所有该单体楼型的规划图导出CAD
        /// </summary>
        public ICommand BakeBuildingProfileToCADCommand { get; }
        /// <summary>
        /// 返回不保存结果
        /// </summary>
        public ICommand ReturnWithoutSavingCommand { get; }
        /// <summary>
        /// 保存设计选项，返回主窗口开始下一次计算
        /// </summary>
        public ICommand SaveAndReturnCommand { get; }
        /// <summary>
        /// 删除当次选择的计算数据，清空本次计算的全部模型数据并结束当前计算
        /// </summary>
        public ICommand ClearCalculationAndRestartCommand { get; }
        /// <summary>
        /// 删除之前保存的设计数据，重头开始
        /// </summary>
        public ICommand ClearAndRestartCommand { get; }
        /// <summary>
        /// 展示当前方案对应的指标数据
        /// </summary>
        public ICommand ShowCurrentOptionDataCommand { get; }
        /// <summary>
        /// Both user commands go to the second service, unlike every other command in this class.
        /// </summary>
        public ICommand UserLoginCommand { get; }
        public ICommand UserApplyCommand { get; }
        /// <summary>
        /// 导入单体楼型
        /// </summary>
        public ICommand ImportBuildingCommand { get; }
        /// <summary>
        /// 删除当前选择的单体楼型
        /// 从当前软件删除所有这个楼型，单体楼型模块文件夹删除对应文件，BuildingPrototype表格重新写入
        /// </summary>
        public ICommand DeleteBuildingPrototypeCommand { get; }
        /// <summary>
        /// 清除添加的单体楼型
        /// </summary>
        public ICommand ClearBuildingPrototypeCommand { get; }
        #endregion

        /// <summary>
        /// The visibility fields hold Visibility member names as text ("Visible", "Collapsed",
        /// "Hidden"), which the binding converts when the window reads them.
        /// </summary>
        private string blankMenuVisibility = "Visible";
        private string menuVisibility = "Collapsed";
        private string mainWindowTitle;
        private int tabControlSelectedIndex = 0;
        /// <summary>
        /// Changing this through its property also switches ModeItemVisibility between "Visible"
        /// and "Hidden".
        /// </summary>
        private bool isBTypePrepared = true;//B型段是否已经存在模板
        #region 红线、退界、障碍物的显示和校验
        /// <summary>
        /// 是否显示无效校验信息
        /// </summary>
        private string redLineValidCheck = "Hidden";
        /// <summary>
        /// Each of these validation flags starts at "Hidden", and Reset writes them back to
        /// "Hidden".
        /// </summary>
        private string multiSetbackValidCheck = "Hidden";
        private string highriseSetbackValidCheck = "Hidden";
        private string obstacleValidCheck = "Hidden";
        private string resiBuildingValidCheck = "Hidden";
        private string otherBuildingValidCheck = "Hidden";

        /// <summary>
        /// Acceptable values: [0.5, 2.8]
        /// </summary>
        private double areaRatio = 2.0;
        /// <summary>
        /// Acceptable values: [0.1, 0.5]
        /// </summary>
        private double coverageRatio = 0.3;
        /// <summary>
        /// Acceptable values: [15000, 65000]
        /// </summary>
        private double siteArea = 40000;
        private double otherBuildingArea = 1000;//其它建筑物面积
        /// <summary>
        /// Default height limit; setting it through MaxHeight also refreshes the floor range on the
        /// edit view model.
        /// </summary>
        private double maxHeight = 60;
        #endregion
        /// <summary>
        /// Plain flag; Reset puts it back to false.
        /// </summary>
        private bool isHeightControl = false;
        /// <summary>
        /// Filled once in the constructor from the distinct province names in the JSON city data.
        /// </summary>
        private List<string> provinces;
        /// <summary>
        /// Rebuilt by UpdateCities each time the province changes; it only ever holds cities whose
        /// province matches the selected one.
        /// </summary>
        private List<Location> cities;
        /// <summary>
        /// Set to true whenever a non-null city is selected; nothing in this class sets it back to
        /// false.
        /// </summary>
        private bool cityChangeFlag;

        #region 住宅选型
        /// <summary>
        /// 0 means single-type unit ratios and shows the unit choice; any other value hides it (see
        /// SelectedMode).
        /// </summary>
        private int selectedMode = 0;//单选的选项
        private int selectedUnit = 0;
        /// <summary>
        /// Initial province; the constructor's first UpdateCities filters by this value, and Reset
        /// leaves it unchanged.
        /// </summary>
        private string selectedProvince = "上海市";
        private string modeItemVisibility = "Visible";
        private string unitItemVisibility = "Visible";
        /// <summary>
        /// Reset clears these three collections in place, so bound lists keep the same instances
        /// and only lose their items.
        /// </summary>
        private ObservableCollection<Unit> unitRatioList1 = new ObservableCollection<Unit>();
        private ObservableCollection<Unit> unitRatioList2 = new ObservableCollection<Unit>();
        private ObservableCollection<Building> buildingRatioList = new ObservableCollection<Building>();
        #endregion

        #region 关联编辑
        /// <summary>
        /// 小于此面积的楼型会配建更多
        /// 默认值100平方米
        /// </summary>
        private double smLimit = 100;
        /// <summary>
        /// 小面积比例内缩
        /// 默认值0.8(90%-10%)
        /// Acceptable values: [0.7, 1.0]
        /// </summary>
        private double smRatio = 0.8;
        /// <summary>
        /// Plain flag; Reset sets it back to false.
        /// </summary>
        private bool useDualComposition = false;
        /// <summary>
        /// Reset clears its items in place and does not replace the instance.
        /// </summary>
        private ObservableCollection<Connector> connectorList = new ObservableCollection<Connector>();
        #endregion

        #region 单体楼型模块
        /// <summary>
        /// 用于WPF渲染
        /// </summary>
        private ObservableCollection<Bitmap> buildingPrototypePreviewBitmaps = new ObservableCollection<Bitmap>();
        /// <summary>
        /// 楼型库典型的单体楼型
        /// </summary>
        private ObservableCollection<BitmapImage> bPrototypePreviewBitmapImages = new ObservableCollection<BitmapImage>();
        /// <summary>
        /// 设计选项中将要使用的单体楼型
        /// </summary>
        private ObservableCollection<BitmapImage> bPrototypeSelectedBitmapImages = new ObservableCollection<BitmapImage>();
        #endregion
        #region 选项跳转
        /// <summary>
        /// Default title for the first calculation option; Reset writes this same text back.
        /// </summary>
        private string currentCalTitle = "方案 1";
        /// <summary>
        /// Index into the calculation options; writing it through CurrentCalIndex triggers a
        /// service redraw, but Reset writes the field and skips that call.
        /// </summary>
        private int currentCalIndex = 0;
        /// <summary>
        /// Current calculation option; null after Reset.
        /// </summary>
        private CalculateData? calculateData;
        /// <summary>
        /// All calculation options of the current round; Reset empties it in place.
        /// </summary>
        private ObservableCollection<CalculateData> calculateDatas = new ObservableCollection<CalculateData>();
        #endregion
        #region 方案跳转
        /// <summary>
        /// Same pattern as currentCalIndex, but it drives ShowCurrentOptionData.
        /// </summary>
        private int currentDesignIndex = 0;
        /// <summary>
        /// 从模型中烘焙出来的方案缩略图
        /// </summary>
        private ObservableCollection<Bitmap> monoBitmaps = new ObservableCollection<Bitmap>();//full image list
        /// <summary>
        /// The colour list pairs with colorBitmapImages, just as the mono list pairs with
        /// monoBitmapImages; each image list is only appended to by its bitmap list's change
        /// handler.
        /// </summary>
        private ObservableCollection<Bitmap> colorBitmaps = new ObservableCollection<Bitmap>();
        /// <summary>
        /// 转换Bitmap的ImageList绑定方案缩略图
        /// </summary>
        private ObservableCollection<BitmapImage> monoBitmapImages = new ObservableCollection<BitmapImage>();//flipping model
        /// <summary>
        /// Reset clears this list itself, because clearing the bitmap list adds nothing here and
        /// removes nothing.
        /// </summary>
        private ObservableCollection<BitmapImage> colorBitmapImages = new ObservableCollection<BitmapImage>();
        #endregion
        #region 输出结果
        /// <summary>
        /// Through their properties these toggles execute a display command on each change; Reset
        /// writes false to the fields so no command runs.
        /// </summary>
        private bool showSunshineColor = false;
        private bool showAnnotation = false;
        private bool showDetailPlan = false;
        /// <summary>
        /// 之前的方案计算结果
        /// </summary>
        private OutputData? previousOutputData;
        /// <summary>
        /// Current output option; set to null by Reset, whereas previousOutputData is kept.
        /// </summary>
        private OutputData? outputData;
        /// <summary>
        /// Reset empties this list in place.
        /// </summary>
        private ObservableCollection<OutputData> outputDatas = new ObservableCollection<OutputData>();
        /// <summary>
        /// Default sunshine graph height; Reset does not restore it.
        /// </summary>
        private double sunshineGraphHeight = 0.2;
        #endregion

        /// <summary>
        /// 初始化定位获取设计指标传入数值，调用旧版计算
        /// </summary>
        public MainViewModel(IRhinoService rhinoService, IRhinoService wpfRhinoService)
        {
            // Set before any child view model is built or any command is wired.
            Instance = this;
            _RhinoService = rhinoService;
            _WpfRhinoService = wpfRhinoService;
            
            GSetting = new GlobalSetting();
            LoginInfoViewModel = new LoginInfo();
            RegisterInfoViewModel = new RegisterInfo();
            ProjectInfo = new CurrentProjectInfo();
            // Created only here; Reset keeps this instance.
            ProjectViewModel = new ProjectViewModel(rhinoService, wpfRhinoService);
            // AreaRatio and MaxHeight do not use this property; they reach the edit view model
            // through its own static Instance.
            EditViewModel = new EditViewModel(rhinoService, wpfRhinoService);
            InputViewModel = new InputViewModel(rhinoService, wpfRhinoService);
            OutputViewModel = new OutputViewModel(rhinoService);
            CalculateViewModel = new CalculateViewModel();
            PubSub = new PubSub();
            
            #region 初始化wpf命令绑定方法
            // Each lambda captures the constructor parameter and takes no argument, so the toolkit
            // RelayCommand ignores any parameter passed to Execute. With no predicate supplied,
            // CanExecute always returns true.
            UpdateDataWithLocationCommand = new RelayCommand(() => rhinoService.UpdateDataWithLocation());
            RetrieveDataCommand = new RelayCommand(() => rhinoService.RetrieveData(this));
            // This command must exist before the city list is built, because UpdateCities sets
            // SelectedCity, whose setter executes it; if the city block ran first, that call would
            // hit a null command.
            UpdateSelectedBuildingPrototypeSuggestionCommand = new RelayCommand(() => rhinoService.UpdateSelectedBuildingPrototypeSuggestion());
            GetRedLineCommand = new RelayCommand(() => rhinoService.GetRedLine());
            GetMultiSetbackCommand = new RelayCommand(() => rhinoService.GetMultiSetback());
            GetHighriseSetbackCommand = new RelayCommand(() => rhinoService.GetHighriseSetback());
            GetObstacleCommand = new RelayCommand(() => rhinoService.GetObstacle());
            GetResiBuildingCommand = new RelayCommand(() => rhinoService.GetResiBuilding());
            GetOtherBuildingCommand = new RelayCommand(() => rhinoService.GetOtherBuilding());
            // Commands that pass this let the service read and write this object's indexes,
            // collections and output data.
            StartCalculationCommand = new RelayCommand(() => rhinoService.StartCalculation(this));
            ShowCurrentCalDataCommand = new RelayCommand(() => rhinoService.ShowCurrentCalData(this));
            StartGenerationCommand = new RelayCommand(() => rhinoService.StartGeneration(this));
            ShowCurrentDesignOptionCommand = new RelayCommand(() => rhinoService.ShowCurrentDesignOption(this));
            ShowCurrentOptionDataCommand = new RelayCommand(() => rhinoService.ShowCurrentOptionData(this));
            ShowSunshineColoredLandCommand = new RelayCommand(() => rhinoService.ShowSunshineColoredLand(this));
            ShowAnnotationCommand = new RelayCommand(() => rhinoService.ShowAnnotation(this));
            ShowDetailPlanCommand = new RelayCommand(() => rhinoService.ShowDetailPlan(this));
            BakeCurrentDesignOptionCommand = new RelayCommand(() => rhinoService.BakeCurrentDesignOption(this));
            BakeBuildingProfileToCADCommand = new RelayCommand(() => rhinoService.BakeBuildingProfileToCAD(this));
            ReturnWithoutSavingCommand = new RelayCommand(() => rhinoService.ReturnWithoutSaving());
            SaveAndReturnCommand = new RelayCommand(() => rhinoService.SaveAndReturn());
            ClearCalculationAndRestartCommand = new RelayCommand(() => rhinoService.ClearCalculationAndRestart());
            ClearAndRestartCommand = new RelayCommand(() => rhinoService.ClearAndRestart());

            // Login and apply go to wpfRhinoService instead of rhinoService.
            UserLoginCommand = new RelayCommand(() => wpfRhinoService.UserLogin());
            UserApplyCommand = new RelayCommand(() => wpfRhinoService.UserApply());

            ImportBuildingCommand = new RelayCommand(() => rhinoService.ImportBuilding());
            DeleteBuildingPrototypeCommand = new RelayCommand(() => rhinoService.DeleteBuildingPrototype());
            ClearBuildingPrototypeCommand = new RelayCommand(() => rhinoService.ClearBuildingPrototype());
            #endregion

            #region 获取城市列表
            // The JSON root gives a Data list whose entries carry Province, City and IsEnabled;
            // allCities has to be assigned before UpdateCities filters it.
            var root = DataProcess.DeserializeJsonFile();
            allCities = root.Data;
            // Provinces are filled first; UpdateCities then builds the cities for the default
            // province and selects the first enabled one, which already runs the suggestion
            // command once during construction.
            InitProvinceList(root);
            UpdateCities();
            #endregion

            #region 输出集合订阅
            //MonoBitmaps与MonoBitmapImages绑定
            MonoBitmaps.CollectionChanged += MonoBitmaps_CollectionChanged;
            //ColorBitmaps与ColorBitmapImages绑定
            ColorBitmaps.CollectionChanged += ColorBitmaps_CollectionChanged;
            //BuildingPrototypePreviewBitmaps与BPrototypePreviewBitmapImages绑定
            BuildingPrototypePreviewBitmaps.CollectionChanged += BuildingPrototypePreviewBitmaps_CollectionChanged;
            #endregion

            #region 初始化变量
            // Written to the field with no notice; the window picks the title up when it first
            // reads the binding.
            mainWindowTitle = "AutoSitePlan" + GlobalSetting.Version;
            #endregion
        }
        /// <summary>
        /// Restores the planning defaults for a new round. The child view models are replaced,
        /// while GSetting, the login and register info, ProjectViewModel, ProjectInfo and PubSub
        /// are kept. Most values are written to backing fields, so setter side effects do not run.
        /// That includes the floor-range update and the service calls. One notice of all properties
        /// at the end lets the window show the new values and the replaced child view models.
        /// </summary>
        public void Reset()
        {
            // New child view models for the next round, built with the same two services the
            // constructor stored.
            EditViewModel = new EditViewModel(_RhinoService, _WpfRhinoService);
            InputViewModel = new InputViewModel(_RhinoService, _WpfRhinoService);
            OutputViewModel = new OutputViewModel(_RhinoService);
            CalculateViewModel = new CalculateViewModel();

            // Field write, so the tab switch is only seen through the notice for all properties at
            // the end.
            tabControlSelectedIndex = 0;
            // Unlike most lines here this goes through the property, so ChangeModeItemVisibility
            // runs and ModeItemVisibility returns to "Visible" with its own notices.
            IsBTypePrepared = true;

            #region 红线、退界、障碍物的清除
            // Field writes; the equality-guarded setters would have raised a notice only for flags
            // that had changed.
            redLineValidCheck = "Hidden";
            multiSetbackValidCheck = "Hidden";
            highriseSetbackValidCheck = "Hidden";
            obstacleValidCheck = "Hidden";
            resiBuildingValidCheck = "Hidden";
            otherBuildingValidCheck = "Hidden";
            #endregion

            #region 初始化默认设计指标
            // The same values as the field initialisers; writing fields means UpdateFloorRange is
            // not called for the restored AreaRatio and MaxHeight.
            areaRatio = 2.0;
            coverageRatio = 0.3;
            siteArea = 40000;
            otherBuildingArea = 1000;
            maxHeight = 60;
            isHeightControl = false;
            #endregion

            #region 楼型比例初始化
            // selectedMode and unitItemVisibility are reset together because the field write
            // bypasses the SelectedMode setter, which normally keeps them consistent (0 gives
            // "Visible").
            selectedMode = 0;
            selectedUnit = 0;
            unitItemVisibility = "Visible";
            // Cleared through the properties on the existing instances, so each bound list gets a
            // collection reset event at once.
            UnitRatioList1.Clear();
            UnitRatioList2.Clear();
            BuildingRatioList.Clear();
            // Restores the small-area limit switch and its two parameters to the field defaults.
            isSMLimited = false;
            smLimit = 100;
            smRatio = 0.8;
            useDualComposition = false;
            connectorList.Clear();
            #endregion

            #region 单体楼型
            // Clearing the bitmap list raises a change with no NewItems, so its handler adds
            // nothing; the preview image list therefore has to be cleared on the next line.
            buildingPrototypePreviewBitmaps.Clear();
            bPrototypePreviewBitmapImages.Clear();
            bPrototypeSelectedBitmapImages.Clear();
            #endregion

            #region 指标方案
            // Field write, so ShowCurrentCalData is not called for index 0.
            currentCalIndex = 0;
            currentCalTitle = "方案 1";
            // Dropping the current option and emptying the list together keeps no option pointing
            // at a removed entry.
            calculateData = null;
            calculateDatas.Clear();
            #endregion

            #region 方案跳转

            // Field write, so ShowCurrentOptionData is not called; bitmaps and their images are
            // cleared pairwise because the handlers only append.
            currentDesignIndex = 0;
            monoBitmaps.Clear();
            colorBitmaps.Clear();
            monoBitmapImages.Clear();
            colorBitmapImages.Clear();
            // Field writes, so the three display commands do not run during Reset.
            showSunshineColor = false;
            showAnnotation = false;
            showDetailPlan = false;
            #endregion
            #region 输出结果
            // Only the current output and the output list are reset; PreviousOutputData,
            // SunshineGraphHeight, province, city, title and menu visibility keep their values.
            outputData = null;
            outputDatas.Clear();
            #endregion
            OnPropertyChanged(string.Empty);
        }

        #region 主窗口标题绑定参数
        public string MainWindowTitle
        {
            get => mainWindowTitle; 
            set
            {
                // The equality guard means setting the same title raises no notice.
                if (mainWindowTitle != value)
                {
                    mainWindowTitle = value;
                    OnPropertyChanged("MainWindowTitle");
                }
            }
        }
        #endregion

        #region 主窗口布局切换绑定参数
        /// <summary>
        /// No equality guard here: every set raises a notice, even when the value is the same.
        /// </summary>
        public string MenuVisibility
        {
            get => menuVisibility;
            set
            {
                menuVisibility = value;
                OnPropertyChanged("MenuVisibility");
            }
        }
        public string BlankMenuVisibility
        {
            get => blankMenuVisibility;
            set
            {
                blankMenuVisibility = value;
                OnPropertyChanged("BlankMenuVisibility");
            }
        }
        /// <summary>
        /// No guard; Reset writes the field instead and relies on its notice for all properties.
        /// </summary>
        public int TabControlSelectedIndex
        {
            get => tabControlSelectedIndex;
            set
            {
                tabControlSelectedIndex = value;
                OnPropertyChanged("TabControlSelectedIndex");
            }
        }
        /// <summary>
        /// The mode visibility is updated before the IsBTypePrepared notice, so listeners to either
        /// notice see both values already changed.
        /// </summary>
        public bool IsBTypePrepared
        {
            get => isBTypePrepared;
            set
            {
                isBTypePrepared = value;
                ChangeModeItemVisibility(value);
                OnPropertyChanged("IsBTypePrepared");
            }
        }
        /// <summary>
        /// true maps to "Visible" and false to "Hidden"; in WPF, Hidden keeps the element's layout
        /// space while hiding it.
        /// </summary>
        void ChangeModeItemVisibility(bool value)
        {
            if (value)
            {
                ModeItemVisibility = "Visible";
            }
            else
            {
                ModeItemVisibility = "Hidden";
            }
        }
        /// <summary>
        /// Plain auto property with no change notice; the window sees a new value only if it reads
        /// the property again.
        /// </summary>
        public bool ClearSelectedBuildingCanvas { get; set; }
        #endregion

        #region 红线、退界、障碍物的显示和校验
        /// <summary>
        /// The six validation flags share one pattern: store and notify only when the text differs.
        /// </summary>
        public string RedLineValidCheck
        {
            get => redLineValidCheck;
            set
            {
                if (redLineValidCheck != value)
                {
                    redLineValidCheck = value;
                    OnPropertyChanged("RedLineValidCheck");
                }
            }
        }
        public string MultiSetbackValidCheck
        {
            get => multiSetbackValidCheck;
            set
            {
                if (multiSetbackValidCheck != value)
                {
                    multiSetbackValidCheck = value;
                    OnPropertyChanged("MultiSetbackValidCheck");
                }
            }
        }
        public string HighriseSetbackValidCheck
        {
            get => highriseSetbackValidCheck;
            set
            {
                if (highriseSetbackValidCheck != value)
                {
                    highriseSetbackValidCheck = value;
                    OnPropertyChanged("HighriseSetbackValidCheck");
                }
            }
        }
        public string ObstacleValidCheck
        {
            get => obstacleValidCheck;
            set
            {
                if (obstacleValidCheck != value)
                {
                    obstacleValidCheck = value;
                    OnPropertyChanged("ObstacleValidCheck");
                }
            }
        }
        public string ResiBuildingValidCheck
        {
            get => resiBuildingValidCheck;
            set
            {
                if (resiBuildingValidCheck != value)
                {
                    resiBuildingValidCheck = value;
                    OnPropertyChanged("ResiBuildingValidCheck");
                }
            }
        }
        public string OtherBuildingValidCheck
        {
            get => otherBuildingValidCheck;
            set
            {
                if (otherBuildingValidCheck != value)
                {
                    otherBuildingValidCheck = value;
                    OnPropertyChanged("OtherBuildingValidCheck");
                }
            }
        }
        #endregion

        #region 默认设计指标获取
        /// <summary>
        /// 容积率默认参数
        /// </summary>
        public double AreaRatio
        {
            get => areaRatio;
            set
            {
                // The value is stored as given, with no check against the range noted on the
                // field. It notifies first and then asks the static EditViewModel.Instance to
                // recompute its floor range from the new ratio.
                areaRatio = value;
                OnPropertyChanged("AreaRatio");
                ViewModel.EditViewModel.Instance.UpdateFloorRange();
            }
        }
        /// <summary>
        /// 覆盖率默认参数
        /// </summary>
        public double CoverageRatio
        {
            get => coverageRatio;
            set
            {
                // Stored and notified without a range check or any other side effect.
                coverageRatio = value;
                OnPropertyChanged("CoverageRatio");
            }
        }
        /// <summary>
        /// 场地面积默认值
        /// </summary>
        public double SiteArea
        {
            get => siteArea;
            set
            {
                // Stored and notified without a range check or any other side effect.
                siteArea = value;
                OnPropertyChanged("SiteArea");
            }
        }
        /// <summary>
        /// 其它建筑物面积
        /// </summary>
        public double OtherBuildingArea
        {
            get => otherBuildingArea;
            set
            {
                // Stored and notified with no side effect.
                otherBuildingArea = value;
                OnPropertyChanged("OtherBuildingArea");
            }
        }
        /// <summary>
        /// 限高
        /// </summary>
        public double MaxHeight
        {
            get => maxHeight;
            set
            {
                // Like AreaRatio: notify, then have the static edit view model recompute its floor
                // range.
                maxHeight = value;
                OnPropertyChanged("MaxHeight");
                ViewModel.EditViewModel.Instance.UpdateFloorRange();
            }
        }
        public bool IsHeightControl
        {
            get { return isHeightControl; }
            set
            {
                // Stored and notified with no side effect.
                isHeightControl = value;
                OnPropertyChanged("IsHeightControl");
            }
        }

        public List<string> Provinces
        {
            get { return provinces; }
            set 
            { 
                // Replacing the list raises a notice, so a bound combo box reloads its items.
                provinces = value;
                OnPropertyChanged("Provinces");
            }
        }

        public List<Location> Cities
        {
            get { return cities; }
            set
            {
                // Assigned by UpdateCities; a new list instance and a notice are produced on each
                // province change.
                cities = value;
                OnPropertyChanged("Cities");
            }
        }
        public string SelectedProvince
        {
            get { return selectedProvince; }
            set
            {
                // Notifies first, then UpdateCities replaces Cities and picks a city, which can
                // run the suggestion command, so changing province may start service work.
                selectedProvince = value;
                OnPropertyChanged("SelectedProvince");
                UpdateCities();//触发城市列表的更新
            }
        }
        private Location? selectedCity;
        private List<CityData> allCities;

        public Location? SelectedCity
        {
            get { return selectedCity; }
            set
            {
                // There is no equality guard, so selecting the same city again runs the suggestion
                // command again. A null city, for example a province with no enabled city, skips
                // the flag and the command but still notifies.
                selectedCity = value;
                if (selectedCity != null)
                {
                    CityChangeFlag = true;//先将标志位置true，后续用于自动点击提取地区指标，并将标志位恢复为false
                    //切换城市时，自动拉取该城市楼型比例，
                    UpdateSelectedBuildingPrototypeSuggestionCommand.Execute(null);
                }
                OnPropertyChanged("SelectedCity");
            }
        }
        /// <summary>
        /// Plain field wrapper with no notice.
        /// </summary>
        public bool CityChangeFlag { get => cityChangeFlag; set => cityChangeFlag = value; }

        void UpdateCities()
        {
            // The province is matched by exact string equality. Example: entries (P, A, disabled)
            // and (P, B, enabled) give Cities [A, B], and SelectedCity becomes B; with no enabled
            // entry it becomes null.
            Cities = allCities
                .Where(city => city.Province == SelectedProvince)
                .Select(city => new Location { Name = city.City, IsEnabled = city.IsEnabled })
                .ToList();
            SelectedCity = Cities.FirstOrDefault(c => c.IsEnabled);
        }
        void InitProvinceList(Root cityData)
        {
            // One entry per distinct province name taken from the whole data set, whether or not
            // its cities are enabled.
            Provinces = cityData.Data.Select(data => data.Province).Distinct().ToList();
        }
        #endregion

        #region 楼型比例获取及配建方式设置
        /// <summary>
        /// 当前放入ListBox对象中的模式按钮
        /// </summary>
        public int SelectedMode
        {
            get => selectedMode;
            set
            {
                // Example: setting 1 (or any non-zero value) makes UnitItemVisibility "Hidden",
                // and setting 0 makes it "Visible". The mode notice is raised after the visibility
                // notice.
                selectedMode = value;
                if (value == 0)//单一类型户型按比例配置
                {
                    UnitItemVisibility = "Visible";//户型按钮开启
                }
                else//多类型户型按比例配置
                {
                    UnitItemVisibility = "Hidden";//户型按钮关闭
                }
                OnPropertyChanged("SelectedMode");
            }
        }
        /// <summary>
        /// 当前放入ListBox对象中的单位按钮
        /// </summary>
        public int SelectedUnit
        {
            get => selectedUnit;
            set
            {
                selectedUnit = value;
                OnPropertyChanged("SelectedUnit");
            }
        }
        /// <summary>
        /// modeComboBox控制按钮，城市详规指标有比例时显示该按钮
        /// </summary>
        public string ModeItemVisibility
        {
            get => modeItemVisibility;
            set
            {
                // Guarded so repeated calls from ChangeModeItemVisibility with the same value
                // raise no notice.
                if (modeItemVisibility != value)
                {
                    modeItemVisibility = value;
                    OnPropertyChanged("ModeItemVisibility");
                }
            }
        }
        /// <summary>
        /// unitRadioButton控制按钮，选中该按钮之后会关闭
        /// </summary>
        public string UnitItemVisibility
        {
            get => unitItemVisibility;
            set
            {
                // Guarded like ModeItemVisibility; SelectedMode writes it on every mode change.
                if (unitItemVisibility != value)
                {
                    unitItemVisibility = value;
                    OnPropertyChanged("UnitItemVisibility");
                }
            }
        }
        /// <summary>
        /// 方案1每个住宅楼户型配比表绑定参数
        /// </summary>
        public ObservableCollection<Unit> UnitRatioList1
        {
            get => unitRatioList1;
            set
            {
                // The setter replaces the collection and notifies, whereas Reset keeps the
                // instance and clears it.
                unitRatioList1 = value;
                OnPropertyChanged("UnitRatioList1");
            }
        }
        /// <summary>
        /// 方案2每个住宅楼户型配比表绑定参数
        /// </summary>
        public ObservableCollection<Unit> UnitRatioList2
        {
            get => unitRatioList2;
            set
            {
                unitRatioList2 = value;
                OnPropertyChanged("UnitRatioList2");
            }
        }
        /// <summary>
        /// 多类型比例配置条件下的配比绑定参数
        /// </summary>
        public ObservableCollection<Building> BuildingRatioList
        {
            get => buildingRatioList;
            set
            {
                // Same replace-and-notify pattern as the unit ratio lists.
                buildingRatioList = value;
                OnPropertyChanged("BuildingRatioList");
            }
        }

        #endregion

        #region 关联编辑
        /// <summary>
        /// 是否限制小面积单元的配比
        /// </summary>
        private bool isSMLimited = false;
        /// <summary>
        /// 是否限制小面积单元的配比
        /// </summary>
        public bool IsSMLimited
        {
            get => isSMLimited;
            set
            {
                // Plain store and notify; Reset writes the field back to false.
                isSMLimited = value;
                OnPropertyChanged("IsSMLimited");
            }
        }
        /// <summary>
        /// 小于此面积的楼型会配建更多
        /// 默认值100平方米
        /// </summary>
        public double SMLimit
        {
            get => smLimit;
            set
            {
                // Stored and notified without a range check.
                smLimit = value;
                OnPropertyChanged("SMLimit");
            }
        }
        /// <summary>
        /// 小面积比例内缩
        /// 默认值0.8(90%-10%)
        /// Acceptable values: [0.7, 1.0]
        /// </summary>
        public double SMRatio
        {
            get => smRatio;
            set
            {
                // Stored and notified without a check against the range noted on it.
                smRatio = value;
                OnPropertyChanged("SMRatio");
            }
        }
        /// <summary>
        /// 默认使用双拼
        /// </summary>
        public bool UseDualComposition
        {
            get => useDualComposition;
            set
            {
                // Plain store and notify.
                useDualComposition = value;
                OnPropertyChanged("UseDualComposition");
            }
        }
        public ObservableCollection<Connector> ConnectorList
        {
            get => connectorList;
            set
            {
                // Replacing the list notifies; Reset clears the existing instance instead.
                connectorList = value;
                OnPropertyChanged("ConnectorList");
            }
        }
        #endregion

        #region 单体楼型模块
        /// <summary>
        /// 用于WPF渲染
        /// </summary>
        public ObservableCollection<Bitmap> BuildingPrototypePreviewBitmaps => buildingPrototypePreviewBitmaps;
        /// <summary>
        /// 楼型库典型的单体楼型
        /// </summary>
        public ObservableCollection<BitmapImage> BPrototypePreviewBitmapImages => bPrototypePreviewBitmapImages;
        /// <summary>
        /// 设计选项中将要使用的单体楼型
        /// </summary>
        public ObservableCollection<BitmapImage> BPrototypeSelectedBitmapImages => bPrototypeSelectedBitmapImages;
        #endregion
        #region 指标方案
        /// <summary>
        /// 绑定输出区图片，输入框位置索引和标题
        /// </summary>
        public int CurrentCalIndex
        {
            // The field is written before the service call, so ShowCurrentCalData reads the new
            // index from this object. With no guard, setting the same index redraws again.
            get => currentCalIndex;
            set
            {
                currentCalIndex = value;
                _RhinoService.ShowCurrentCalData(this);
                OnPropertyChanged("CurrentCalIndex");
            }
        }
        public string CurrentCalTitle
        {
            get => currentCalTitle;
            set
            {
                currentCalTitle = value;
                OnPropertyChanged("CurrentCalTitle");
            }
        }
        public CalculateData? CalculateData
        {
            get => calculateData;
            set
            {
                // Skips the store and notice when the new value and the current one compare equal
                // with !=.
                if (calculateData != value)
                {
                    calculateData = value;
                    OnPropertyChanged(nameof(CalculateData));
                }
            }
        }
        public ObservableCollection<CalculateData> CalculateDatas
        {
            get => calculateDatas;
            set
            {
                // Replacing the collection notifies; Reset clears it in place instead.
                if (calculateDatas != value)
                {
                    calculateDatas = value;
                    OnPropertyChanged(nameof(CalculateDatas));
                }
            }
        }
        #endregion
        #region 方案跳转
        /// <summary>
        /// 绑定输出区图片，输入框位置索引和状态
        /// </summary>
        public int CurrentDesignIndex
        {
            get => currentDesignIndex;
            set
            {
                // Same order as CurrentCalIndex: store, let the service show the data for this
                // index, then notify.
                currentDesignIndex = value;
                _RhinoService.ShowCurrentOptionData(this);//测试一键出二三维结果
                OnPropertyChanged("CurrentDesignIndex");
            }
        }
        /// <summary>
        /// Read-only access to the bitmap lists; code elsewhere adds bitmaps here, and the change
        /// handlers append the converted images.
        /// </summary>
        public ObservableCollection<Bitmap> MonoBitmaps => monoBitmaps;
        public ObservableCollection<Bitmap> ColorBitmaps => colorBitmaps;
        public ObservableCollection<BitmapImage> MonoBitmapImages => monoBitmapImages;
        public ObservableCollection<BitmapImage> ColorBitmapImages => colorBitmapImages;
        /// <summary>
        /// Only added items are mirrored. A removal leaves the image list as it was, a replace
        /// appends the new image at the end, and a clear raises no NewItems, so the two lists stay
        /// aligned only while bitmaps are added or both lists are cleared together.
        /// </summary>
        private void MonoBitmaps_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                // Each new bitmap is encoded to PNG and decoded again on the thread that raised
                // the change event.
                foreach (Bitmap item in e.NewItems)
                {
                    MonoBitmapImages.Add(Bitmap2BitmapImage(item));
                }
            }
        }
        /// <summary>
        /// Same mirroring rule as the mono handler, for the colour list.
        /// </summary>
        private void ColorBitmaps_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Bitmap item in e.NewItems)
                {
                    ColorBitmapImages.Add(Bitmap2BitmapImage(item));
                }
            }
        }
        /// <summary>
        /// Same mirroring rule, for the building prototype previews; the selected-prototype image
        /// list has no such handler.
        /// </summary>
        private void BuildingPrototypePreviewBitmaps_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Bitmap item in e.NewItems)
                {
                    BPrototypePreviewBitmapImages.Add(Bitmap2BitmapImage(item));
                }
            }
        }
        #endregion

        #region 输出方案
        public bool ShowSunshineColor
        {
            get => showSunshineColor;
            set
            {
                // The command runs only on a real change. Its lambda passes this to the service,
                // and the argument given to Execute here is ignored.
                if (showSunshineColor != value)
                {
                    showSunshineColor = value;
                    OnPropertyChanged(nameof(ShowSunshineColor));
                    ShowSunshineColoredLandCommand.Execute(this);
                }
            }
        }
        public bool ShowAnnotation
        {
            get => showAnnotation;
            set
            {
                // Same pattern: notify, then run the annotation display command once per change.
                if (showAnnotation != value)
                {
                    showAnnotation = value;
                    OnPropertyChanged(nameof(ShowAnnotation));
                    ShowAnnotationCommand.Execute(this);
                }
            }
        }
        public bool ShowDetailPlan
        {
            get => showDetailPlan;
            set
            {
                // Same pattern for the detail plan display.
                if (showDetailPlan != value)
                {
                    showDetailPlan = value;
                    OnPropertyChanged(nameof(ShowDetailPlan));
                    ShowDetailPlanCommand.Execute(this);
                }
            }
        }
        #endregion

        #region 输出结果
        public OutputData? PreviousOutputData
        {
            get => previousOutputData;
            set
            {
                // No guard and no reset: the previous output survives Reset.
                previousOutputData = value;
                OnPropertyChanged(nameof(PreviousOutputData));
            }
        }
        public OutputData? OutputData
        {
            get => outputData;
            set
            {
                // Guarded store; Reset writes null to the field instead.
                if (outputData != value)
                {
                    outputData = value;
                    OnPropertyChanged(nameof(OutputData));
                }
            }
        }
        public ObservableCollection<OutputData> OutputDatas
        {
            get => outputDatas;
            set
            {
                // Replacing the collection notifies; Reset clears the existing instance instead.
                if (outputDatas != value)
                {
                    outputDatas = value;
                    OnPropertyChanged(nameof(OutputDatas));
                }
            }
        }
        public double SunshineGraphHeight
        {
            get => sunshineGraphHeight;
            set
            {
                // Exact double comparison, so only a different stored value raises a notice.
                if (sunshineGraphHeight != value)
                {
                    sunshineGraphHeight = value;
                    OnPropertyChanged(nameof(SunshineGraphHeight));
                }
            }
        }
        #endregion

        #region 选中数据
        /// <summary>
        /// 将图片从Grasshopper的Bitmap转换为WPF的BitmapImage,支持默认格式PNG
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static BitmapImage Bitmap2BitmapImage(Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                // Save leaves the stream positioned at its end, so the position is reset to 0
                // before WPF reads it; otherwise the decoder would find no data.
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                memory.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad makes EndInit decode the whole image at once, which is what allows the
                // using block to dispose the stream right after returning.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }
        /// <summary>
        /// 将图片从Grasshopper的Bitmap转换为WPF的BitmapImage
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="format">jpeg/png,注意后续新增。</param>
        /// <returns></returns>
        public static BitmapImage Bitmap2BitmapImage(Bitmap bitmap,string format)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                // Only the exact lower-case text "jpeg" selects JPEG; "JPEG", "jpg" or any other
                // value falls through to PNG.
                if (format=="jpeg")
                {
                    bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                else
                {
                    bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                }
                
                // Same rewind and OnLoad decode as the PNG-only overload, for the same reason.
                memory.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }
        #endregion

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Raises nothing when no listener is attached; an empty name, as Reset sends, tells
            // WPF that every property changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// 检查Rhino文档单位是否为米
        /// </summary>
        public bool CheckUnit()
        {
            // A false result sets PubSub.Error to the key "NotInMeterUnit"; a true result leaves
            // any earlier error untouched. The result is returned either way.
            bool isMeterUnit = _RhinoService.CheckRhinoDocUnit();
            if (!isMeterUnit)
            {
                PubSub.Error = "NotInMeterUnit";
            }
            return isMeterUnit;
        }

        #region 配套表格
        /// <summary>
        /// One row of the connection list. Its name is built once from the two tags, and only
        /// IsConnectable raises a change notice.
        /// </summary>
        public class Connector : INotifyPropertyChanged
        {
            /// <summary>
            /// DST中连接情况列表显示的名称
            /// </summary>
            public string ConnectorName { get; set; }
            /// <summary>
            /// 一般情况下，本户型在上方，对方户型在下方，(主体1-主体2)
            /// </summary>
            public string Tag1 { get; set; }
            /// <summary>
            /// 一般情况下，本户型在上方，对方户型在下方，(主体1-主体2)
            /// </summary>
            public string Tag2 { get; set; }
            /// <summary>
            /// Defaults to true so a connector can be used until the bound switch turns it off.
            /// </summary>
            private bool isConnectable = true;
            /// <summary>
            /// 一般情况下都是true
            /// DST中的选项开关绑定
            /// </summary>
            public bool IsConnectable 
            {
                get => isConnectable;
                set
                {
                    isConnectable = value;
                    OnPropertyChanged("IsConnectable");
                }
            }

            /// <summary>
            /// Starts empty in the constructor; it is filled elsewhere.
            /// </summary>
            public List<DualComposition> DualCompositionList { get; set; }
            public event PropertyChangedEventHandler? PropertyChanged;

            public Connector(string tag1, string tag2, bool isConnectable = true)
            {
                Tag1 = tag1;
                Tag2 = tag2;
                // Example: tags "A" and "B" give "A-B". Changing Tag1 or Tag2 later does not
                // update the name.
                ConnectorName = Tag1 + "-" + Tag2;
                DualCompositionList = new List<DualComposition>();
                // Assigned through the property, so a notice is raised even though no listener can
                // be attached yet.
                IsConnectable = isConnectable;
            }

            public override string ToString()
            {
                // Returning the name makes a list without an item template show it.
                return this.ConnectorName;
            }
            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        #region 定位查找指标
        /// <summary>
        /// One city entry as shown in the city list: its name and whether it may be selected by
        /// default.
        /// </summary>
        public class Location
        {
            public string Name { get; set; }
            public bool IsEnabled { get; set; }
        }

        #endregion

        #region 模型参数
        public class Unit
        {
            public string UnitName { get; set; }
            public double UnitArea { get; set; }
            public string UnitAreaString { get => UnitArea.ToString("0.00"); set => UnitArea = Convert.ToDouble(value); }

            /// <summary>
            /// Plain text with no parsing or change notice.
            /// </summary>
            public string UnitAreaRange { get; set; }
            /// <summary>
            /// 不指定时可以随机，在更新文本写入时进行曲线联动介入
            /// </summary>
            public double UnitRatio { get; set; }//当输入为空时读取不报错，传入0，用于ExcelWriter，GenerationConfigure
        }
        /// <summary>
        /// 楼型配比的实例
        /// </summary>
        public class Building
        {
            /// <summary>
            /// One building type in the multi-type ratio list; neither property raises a change
            /// notice.
            /// </summary>
            public string BuildingName { get; set; }
            /// <summary>
            /// 不指定时可以随机，在更新文本写入时进行曲线联动介入
            /// </summary>
            public double BuildingRatio { get; set; }//当输入为空时读取不报错，传入0，用户ExcelWriter，GenerationConfigure
        }

        #endregion

    }
}
