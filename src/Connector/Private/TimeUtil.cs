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
            // Local time is used, not UTC, so the value is shifted by the machine's UTC offset.
            return (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
        }
    }
}
