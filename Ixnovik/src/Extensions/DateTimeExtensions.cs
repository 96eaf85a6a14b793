/*
 * Date helpers: rolling a date back to the start of its week, and an inclusive range test.
 */
using System;

namespace Ixnovik.Extensions {
    public static class DateTimeExtensions {
        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek) {
            // Wednesday with a Monday start gives 3 − 1 = 2 days back; Sunday gives −1, which
            // wraps to 6. The time of day is dropped.
            int diff = dt.DayOfWeek - startOfWeek;
            if (diff < 0) {
                diff += 7;
            }

            return dt.AddDays(-1 * diff).Date;
        }

        public static bool IsBetween(this DateTime start, DateTime before, DateTime after) {
            // Both bounds are inclusive.
            return (start >= before && start <= after);
        }
    }
}
