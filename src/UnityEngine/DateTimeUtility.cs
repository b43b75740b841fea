using System;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Unix time stamps; Util.GameMath.UTCUnixTimestampToLocalDateTime is the inverse.
    /// </summary>
    public static class DateTimeUtility
    {
        /// <summary>
        /// Seconds since 1970-01-01 00:00 UTC. A local or unspecified time is taken as local time.
        /// </summary>
        public static double ToUTCUnixTimestamp(DateTime dateTime)
        {
            return (dateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
