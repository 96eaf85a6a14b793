using System;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using Ixnovik.Databases.Models;
using Ixnovik.Annotations;

namespace Ixnovik.Serializers.Converters
{
    /// <summary>
    /// This converter is used when we don't want to allow a property
    /// to be serialized itself using the default object to string conversion
    /// This is used when a property type is another model and we want the 
    /// FK column (the actual model ID) or the GFK object (when is a generic model)
    /// to be serialized instead.
    /// </summary>
    public class NoConverter : JsonConverter
    {
        /// <summary>
        /// With CanRead and CanWrite false, Newtonsoft falls back to its default handling and never
        /// calls the throwing members below.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanRead => false;

        /// <summary>
        /// Only meant to be attached to a property directly, never added to a serializer's
        /// converter list, where CanConvert would throw.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
