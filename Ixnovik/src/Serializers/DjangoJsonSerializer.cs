/*
 * Json.NET serializer whose only customization is installing a new DjangoContractResolver as its
 * contract resolver.
 */
using Ixnovik.Serializers.Resolvers;
using Newtonsoft.Json;

namespace Ixnovik.Serializers
{
    public class DjangoJsonSerializer : JsonSerializer
    {
        public DjangoJsonSerializer() : base()
        {
            DjangoContractResolver contractResolver = new DjangoContractResolver();
            this.ContractResolver = contractResolver;
        }
    }
}
