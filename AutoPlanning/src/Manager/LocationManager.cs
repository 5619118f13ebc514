/*
 * Holds one lazily created province and city pair, copied from the main view model with a fixed
 * default pair as fallback, and turns it into indented JSON on demand.
 */
using AutoPlanning.Database;
using Newtonsoft.Json;
using System;
using ViewModel;

namespace AutoPlanning.Manager
{
    internal class LocationManager
    {
        #region 单例和构造函数
        private static System.Lazy<LocationManager> _lazyInstance = new Lazy<LocationManager>(() => new LocationManager());
        public static LocationManager Instance => _lazyInstance.Value;

        const string DEFAULT_PROVINCE = "上海市";
        const string DEFAULT_CITYNAME = "上海";

        private LocationManager() 
        {
            // The constructor runs this once, when Instance is first read; InitLocation is public,
            // so callers can re-read the view model later.
            InitLocation();
        }
        #endregion

        #region 定义外部交互字段
        public string Province { get; set; }
        public string City { get; set; }
        #endregion

        #region 初始化定位
        public void InitLocation()
        {
            Province = MainViewModel.Instance.SelectedProvince;
            City = MainViewModel.Instance.SelectedCity?.Name;

            // If either value is null, both are replaced, so a province from the view model is
            // never paired with the default city.
            if (Province == null || City == null)
            {
                Province = DEFAULT_PROVINCE;
                City = DEFAULT_CITYNAME;
            }
        }
        #endregion

        #region 定义请求数据


        private string serializedData;

        /// <summary>
        /// Without JsonIgnore, serializing the instance would read this property, and its getter
        /// serializes the instance again, recursing without end.
        /// </summary>
        [JsonIgnore]
        public string SerializedData
        {
            get
            {
                Serialize();
                return serializedData;
            }
        }

        public void Serialize()
        {
            serializedData = JsonConvert.SerializeObject(Instance, Formatting.Indented);
        }
        #endregion
    }
}
