namespace AutoPlanning.PieChart
{
    /// <summary>
    /// 饼图数据项
    /// </summary>
    internal class PieData
    {
        /// <summary>
        /// 相应数据标签
        /// </summary>
        public string Tag { get; set; }
        /// <summary>
        /// 数据项数值
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// The value is stored as an int; it becomes a float slice value later.
        /// </summary>
        public PieData(string tag, int value)
        { 
            Tag = tag;
            Value = value;
        }
    }
}
