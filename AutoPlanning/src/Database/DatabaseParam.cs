/*
 * Defines the parameter sets for the three code tables and a helper that turns
 * underscore-separated names into PascalCase. The enum member names double as database column
 * names, because CodeQueryService.Query reads each value from the column named after its member.
 */
using MySql.Data.MySqlClient;
using System;
using System.Globalization;

namespace AutoPlanning.Database
{
    internal class DatabaseParam
    {
        /// <summary>
        /// The member name string is used verbatim as a column of fireprotectioncode_table, so
        /// renaming a member changes the column it is read from.
        /// </summary>
        public enum FireProtectionParameter
        {
            multistory_building_height_threshold, // 多层楼高度阈值
            highrise_building_height_threshold, // 高层楼高度阈值
            superhighrise_building_height_threshold, // 超高层楼高度阈值
            distance_between_multistory_buildings, // 多层楼间距
            distance_between_multistory_highrise_buildings, // 多高层楼间距
            distance_between_highrise_buildings, // 高层楼间距
            firefight_zone_distance, // 消防扑救场地距离
            firefight_zone_width // 消防扑救场地宽度
        }

        public enum SetbackIntervalParameter
        {
            multistory_setback_distance, // 多层楼退线距离
            highrise_setback_distance, // 高层楼退线距离
            main_facade_width, // 主面阔长度
            parallel_multistory_factor, // 多层楼平行间距
            parallel_multistory_interval, // 平行多层间距
            parallel_highrise_factor, // 平行高层间距要素
            parallel_highrise_interval, // 平行高层间距
            parallel_highrise_width_factor, // 平行高层宽度要素
            parallel_superhighrise_interval, // 平行超高间距
            vertical_multistory_factor, // 垂直多层楼间距要素
            vertical_multistory_interval, // 垂直多层楼间距
            vertical_highrise_factor, // 垂直高层间距要素
            vertical_highrise_interval, // 垂直高层间距
            vertical_highrise_width_factor, // 垂直高层宽度要素
            using_trapezoid, // 用梯形计算
            width_limit, // 宽度限制
        }

        /// <summary>
        /// SunlightAccessmentCodeQuery always reads the first three members from the 总体 row and the
        /// remaining four from the requested city.
        /// </summary>
        public enum SunlightCodeParameter
        {
            referenced_position_height, // 计算参考位置高度要素
            max_width, // 计测最大宽度要求
            reference_year, // 参考年份
            period_of_effective_sunlight, // 有效日照时段要素
            reference_day, // 参考日期
            standard_hours, // 标准日照时间
            is_continuous // 连续日照时间
        }

        /// <summary>
        /// 将输入字符串转换为首字母大写的格式
        /// </summary>
        /// <param name="input">输入字符串</param>
        /// <returns>首字母大写的字符串</returns>
        public static string ToPascalCase(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            TextInfo textInfo = CultureInfo.CurrentCulture.TextInfo;
            // Splits on underscores and drops empty pieces, so leading, trailing or doubled
            // underscores vanish. For example, max_width gives MaxWidth and __a__b gives AB.
            string[] words = input.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < words.Length; i++)
            {
                // ToTitleCase follows the current culture's casing rules. It capitalises the first
                // letter and lowercases the rest, but leaves a piece written entirely in capitals
                // unchanged, so abc_DEF gives AbcDEF.
                words[i] = textInfo.ToTitleCase(words[i]);
            }
            return string.Join("", words);
        }


    }
}
