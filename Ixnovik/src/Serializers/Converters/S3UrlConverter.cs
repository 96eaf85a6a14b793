/*
 * Stores URLs as their path. Writing an absolute URL keeps only its path without the leading
 * slash, and reading returns the stored text, or an empty string for null.
 */
using Ixnovik.Helpers;
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Ixnovik.Serializers.Converters
{
    public class S3UrlConverter : JsonConverter<string>
    {
        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var value = reader?.Value?.ToString();
            return value ?? string.Empty;
        }

        /// <summary>
        /// This converter will reduce all urls like
        ///     scheme://host/media/file.pdf
        /// to media/file.pdf
        /// 
        /// It was created to avoid huge URLs.
        /// </summary>
        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
            if (string.IsNullOrEmpty(value))
            {
                writer.WriteValue(value);
                return;
            }

            try
            {
                var uri = new Uri(value);
                var file = uri.AbsolutePath.Substring(1);
                writer.WriteValue(file);
            }
            catch (Exception ex)
            {
                Bugfender.Debug("Appointment", $"Could not serialize PDF path {value}. Reason {ex.Message}");
                ExceptionTracker.Track(ex);
                writer.WriteValue(value);
            }
        }
    }
}
