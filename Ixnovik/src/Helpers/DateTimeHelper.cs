/*
 * Converts milliseconds since the Unix epoch, negative values included, into a DateTime of kind
 * Utc.
 */
using System;

namespace Ixnovik.Helpers
{
    public static class DateTimeHelper
    {
        public static DateTime FromEpoch(double epoch)
        {
            var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dateTime = dateTime.AddMilliseconds(epoch);
            return dateTime;
        }
    }
}
