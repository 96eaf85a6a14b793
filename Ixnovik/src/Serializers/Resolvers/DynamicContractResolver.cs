/*
 * Json.NET contract resolver that limits a type's serialized properties to a given list of names,
 * keeping all of them when the list is empty, and always drops ignored ones. It also exposes the
 * resulting property list and the property named "pk" from the most recently resolved type.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ixnovik.Serializers.Resolvers
{
    public class DynamicContractResolver : DefaultContractResolver
    {
        protected List<string> Fields { get; set; }
        public IList<JsonProperty> Properties { get; private set; }
        public JsonProperty PkProperty { get; private set; }

        /// <summary>
        /// Calling with no names gives an empty list, so every property that is not ignored is
        /// kept.
        /// </summary>
        public DynamicContractResolver(params string[] fields)
        {
            ParseFields(fields);
        }

        protected virtual void ParseFields(IEnumerable<string> fields)
        {
            this.Fields = new List<string>(fields);
        }

        protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
        {
            var BaseProperties = base.CreateProperties(type, memberSerialization);

            // cache the pk property
            PkProperty = BaseProperties.Where(item => item.PropertyName == "pk").FirstOrDefault();

            if (Fields.Count == 0)
            {
                this.Properties = BaseProperties;
            }
            else
            {
                // Matching uses the serialized PropertyName, case-sensitively. Example: fields
                // "pk" and "name" keep only those two properties.
                this.Properties = BaseProperties
                    .Where(prop => Fields.Contains(prop.PropertyName))
                    .ToList();
            }

            // Always remove ignored properties (i.e. use JsonIgnore with each property)
            this.Properties = this.Properties
                .Where(prop => !prop.Ignored)
                .ToList();

            return this.Properties;
        }
    }
}
