/*
 * Holds the clearance and fire-protection figures for the current city in one shared instance that
 * is built on first use. Construction and UpdateData both copy the city and province from
 * LocationManager and then run a full refresh. The refresh rebuilds the parameter lists, sends
 * each list with the city to a CodeQueryService query, and writes the returned name-to-string
 * dictionaries onto matching public properties by reflection. Once the setback query has filled
 * WidthLimit, that string is split into the three height-band width pairs. Province is stored, but
 * only City is passed to the queries.
 */
using AutoPlanning.Database;
using static AutoPlanning.Database.DatabaseParam;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace AutoPlanning.Manager
{
    /// <summary>
    /// The constructor is private, so Instance is the only way to reach an object of this class.
    /// </summary>
    internal class ClearanceSettingManager
    {
        #region 单例和构造函数

        /// <summary>
        /// 控制单例对象在访问时初始化
        /// </summary>
        private static readonly Lazy<ClearanceSettingManager> _lazyInstance = new Lazy<ClearanceSettingManager>(() => new ClearanceSettingManager());
        /// <summary>
        /// Built on first access; the constructor reads the location and then queries the database
        /// at once.
        /// </summary>
        public static ClearanceSettingManager Instance => _lazyInstance.Value;

        /// <summary>
        /// 从数据库获取数据
        /// </summary>
        private ClearanceSettingManager()
        {
            // Location must be read first, because both queries are keyed on City.
            InitLocation();
            GetDataFromDatabase();
        }

        /// <summary>
        /// Refreshes from the database on every call, whether or not the city changed; the city
        /// check only decides if the location is read again.
        /// </summary>
        public void UpdateData()
        {
            // 更新所在城市的地区码
            if (City != LocationManager.Instance.City) InitLocation();
            // Properties missing from the new query result keep their earlier values, since
            // ParseDictionary only writes what it parses.
            GetDataFromDatabase();
        }

        #endregion

        #region 定义地区码

        /// <summary>
        /// Only City is compared in UpdateData and sent to the queries, so a province change that
        /// keeps the same city leaves the old Province in place.
        /// </summary>
        private string City;
        private string Province;

        private void InitLocation()
        {
            City = LocationManager.Instance.City;
            Province = LocationManager.Instance.Province;
        }
        #endregion

        #region 定义数据字段
        // 碰撞设定
        public double MultistorySetbackDistance { get; set; }
        public double HighriseSetbackDistance { get; set; }
      
        // 间距系数
        public double MainFacadeWidth { get; set; }
        public double ParallelMultistoryFactor { get; set; }
        public double ParallelMultistoryInterval { get; set; }
        public double ParallelHighriseFactor { get; set; }
        public double ParallelHighriseInterval { get; set; }
        public double ParallelHighriseWidthFactor { get; set; }
        public double ParallelSuperhighriseInterval { get; set; }
        public double VerticalMultistoryInterval { get; set; }
        public double VerticalMultistoryFactor { get; set; }
        public double VerticalHighriseInterval { get; set; }
        public double VerticalHighriseFactor { get; set; }
        public double VerticalHighriseWidthFactor { get; set; }
        public bool UsingTrapezoid { get; set; }
        public string WidthLimit { get; set; } // 格式: "1:01,2:02,3:03"


        // 消防设定
        public double MultistoryBuildingHeightThreshold { get; set; }
        public double HighriseBuildingHeightThreshold { get; set; }
        public double SuperhighriseBuildingHeightThreshold { get; set; }
        public double DistanceBetweenMultistoryBuildings { get; set; }
        public double DistanceBetweenMultistoryHighriseBuildings { get; set; }
        public double DistanceBetweenHighriseBuildings { get; set; }
        public double FirefightZoneDistance { get; set; }
        public double FirefightZoneWidth { get; set; }

        /// <summary>
        /// These pairs are set only by ParseWidthLimit, never by the reflection mapping, which
        /// handles just int, double, string and bool; (0, 0) in all three means no width limit.
        /// </summary>
        public (int, int) LowHeightWidthLimit { get; set; }
        public (int, int) MidHeightWidthLimit { get; set; }
        public (int, int) HighHeightWidthLimit { get; set; }

        // 参数组合
        private List<SetbackIntervalParameter> SetbackIntervalParameters { get; set; }
        private List<FireProtectionParameter> FireProtectionParameters { get; set; }

        #endregion

        #region 初始化数据（从数据库中按地区码获取数据）
        /// <summary>
        /// Maps each enum name (snake_case) to a PascalCase property of the same name using
        /// reflection. Unknown names, values that fail to parse, and unsupported types are skipped
        /// silently.
        /// </summary>
        private void ParseDictionary<TEnum>(Dictionary<TEnum, string> dictionary) where TEnum : Enum
        {
            // Each key names one database field, and its string value is converted to the type of
            // the property it maps to.
            foreach (var param in dictionary.Keys)
            {
                // 获取枚举对应名称
                string enumName = EnumExtensions.ToNameString(param);

                // 字符串缩放转换为字段名
                string propName = DatabaseParam.ToPascalCase(enumName);

                // 赋值字段
                PropertyInfo prop = this.GetType().GetProperty(propName);

                // A key whose converted name matches no public property is ignored.
                if (prop != null) // 通过反射获取字段名
                {
                    // Stays null when parsing fails or the property type is not handled, and that
                    // null is what skips the assignment and keeps the earlier value.
                    object stringValue = null; // 使用 object 以便赋值

                    // int.TryParse and double.TryParse use the current culture, so a string such
                    // as "1.5" fails where the culture uses a comma as decimal separator. Booleans
                    // arrive as integers: "1" gives true, "0" gives false, and any other number,
                    // say "2", leaves the property as it was.
                    if (prop.PropertyType == typeof(int)) { if (int.TryParse(dictionary[param], out int intValue)) stringValue = intValue; }
                    else if (prop.PropertyType == typeof(double)) { if (double.TryParse(dictionary[param], out double doubleValue)) stringValue = doubleValue; }
                    else if (prop.PropertyType == typeof(string)) { stringValue = dictionary[param]; }
                    else if (prop.PropertyType == typeof(bool)) { if (int.TryParse(dictionary[param], out int value)) { if (value == 0) stringValue = false; if (value == 1) stringValue = true; } }


                    if (stringValue != null) prop.SetValue(this, stringValue); // 设置该字段具体数值
                }
            }
        }

        /// <summary>
        /// 初始化间距设定值
        /// </summary>
        /// <param name="dbService"></param>
        private void FinishSetbackIntervalCode(CodeQueryService dbService)
        {
            // The dictionary must be applied before ParseWidthLimit runs, otherwise the pairs
            // would be parsed from the WidthLimit string of the previous refresh.
            ParseDictionary(dbService.SetbackIntervalCodeQuery(City, SetbackIntervalParameters));

            // 针对宽度限制条件的解析 - 格式为："3:0,8:5,19:6"
            ParseWidthLimit(WidthLimit);
        }
        private void FinishFireProtectionCode(CodeQueryService dbService)
        {
            // Same mapping as the setback values, here into the fire-protection properties.
            ParseDictionary(dbService.FireProtectionCodeQuery(City, FireProtectionParameters));
        }


        #endregion

        #region 数据源的获取
        /// <summary>
        /// 初始化参数列表
        /// </summary>
        private void InitParamList()
        {
            // 设定碰撞和间距的参数
            SetbackIntervalParameters = new List<SetbackIntervalParameter>()
            {
                // 碰撞设定
                SetbackIntervalParameter.multistory_setback_distance,
                SetbackIntervalParameter.highrise_setback_distance,
                // 间距系数
                SetbackIntervalParameter.main_facade_width,
                SetbackIntervalParameter.parallel_multistory_factor,
                SetbackIntervalParameter.parallel_multistory_interval,
                SetbackIntervalParameter.parallel_highrise_factor,
                SetbackIntervalParameter.parallel_highrise_interval,
                SetbackIntervalParameter.parallel_highrise_width_factor,
                SetbackIntervalParameter.parallel_superhighrise_interval,
                SetbackIntervalParameter.vertical_multistory_factor,
                SetbackIntervalParameter.vertical_multistory_interval,
                SetbackIntervalParameter.vertical_highrise_factor,
                SetbackIntervalParameter.vertical_highrise_interval,
                SetbackIntervalParameter.vertical_highrise_width_factor,
                SetbackIntervalParameter.using_trapezoid,
                SetbackIntervalParameter.width_limit
            };

            // 设定消防的参数
            FireProtectionParameters = new List<FireProtectionParameter>()
            {
                FireProtectionParameter.multistory_building_height_threshold,
                FireProtectionParameter.highrise_building_height_threshold,
                FireProtectionParameter.superhighrise_building_height_threshold,
                FireProtectionParameter.distance_between_multistory_buildings,
                FireProtectionParameter.distance_between_multistory_highrise_buildings,
                FireProtectionParameter.distance_between_highrise_buildings,
                FireProtectionParameter.firefight_zone_distance,
                FireProtectionParameter.firefight_zone_width
            };
        }

        /// <summary>
        /// 从数据库中查询数据
        /// </summary>
        private void GetDataFromDatabase()
        {
            // A new query service is created on every refresh; the parameter lists are rebuilt as
            // well.
            CodeQueryService dbService = new CodeQueryService();

            InitParamList();
            
            // 获取间距设定值
            FinishSetbackIntervalCode(dbService);

            // 获取防火设定值
            FinishFireProtectionCode(dbService);
        }

        /// <summary>
        /// 解析宽度限制条件
        /// </summary>
        /// <param name="widthLimit"></param>
        private void ParseWidthLimit(string widthLimit)
        {
            // A null limit resets all three pairs to (0, 0). A string that does not split into
            // exactly three pairs leaves the earlier pairs unchanged.
            if (widthLimit == null)
            {
                // 如果为空则赋值空值-达到取消宽度限制的效果
                LowHeightWidthLimit = (0, 0);
                MidHeightWidthLimit = (0, 0);
                HighHeightWidthLimit = (0, 0);

                return;
            }

            // Split without trimming. "3:0,8:5" gives two parts and "3:0,8:5,19:6,1:1" gives four,
            // and both skip the block below.
            string[] val = widthLimit.Split(',');
            if (val.Length == 3)
            {
                // Only the first two pieces of each part are read, so "3:0:9" reads as (3, 0).
                string[] pair1 = val[0].Split(':');
                string[] pair2 = val[1].Split(':');
                string[] pair3 = val[2].Split(':');

                // Each pair is "a:b". Example: "3:0,8:5,19:6" gives (3,0), (8,5) and (19,6). A
                // value without ":" or outside the Int16 range throws.
                LowHeightWidthLimit = (Convert.ToInt16(pair1[0]), Convert.ToInt16(pair1[1]));
                // Convert.ToInt16 returns a short, which widens to the int in the tuple, so values
                // are limited to the Int16 range even though the pair holds ints.
                MidHeightWidthLimit = (Convert.ToInt16(pair2[0]), Convert.ToInt16(pair2[1]));
                HighHeightWidthLimit = (Convert.ToInt16(pair3[0]), Convert.ToInt16(pair3[1]));
            }
        }

        #endregion
    }
}
