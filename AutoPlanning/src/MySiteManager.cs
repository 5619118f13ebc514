/*
 * Single shared holder of site metrics, the main site direction angle and lists of referenced
 * curves and breps, written to JSON with custom converters. The instance is created on the first
 * read of Instance. Each read of SerializedData serialises the current state again. Reset puts the
 * values back to their starting state: OutsideRatio returns to 1, every other number and flag goes
 * to zero or false, the lists are emptied and MysiteObj is replaced.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using ViewModel.MyAttribute;
using AutoPlanning.JConverter;
using Newtonsoft.Json;

namespace AutoPlanning
{
    /// <summary>
    /// 场地管理器(不需要序列化的内容用JsonIgnore特性标记)
    /// </summary>
    public class MySiteManager
    {
        #region 需要序列化成数据的内容
        public double AreaRatio { get; set; }
        public double SiteArea { get; set; }
        public double CapacityBuildingArea { get; set; }
        public double CalBuildingArea { get; set; }
        public double OtherBuildingArea { get; set; }
        public double OutsideRatio { get; set; } = 1;
        public double CoverageRatio { get; set; }
        public bool IsHeightControl { get; set; }
        public double Angle { get; set; }//场地主方向角度


        /// <summary>
        /// 序列化场地数据
        /// </summary>
        [JsonIgnore]
        public string SerializedData
        {
            get
            {
                // Serialises again on every read, so the string always matches the current
                // property values, at the cost of a full serialisation per access.
                Serialize(); return serializedData;
            }
        }

        #region 现行暂未使用
        [Incomplete]
        [JsonIgnore]
        public List<ReferencedCurve> CtrlCurveList { get; set; } = new List<ReferencedCurve>();
        [Incomplete]
        [JsonIgnore]
        public List<ReferencedCurve> ViewCurveList { get; set; } = new List<ReferencedCurve>();
        /// <summary>
        /// Unlike the two lists above, these lists have no JsonIgnore, so they are written out
        /// through the converters registered in Serialize.
        /// </summary>
        public List<ReferencedCurve> ObstacleList { get; set; } = new List<ReferencedCurve>();
        public List<ReferencedBrep> ResiBuildingList { get; set; } = new List<ReferencedBrep>();
        public List<ReferencedBrep> OtherBuildingList { get; set; } = new List<ReferencedBrep>();
        #endregion
        public MySiteObj MysiteObj { get; set; } = new MySiteObj();
        #endregion

        private string serializedData;//序列化的内容
        private static MySiteManager instance;

        public static MySiteManager Instance
        {
            get
            {
                // The instance is created on first access; the private constructor leaves this
                // getter as the only way to obtain one.
                if (instance == null)
                {
                    instance = new MySiteManager();
                }
                return instance;
            }
        }
        private MySiteManager()
        {
        }
        /// <summary>
        /// 序列化MySite数据
        /// </summary>
        public void Serialize()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            // The converters are needed because the ReferencedCurve and ReferencedBrep lists carry
            // geometry references that the default serializer is not set up to write.
            settings.Converters.Add(new RefCurveConverter());
            settings.Converters.Add(new RefBrepConverter());
           
            // Serialises the shared Instance rather than this; since the constructor is private,
            // the two are the same object.
            serializedData = JsonConvert.SerializeObject(Instance, settings);
        }

        public void Reset()
        {
            AreaRatio = 0;
            SiteArea = 0;
            CapacityBuildingArea = 0;
            CalBuildingArea = 0;
            OtherBuildingArea = 0;
            OutsideRatio = 1;
            CoverageRatio = 0;
            IsHeightControl = false;
            Angle = 0;
            CtrlCurveList.Clear();
            ViewCurveList.Clear();
            ObstacleList.Clear();
            ResiBuildingList.Clear();
            OtherBuildingList.Clear();
            // MysiteObj is replaced with a fresh object rather than cleared, so references to the
            // old object held elsewhere keep its old data.
            MysiteObj = new MySiteObj();

        }
    }
}
