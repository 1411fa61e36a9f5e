/*
 * Converts between DateTime values and millisecond counts from the 1970 epoch. The epoch is
 * shifted into the local time zone before subtracting or adding, so GetTimestamp and GetDateTime
 * reverse each other for local times.
 */
using System;

namespace TempManage.Utils
{
    public class DateTimeUtil
    {
        public static string ToString(DateTime dt)
        {
            // "/" and ":" in this format are replaced by the current culture's separators, and the
            // last field is four fractional-second digits.
            return dt.ToString("yyyy/MM/dd HH:mm:ss:ffff");
        }

        /// <summary>
        /// 计算时间与本地时区1970年1月1日0时0分0秒 之间的毫秒时间差
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static long GetTimestamp(DateTime dt)
        {
            return (long)(dt - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).TotalMilliseconds;
        }

        /// <summary>
        /// 将UTC时间转为本地时间后计算毫秒时间戳
        /// </summary>
        /// <param name="utc"></param>
        /// <returns></returns>
        public static long GetUTCTimestamp(DateTime utc)
        {
            return GetTimestamp(TimeZone.CurrentTimeZone.ToLocalTime(utc));
        }

        /// <summary>
        /// 从毫秒时间戳转换为本地时间
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static DateTime GetDateTime(long timestamp)
        {
            return TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)).AddMilliseconds(timestamp);
        }
    }
}
