/*
 * Loads the sunlight-assessment settings for the current city once, on first use of Instance, and
 * turns them into a list of sun direction vectors. The constructor copies the location from
 * LocationManager and queries the database by City through CodeQueryService. It writes the
 * returned strings onto matching public properties by reflection, then asks
 * MyToolkit.Sunlight.GetLights for the vectors using year, day, province and city. UpdateData
 * repeats those three steps only when the city has changed.
 */
using AutoPlanning.Database;
using static AutoPlanning.Database.DatabaseParam;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace AutoPlanning.Manager
{
    /// <summary>
    /// 管理从数据库获取的定义日照条件的数据
    /// </summary>
    public class SunlightManager
    {
        #region 单例对象
        /// <summary>
        /// Lazy in its default mode builds the instance only once even when several threads ask at
        /// the same time, and an exception from the constructor is cached and rethrown on every
        /// later access.
        /// </summary>
        private static readonly Lazy<SunlightManager> _lazyInstance = new Lazy<SunlightManager>(() => new SunlightManager());
        public static SunlightManager Instance => _lazyInstance.Value;

        /// <summary>
        /// 初始化日照条件列表
        /// </summary>
        private SunlightManager()
        {
            InitLocation();
            GetDataFromDatabase();
            // Depends on ReferenceYear, ReferenceDay, Province and City being loaded first, so the
            // order matters.
            CreateSunlight();
        }

        public void UpdateData()
        {
            // Unlike the clearance manager, nothing is re-queried when the city is unchanged.
            if (City != LocationManager.Instance.City)
            {
                InitLocation();
                GetDataFromDatabase();
                CreateSunlight();
            }
        }

        #endregion

        #region 定义地区码
        /// <summary>
        /// The setter is public, so a value written here from outside takes part in the comparison
        /// in UpdateData, and any value other than LocationManager's city makes the next UpdateData
        /// reload.
        /// </summary>
        public string City {  get; set; }
        public string Province { get; set; }

        private void InitLocation() 
        {
            Province = LocationManager.Instance.Province;
            City = LocationManager.Instance.City;
        }
        #endregion

        #region 定义数据字段
        /// <summary>
        /// Set only by CreateSunlight, so it stays null until a query has returned a reference day.
        /// </summary>
        public List<Vector3d> SunLightList { get; set; }
        public string ReferenceDay { get; set; }
        public double ReferencedPositionHeight { get; set; }
        public double MaxWidth { get; set; }
        /// <summary>
        /// Parsed with int.TryParse, so "2020.0" fails and the earlier value, 0 at first, is kept.
        /// </summary>
        public int ReferenceYear { get; set; }
        public int StandardHours { get; set; }
        /// <summary>
        /// Set only from "1" or "0"; other values leave it unchanged.
        /// </summary>
        public bool IsContinuous { get; set; }

        /// <summary>
        /// Each listed name must convert to one of the public property names above, or its value is
        /// dropped.
        /// </summary>
        private List<SunlightCodeParameter> Parameters { get; set; }
        #endregion

        #region 初始化数据（从数据库中按地区码获取数据）
        /// <summary>
        /// Same reflection mapping as the clearance manager, fixed to the sunlight parameter enum.
        /// </summary>
        private void ParseDictionary(Dictionary<SunlightCodeParameter, string> dictionary)
        {
            foreach (var param in dictionary.Keys)
            {
                // 获取枚举对应名称
                string enumName = EnumExtensions.ToNameString(param);

                // 字符串缩放转换为字段名
                string propName = DatabaseParam.ToPascalCase(enumName);

                // 赋值字段
                PropertyInfo prop = this.GetType().GetProperty(propName);

                if (prop != null) // 通过反射获取字段名
                {
                    object stringValue = null; // 使用 object 以便赋值

                    if (prop.PropertyType == typeof(int)) { if (int.TryParse(dictionary[param], out int intValue)) stringValue = intValue; }
                    else if (prop.PropertyType == typeof(double)) { if (double.TryParse(dictionary[param], out double doubleValue)) stringValue = doubleValue; }
                    else if (prop.PropertyType == typeof(string)) { stringValue = dictionary[param]; }
                    else if (prop.PropertyType == typeof(bool)) { if (int.TryParse(dictionary[param], out int value)) { if (value == 0) stringValue = false; if (value == 1) stringValue = true; } }

                    if (stringValue != null) prop.SetValue(this, stringValue); // 设置该字段具体数值
                }
            }
        }
        #endregion

        #region 获取数据源
        /// <summary>
        /// 初始化所需的参数列表
        /// </summary>
        private void InitParamList()
        {
            Parameters = new List<SunlightCodeParameter>()
            {
                SunlightCodeParameter.reference_day,
                SunlightCodeParameter.referenced_position_height,
                SunlightCodeParameter.max_width,
                SunlightCodeParameter.reference_year,
                SunlightCodeParameter.standard_hours,
                SunlightCodeParameter.is_continuous
            };
        }

        /// <summary>
        /// 从数据库获取数据
        /// </summary>
        private void GetDataFromDatabase()
        {
            CodeQueryService dbService = new CodeQueryService();

            InitParamList();

            // Only City is sent to the query; Province is used only later, by CreateSunlight.
            ParseDictionary(dbService.SunlightAccessmentCodeQuery(City, Parameters));
        }

        /// <summary>
        /// 根据地区码查询到的数据，生成阳光线
        /// </summary>
        private void CreateSunlight()
        {
            // If the day was not loaded, SunLightList keeps its earlier value, which may be null.
            // The offset angle is thrown away.
            if (ReferenceDay != null)
            {
                SunLightList = MyToolkit.Sunlight.GetLights(ReferenceYear, ReferenceDay, Province, City, out double offsetAngle);
            }
        }
        #endregion
    }
}
