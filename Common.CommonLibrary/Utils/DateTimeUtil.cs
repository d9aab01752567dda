/*
 * Converts milliseconds since the Unix epoch to local time through ConvertStringToDateTime.
 */
using System;
using Common.CommonLibrary.Extensions;

namespace Common.CommonLibrary.Utils
{
    public static class DateTimeUtil
    {
        /// <summary>
        /// 毫秒时间戳转本地时间
        /// </summary>
        public static DateTime LongTimeStampToDateTime(long timeStamp) => timeStamp.ConvertStringToDateTime();
    }
}
