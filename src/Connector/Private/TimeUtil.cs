using System;

namespace Connector.Private
{
    /// <summary>
    /// Provides methods to handle time.
    /// </summary>
    public static class TimeUtil
    {
        /// <summary>
        /// Gets current time.
        /// </summary>
        /// <returns>The current time.</returns>
        public static long GetCurrentTime()
        {
            // Seconds since 1970 in UTC, whatever the machine's time zone.
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }
    }
}
