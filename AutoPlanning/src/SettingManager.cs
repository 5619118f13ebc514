/*
 * Shared settings for unit mix, type limits and ratio tolerances, exposed through a Lazy
 * singleton. SerializedData writes the current values as indented JSON. ReadDatas parses a JSON
 * string into a temporary instance and copies each public writable property onto the singleton.
 * Reset restores only some of the properties to their starting values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ViewModel.MyAttribute;
using System.Reflection;

namespace AutoPlanning
{
    /// <summary>
    /// 设置管理器
    /// </summary>
    public class SettingManager
    {

        public bool IsBTypePrepared { get; set; }
        public int SelectedMode { get; set; } = 0;  //高层，小高层，多层
        public int TypeLimit { get; set; }  = 3;   //平面类型数量限制
        public int SelectedUnit { get; set; }   //配比4123
        public double RatioTolerance { get; set; } =3;   //配比误差
        public double SmallRatioTolerance { get; set; } =1;   //配比误差(10以内个数)
        public double AreaRatioToleranceUp { get; set; } = 0.1;   //面积配比误差
        public double AreaRatioToleranceDown { get; set; } = 0.02;   //面积配比误差
        public Dictionary<string, double> UnitRatio { get; set; }       //400㎡单元 和 700单元的比值
        public Dictionary<string, double> UnitArea { get; set; }
        public Dictionary<string, double> BuildingRatio { get; set; }
        public bool IsDuable { get; set; }
        public bool IsSMLimited { get; set; } = false;
        public double SMLimit { get; set; }
        public double SMRatio { get; set; }

        [JsonIgnore]
        public string SerializedData
        {
            get
            {
                Serialize();
                return serializedData;
            }
        }
        private string serializedData;

        /// <summary>
        /// The default Lazy mode creates the instance once, even if several threads read Instance
        /// at the same time.
        /// </summary>
        private static readonly Lazy<SettingManager> instance = new Lazy<SettingManager>(() => new SettingManager());
        public static SettingManager Instance => instance.Value;

        private  SettingManager()
        {

        }
        /// <summary>
        /// 读取序列数据，并写入类，修改属性参数
        /// </summary>
        /// <param name="serializedData"></param>
        public void ReadDatas(string serializedData)
        {
            // 使用 JsonConvert 进行反序列化
            SettingManager instance = JsonConvert.DeserializeObject<SettingManager>(serializedData);

            if (instance != null)
            {
                // Any failure is rethrown as an InvalidOperationException that keeps only the
                // original message, not the original exception.
                try
                {
                    // 获取所有可写属性
                    PropertyInfo[] properties = typeof(SettingManager).GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    foreach (PropertyInfo property in properties)
                    {
                        // SerializedData has no setter, so it is skipped. Properties missing from
                        // the JSON still overwrite current values with the temporary instance's
                        // initial defaults, such as TypeLimit 3, and the dictionaries are assigned
                        // by reference.
                        if (property.CanWrite)
                        {
                            object value = property.GetValue(instance);
                            property.SetValue(this, value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("设置数据读取异常：" + ex.Message);
                }
            }
            else
            {
                // Reached when the text deserialises to null, for example the JSON literal null.
                throw new InvalidOperationException("设置数据读取异常");
            }
        }

        /// <summary>
        /// 写入各类序列化数据
        /// </summary>
        private void Serialize()
        {
         
            // Serialises the shared Instance with indented formatting; SerializedData is excluded
            // by its JsonIgnore.
            serializedData = JsonConvert.SerializeObject(Instance, Formatting.Indented);
        }

        /// <summary>
        /// TypeLimit, SmallRatioTolerance, both area tolerances and UnitArea are not touched here.
        /// UnitRatio and BuildingRatio become new empty dictionaries rather than null.
        /// </summary>
        public void Reset()
        {
            IsBTypePrepared = false;
            SelectedMode = 0;
            SelectedUnit = 0;
            RatioTolerance = 3;
            UnitRatio = new Dictionary<string, double>();
            BuildingRatio = new Dictionary<string, double>();
            IsDuable = false;
            IsSMLimited = false;
            SMLimit = 0;
            SMRatio = 0;
        }
    }
}
