/*
 * Extends the model/pk/fields reading with the two generic-relation fields. For a GenericModel it
 * copies content_type and object_id from the flattened Data left by the base read, using null as
 * the fallback, then pairs keys again with them set; other models are returned unchanged.
 */
using Ixnovik.Databases.Models;
using Ixnovik.Extensions;
using Newtonsoft.Json;
using System;

namespace Ixnovik.Serializers.Converters
{
    public class GenericDjangoConverter : DjangoJsonConverter
    {
        public override DjangoBaseModel ReadJson(JsonReader reader, Type objectType, DjangoBaseModel existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var instance = base.ReadJson(reader, objectType, existingValue, hasExistingValue, serializer);

            if (!(instance is GenericModel))
                return instance;

            var generic = instance as GenericModel;
            generic.ContentType = Data.GetValueOrDefault<string>("content_type", null);
            generic.GlobalObjectId = Data.GetValueOrDefault<int?>("object_id", null);

            PairKeys(instance);

            return generic;
        }
    }
}
