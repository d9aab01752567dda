/*
 * Small helpers for strings, enum attributes and millisecond timestamps.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Common.CommonLibrary.Extensions
{
    public static class CommonExtensions
    {
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static T GetAttribute<T>(this Enum value) where T : Attribute
        {
            // The attribute is found through the field named by ToString. A value with no named
            // member, such as an undefined number, gives a name that matches no field, so the
            // result is null.
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<T>();
        }

        /// <summary>
        /// 枚举的Description，没有时为名称
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            return value.GetAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }

        /// <summary>
        /// 毫秒时间戳转本地时间
        /// </summary>
        public static DateTime ConvertStringToDateTime(this long timeStamp)
        {
            // The value is read as milliseconds since the Unix epoch in UTC and shown in the
            // machine's zone; values out of range throw ArgumentOutOfRangeException.
            return DateTimeOffset.FromUnixTimeMilliseconds(timeStamp).LocalDateTime;
        }
    }
}
