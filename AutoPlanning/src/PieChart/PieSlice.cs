/*
 * Describes one pie sector by category, weight and color. Its DrawPieChart draws a whole list of
 * slices, not just this one: it fills proportional sectors, then covers the center with white to
 * leave a doughnut hole. It reads none of the instance's own fields and draws no percentage labels
 * or legend.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace AutoPlanning.PieChart
{
    /// <summary>
    /// 饼图扇区
    /// </summary>
    internal class PieSlice 
    {
        /// <summary>
        /// 扇区属性名称
        /// </summary>
        public string Category { get; set; }
        /// <summary>
        /// 扇区所占总和的比重值
        /// </summary>
        public float Value { get; set; }
        /// <summary>
        /// 扇区颜色
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Example: Category = "City", Value = 50, Color = Color.Blue
        /// </summary>
        /// <param name="category"></param>
        /// <param name="value"></param>
        /// <param name="color"></param>
        public PieSlice(string category, float value, Color color)
        {
            Category = category;
            Value = value;
            Color = color;
        }

        /// <summary>        
        /// 用饼片画一个饼图
        /// </summary>    
        /// <param name="slices">要使用的数据</param>    
        /// <param name="g">图形对象</param>    
        public void DrawPieChart(List<PieSlice> slices, Graphics g, Rectangle bounds, float doughnutSize = 0.5f)
        {
            float total = slices.Sum(s => s.Value);
            float currentAngle = 0;

            foreach (var slice in slices)
            {
                // Each sector's angle is its share of the sum times 360. Sectors are laid one
                // after another from 0 degrees, so the last one ends at 360.
                float sweepAngle = slice.Value / total * 360;
                using (var brush = new SolidBrush(slice.Color))
                    g.FillPie(brush, bounds, currentAngle, sweepAngle);
                currentAngle += sweepAngle;
            }

            if (doughnutSize > 0)
            {
                // Each side shrinks by half the ring fraction: at 0.5 on a 200 px square the hole
                // is 100 px, and at 0 no hole is drawn.
                Rectangle innerBounds = Rectangle.Inflate(bounds, -(int)(bounds.Width * (1 - doughnutSize) / 2), -(int)(bounds.Height * (1 - doughnutSize) / 2));
                g.FillEllipse(Brushes.White, innerBounds);
            }
        }
    }
}
