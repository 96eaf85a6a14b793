/*
 * Shortens long runs of base64 characters in text. Each run of 256 or more keeps its first and
 * last 8 characters, with a marker counting the characters left out between them.
 */
using System.Text.RegularExpressions;

namespace CustomForms.Core.Extensions
{
    public static class StringExtensions
    {
        public static string OmitBase64Data(this string value)
        {
            MatchEvaluator evaluator = ReplaceBase64Data;
            return Regex.Replace(value, @"[a-zA-Z0-9/=+-]{256,}", evaluator);
        }

        private static string ReplaceBase64Data(Match m)
        {
            var valueBegin = m.Value.Substring(0, 8);
            var valueEnd = m.Value.Substring(m.Value.Length -  8, 8);
            var limit = $" **** Base64: +{m.Value.Length - 16} Bytes **** ";
            return valueBegin + limit + valueEnd;
        }
    }
}
