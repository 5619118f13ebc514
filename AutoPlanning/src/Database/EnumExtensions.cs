/*
 * Returns an enum value's member name, which CodeQueryService uses as the column to select.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AutoPlanning.Database
{
    public static class EnumExtensions
    {
        public static string ToNameString<T>(this T enumValue) where T : Enum
        {
            return Enum.GetName(typeof(T), enumValue);
        }
    }
}
