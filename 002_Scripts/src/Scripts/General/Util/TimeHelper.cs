/*
 * Converts Unix second timestamps to UTC DateTime values and measures what remains until such a
 * time.
 */
using System;
namespace CyneTra
{
    /// <summary>
    /// 时间换算: 服务器时间戳(秒, UTC)与本地时间
    /// </summary>
    public static class TimeHelper
    {
        static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 时间戳(秒)转为UTC时间
        /// </summary>
        public static DateTime Timestamp2DateTime(double timestamp)
        {
            // The result has Kind Utc; for example, 86400 gives 1970-01-02 00:00 UTC.
            return UNIX_EPOCH.AddSeconds(timestamp);
        }

        /// <summary>
        /// 距离目标UTC时间还剩多久(已过则为负)
        /// </summary>
        public static TimeSpan ReduceUtcNow(DateTime utcTime)
        {
            // The subtraction ignores Kind, so a local DateTime passed here is treated as if it
            // were UTC.
            return utcTime - DateTime.UtcNow;
        }

        /// <summary>
        /// 本地当前时间
        /// </summary>
        public static DateTime GetNowTime()
        {
            // This returns local time, unlike the UTC values above.
            return DateTime.Now;
        }
    }
}
