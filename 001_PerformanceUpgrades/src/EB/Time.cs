using System;

namespace EB
{
    public static class Time
    {
        /// <summary>Now as whole seconds since 1970-01-01 UTC (posix time), as the server counts.</summary>
        public static int Now
        {
            get { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }

        public static float deltaTime
        {
            get { return UnityEngine.Time.deltaTime; }
        }

        public static float realtimeSinceStartup
        {
            get { return UnityEngine.Time.realtimeSinceStartup; }
        }

        /// <summary>The UTC date and time of a posix time.</summary>
        public static DateTime FromPosixTime(long seconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
        }
    }
}
