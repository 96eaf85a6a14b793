/*
 * Sets snake-case property naming and converts the field names passed to the constructor into
 * snake case as well.
 */
using System.Collections.Generic;
using System.Linq;
using Ixnovik.Extensions;
using Newtonsoft.Json.Serialization;

namespace Ixnovik.Serializers.Resolvers{

	public class DjangoContractResolver : DynamicContractResolver{

		public DjangoContractResolver(params string[] fields) : base(fields)
        {
			this.NamingStrategy = new SnakeCaseNamingStrategy();
		}

		protected override void ParseFields(IEnumerable<string> fields)
		{
			// Fields is replaced, not appended to, with one snake-cased entry per input name.
			this.Fields = fields.Select((item) => item.ToSnakeCase()).ToList();
		}
	}
}
