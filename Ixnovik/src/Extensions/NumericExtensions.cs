/*
 * Formats a byte count with 1024-based units and a fixed number of decimal places.
 */
using System;

namespace Ixnovik.Extensions {
    public static class NumericExtensions {
        internal static readonly string[] SizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        public static string HumanizeBytes(this long value, int decimalPlaces = 1) {
            if (decimalPlaces < 0) throw new ArgumentOutOfRangeException("decimalPlaces");
            // A negative value is formatted as its magnitude with a leading minus sign.
            if (value < 0) return "-" + HumanizeBytes(-value, decimalPlaces);
            if (value == 0) return string.Format("{0:n" + decimalPlaces + "} bytes", 0);
            
            // The base-1024 logarithm picks the unit. E.g. 1536 gives mag 1, and 1536 / 1024 = 1.5
            // gives "1.5 KB".
            int mag = (int)Math.Log(value, 1024);
            decimal adjustedSize = (decimal)value / (1L << (mag * 10));

            // A value that would round to 1000 or more moves up one unit: 1,048,000 bytes is
            // 1023.4 KB, so it becomes 0.9995 MB and shows as "1.0 MB".
            if (Math.Round(adjustedSize, decimalPlaces) >= 1000) {
                mag += 1;
                adjustedSize /= 1024;
            }

            return string.Format("{0:n" + decimalPlaces + "} {1}", adjustedSize, SizeSuffixes[mag]);
        }
    }
}
