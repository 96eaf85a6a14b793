using System;
using System.Text;

namespace Ixnovik.Extensions {

    public static class StringExtensionMethods {

        /// <summary>
        /// Limites the string to maximum specified length.
        /// </summary>
        /// <returns>The to.</returns>
        /// <param name="data">String to be trimmed.</param>
        /// <param name="length">Maximum length.</param>
        public static string LimitTo(this string data, int length) {
            // Null is returned unchanged; a string already within length comes back as is.
            if (data != null && data.Length > length) {
                return data.Substring(0, length);
            }
            return data;
        }

        /// <summary>
        /// Converts to PascalCase from a string represented in snake_case
        /// </summary>
        /// <param name="snakeCaseString">Snake case string.</param>
        public static string ToPascalCase(this string snakeCaseString) {
            var builder = new StringBuilder();

            var snakePieces = snakeCaseString.Split('_');
            foreach (var piece in snakePieces) {
                // An empty piece, as from "a__b" or a trailing underscore, makes piece[0] throw.
                builder.Append(piece[0].ToString().ToUpper() + piece.Substring(1));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Converts to camelCase from a string.
        /// </summary>
        /// <param name="text">String.</param>
        public static string ToCamelCase(this string text) {
            // An empty string throws; only the first character changes.
            return Char.ToLowerInvariant(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// Converts to snake_case from a string represented in camelCase
        /// </summary>
        /// <param name="camelCaseString">Camel case string.</param>
        public static string ToSnakeCase(this string camelCaseString) {
            string currChar = String.Empty;
            string newString = String.Empty;

            for (int i = 0; i < camelCaseString.Length; i++) {
                currChar = Convert.ToChar(camelCaseString.Substring(i, 1)).ToString();

                // The first character is never prefixed, so "UserId" gives "user_id".
                if (i > 0 && char.IsUpper(currChar, 0)) {
                    newString += "_" + currChar.ToLower();
                }
                else {
                    newString += currChar.ToLower();
                }
            }

            return newString;
        }

        /// <summary>
        /// Returns the default value if the current string is empty
        /// </summary>
        /// <param name="coalesce">String</param>
        /// <param name="defaultValue">The value to return if the string is null or empty</param>
        public static string Coalesce(this string coalesce, string defaultValue = "-") {
            if (string.IsNullOrEmpty(coalesce)) {
                return defaultValue;
            }
            else {
                return coalesce;

            }
        }

        /// <summary>
        /// Removes accents from string
        /// </summary>
        public static string RemoveAccents(this string content) {
            StringBuilder normalizedString = new StringBuilder();
            // FormD splits accented letters into base letter plus marks, so the marks can be
            // dropped.
            string normalized = content.Normalize(NormalizationForm.FormD);
            var i = 0;

            for (i = 0; i < normalized.Length; i++) {
                char c = normalized[i];
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) !=
                    System.Globalization.UnicodeCategory.NonSpacingMark)
                    normalizedString.Append(c);
            }

            // Recomposing keeps characters that remain combined in their standard form.
            return normalizedString.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
