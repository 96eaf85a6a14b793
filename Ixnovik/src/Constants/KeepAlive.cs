/*
 * Keepalive period setting keys with integer fallbacks, a default period as a TimeSpan, and a
 * maximum age of ten days.
 */
using System;

namespace Ixnovik.Constants
{
    public abstract class KeepAlive
    {
        /// <summary>
        /// Default keepalive period to be used when no other is assigned.
        /// </summary>
        public static readonly TimeSpan DefaultPeriodDefaultTimeSpan = TimeSpan.FromMinutes(15.0);
        /// <summary>
        /// DEFAULT_PERIOD_DEFAULT_VALUE and DefaultPeriodDefaultTimeSpan both hold 15; change them
        /// together so they keep agreeing.
        /// </summary>
        public const string DEFAULT_PERIOD_KEY = "keepalive_default_period";
        public const int DEFAULT_PERIOD_DEFAULT_VALUE = 15;

        public const string SHORT_PERIOD_KEY = "keepalive_short_period";
        public const int SHORT_PERIOD_DEFAULT_VALUE = 5;

        public const string LONG_PERIOD_KEY = "keepalive_long_period";
        public const int LONG_PERIOD_DEFAULT_VALUE = 120;

        public static readonly TimeSpan MaxAge = TimeSpan.FromDays(10.0);
    }
}
