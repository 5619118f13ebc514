/*
 * Marked Obsolete, so any reference to it draws a warning at build time; it holds one static,
 * initially empty list of units.
 */
using Rhino.Geometry;
using Rhino;
using System.Collections.Generic;
using AutoPlanning.Manager;
using ViewModel.MyAttribute;
using AutoPlanning.JConverter;
using Newtonsoft.Json;
using System;
using Newtonsoft.Json.Linq;


namespace AutoPlanning
{
    /// <summary>
    /// 统一管理模块：
    /// 1、统计模块类型
    /// 2、当前工作单元选择与类型限制
    /// </summary>
    [Obsolete]
    public static class MyUnitManager
    {
        public static List<MyRhinoUnit> MyUnits { get; set; }=new List<MyRhinoUnit>();

    }
}
