/*
 * Renders a doughnut pie chart with a legend into a Bitmap from tag and value pairs. The
 * constructor turns each PieData into a colored PieSlice, then draws a 300 by 300 pie with a 0.3
 * hole and 10 px padding. CreatePieChartBitmap first calls PrepareForLegend, which fills the
 * private legend fields: marker size, item width, items per row and start X. The row count, the
 * bitmap height and DrawLegend all read those fields, so PrepareForLegend must run first. The pie
 * sits at the top and the legend rows below it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace AutoPlanning.PieChart
{
    internal class PieChartBitmap
    {
        /// <summary>
        /// 饼图输出为位图
        /// </summary>
        public Bitmap Bitmap { get; set; }

        // 绘制图例所需参数
        private int legendSquareSize { get; set; }
        /// <summary>
        /// Padding and row height together set the marker diameter and the row pitch: 30 - 2 * 7 =
        /// 16 px markers, with rows every 37 px.
        /// </summary>
        private int legendPadding { get; set; } = 7;
        private int legendItemWidth { get; set; }
        private int legendTextOffset { get; set; }
        private int legendHeight { get; set; } = 30;
        private Font legendFont { get; set; } = new Font("Arial", 20);
        private int legendCountInEachRow { get; set; }
        private int legendStartX { get; set; }

        public PieChartBitmap(List<PieData> pieDatas)
        {
            // 构造饼图
            List<PieSlice> slices = InitPieSlices(pieDatas);

            // 生成位图
            CreatePieChartBitmap(slices, new Size(300, 300), 0.3f, 10);
        }


        /// <summary>
        /// 初始化饼图切片
        /// </summary>
        /// <param name="pieDatas"></param>
        /// <returns></returns>
        private List<PieSlice> InitPieSlices(List<PieData> pieDatas)
        {
            List<PieSlice> slices = new List<PieSlice>();

            for (int i = 0; i < pieDatas.Count; i++)
            {
                PieData temp = pieDatas[i];
                Color color = new Color();

                // Colors go by position, not by tag. The first six slices get fixed colors and
                // every later slice is gray, so a seventh and an eighth slice share a color.
                switch (i)
                {
                    case 0: color = Color.FromArgb(255, 195, 0);break;
                    case 1: color = Color.FromArgb(101, 206, 214);break;
                    case 2: color = Color.FromArgb(84, 153, 233);break;
                    case 3: color = Color.FromArgb(103, 115, 180);break;
                    case 4: color = Color.FromArgb(82, 116, 255);break;
                    case 5: color = Color.FromArgb(46, 62, 151);break;
                    default: color = Color.Gray; break;
                }

                slices.Add(new PieSlice(temp.Tag, temp.Value, color));
            }

            return slices;
        }

        /// <summary>    
        /// Create a bitmap of a pie chart from a set of data.                  
        /// </summary>    
        /// <param name="slices">The data</param>    
        /// <param name="size">The size of the bitmap</param>    
        /// <param name="doughnutSize">Size of the doughnut in the middle, where 0 is a full pie, and 1 is a full doughnut</param>    
        /// <param name="edgePadding">Extra space around the pie</param>
        public void CreatePieChartBitmap(List<PieSlice> slices, Size size, float doughnutSize = 0.5f, int edgePadding = 10)
        {
            // With the default 300 px size and 10 px padding, the pie is 280 by 280.
            int pieSizeX = size.Width - edgePadding * 2;
            int pieSizeY = size.Height - edgePadding * 2;

            // 解析部分
            PrepareForLegend(slices, size.Width, edgePadding, new Point(0, size.Height + 10));

            // Example: 5 slices at 2 per row gives ceiling(2.5) = 3 rows, and 3 * 37 + 25 = 136 px
            // of legend height.
            int rowCount = Convert.ToInt16(Math.Ceiling(slices.Count / ((legendCountInEachRow * 1.0))));
            // legendCountInEachRow must already be set, because at zero the division gives
            // infinity and Convert.ToInt16 throws OverflowException. An empty slice list gives 0
            // rows and a 25 px legend area.
            int lenendSizeY = rowCount * (legendHeight + legendPadding) + 25; // 图例位置的纵向长度

            // The canvas is the pie square, then a 10 px gap, the legend and 10 px more; with 3
            // legend rows that is 300 + 136 + 10 = 446 px tall.
            Bitmap chart = new Bitmap(size.Width, size.Height + lenendSizeY + 10);
            using (Graphics g = Graphics.FromImage(chart))
            {
                g.Clear(Color.White);

                // 绘制饼图
                Rectangle bounds = new Rectangle(edgePadding, edgePadding, pieSizeX, pieSizeY);
                DrawPieChart(slices, g, bounds, doughnutSize);

                // 绘制图例
                DrawLegend(slices, g, new Point(0, size.Height + 10));
            }

            Bitmap = chart;
        }

        /// <summary>                        
        /// 用饼片画一个饼图
        /// </summary>    
        /// <param name="slices">要使用的数据</param>    
        /// <param name="g">图形对象</param>    
        private void DrawPieChart(List<PieSlice> slices, Graphics g, Rectangle bounds, float doughnutSize = 0.5f)
        {
            // Angles start at 0 degrees on the positive X side and in GDI+ grow clockwise. Each
            // slice sweeps its share of 360, so values 1 and 3 take 90 and 270 degrees.
            float total = slices.Sum(s => s.Value);
            float currentAngle = 0;

            using Font numFont = new Font("Arial", 25);
            using StringFormat strFormat = new StringFormat();
            strFormat.Alignment = StringAlignment.Center;
            strFormat.LineAlignment = StringAlignment.Center;

            float midRad, midLong, diagRad;

            // 绘制饼图
            foreach (var slice in slices)
            {
                float sweepAngle = slice.Value / total * 360;
                using (var brush = new SolidBrush(slice.Color))
                    g.FillPie(brush, bounds, currentAngle, sweepAngle);
                currentAngle += sweepAngle;
            }

            // 画甜圈
            if (doughnutSize > 0)
            {
                // Shrinks the rectangle to the hole fraction of its size, so 0.3 on 280 px leaves a
                // hole about 84 px wide in the middle.
                Rectangle innerBounds = Rectangle.Inflate(bounds, -(int)(bounds.Width * (1 - doughnutSize) / 2), -(int)(bounds.Height * (1 - doughnutSize) / 2));
                // The white ellipse paints over the slice centers, so it has to come after the
                // slices and before the labels, which it would otherwise hide.
                g.FillEllipse(Brushes.White, innerBounds);
            }

            // 绘制百分比
            currentAngle = 0;
            midRad = bounds.Width / 2;
            midLong = midRad * doughnutSize;
            // Labels sit halfway across the ring. On a 280 px pie the outer radius is 140 and the
            // hole radius 42, so diagRad is 42 + 49 = 91.
            diagRad = midLong + (midRad - midLong) / 2;

            foreach (var slice in slices)
            {
                float sweepAngle = slice.Value / total * 360;

                // The label angle is the middle of the slice in radians; with y growing downward,
                // cos and sin turn in the same clockwise direction that FillPie used.
                double angle = (Math.PI * (currentAngle + (sweepAngle / 2)) / 180);

                float x = bounds.X + bounds.Width / 2 + (float)(Math.Cos(angle) * diagRad);
                float y = bounds.Y + bounds.Height / 2 + (float)(Math.Sin(angle) * diagRad);

                // Percentages are rounded to whole numbers, so the labels need not add up to 100.
                string value = string.Format("{0:0}%", slice.Value / total * 100);

                // Centered alignment on both axes puts the middle of the text on the computed
                // point.
                g.DrawString(value, numFont, Brushes.Black, x, y, strFormat);

                currentAngle += sweepAngle;
            }
        }

        private void PrepareForLegend(List<PieSlice> slices, int width, int edgePadding, Point startLocation)
        {
            // 初始化图例宽度
            legendSquareSize = legendHeight - legendPadding * 2; // 颜色方框边长
            // Text starts one marker plus one padding right of the marker's left edge: 16 + 7 = 23
            // px.
            legendTextOffset = legendSquareSize + legendPadding;

            // 测量文本所在位置
            SizeF textMaxSize = new SizeF(0, 0);
            foreach (var slice in slices)
            {
                // Creates a new 300 by 300 bitmap for every slice only to measure text.
                using (Bitmap measure = new Bitmap(300, 300))
                using (Graphics g = Graphics.FromImage(measure))
                {
                    SizeF s = g.MeasureString(slice.Category, legendFont);

                    // 筛选最大的宽度
                    if (s.Width > textMaxSize.Width) textMaxSize = s;
                }
            }

            // 得到图例项长度
            legendItemWidth = (int)textMaxSize.Width + legendTextOffset + legendPadding * 2;

            // 得到一行可以有几个图例项
            int totalPieCountX = 0;
            // Worked example: widest text of 80 px gives items of 80 + 23 + 14 = 117 px. The
            // usable width is 300 - 20 = 280, which is more than 234, so two items fit per row,
            // and the start X of 10 + (280 - 234) / 2 = 33 centers the block.
            int legendMaxCount = width - edgePadding * 2;
            
            legendCountInEachRow = 1;
            // There are at most two items per row. The test is strict, so a width of exactly twice
            // the item width still yields one column.
            if (legendMaxCount > (legendItemWidth * 2))
            {
                legendCountInEachRow = 2;
            }

            // 得到图例横向长度
            totalPieCountX = legendItemWidth * legendCountInEachRow;

            // 绘制图例
            legendStartX = startLocation.X + edgePadding + (legendMaxCount - totalPieCountX) / 2;
        }

        private void DrawLegend(List<PieSlice> slices, Graphics g, Point startLocation)
        {
            for (int i = 0; i < slices.Count; i++)
            {
                // 计算当前行和列
                int col = i % legendCountInEachRow;
                // Slices fill rows from left to right: with two per row, slice index 3 lands in
                // column 1 of row 1.
                int row = i / legendCountInEachRow;

                // 计算图例的X和Y坐标
                int x = legendStartX + col * legendItemWidth;
                // Rows are spaced by the height plus the padding, 37 px, as the bitmap allows.
                int y = startLocation.Y + row * (legendHeight + legendPadding);

                // 绘制颜色圆形矩形
                using Brush brush = new SolidBrush(slices[i].Color);
                // Markers are circles with diameter legendSquareSize, and the text is aligned to
                // the top of the row beside them.
                g.FillEllipse(brush, x, y, legendSquareSize, legendSquareSize);

                // 绘制文本
                g.DrawString(slices[i].Category, legendFont, Brushes.Black, x + legendTextOffset, y);
            }
        }
    }
}
