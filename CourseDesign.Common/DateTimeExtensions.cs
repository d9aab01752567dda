using System;

namespace CourseDesign.Common
{
    public static class DateTimeExtensions
    {
        /// <summary> 当前时间戳（毫秒） </summary>
        public static long GetNowTimestamp()
        {
            return DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }
    }
}
