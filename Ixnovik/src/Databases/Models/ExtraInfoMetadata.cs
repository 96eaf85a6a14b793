/*
 * Describes an extra info field by title, name, type and specification text, with DisplayOrder for
 * ordering and MaxLength limits on the text columns.
 */
using Ixnovik.Serializers.Converters;

using Newtonsoft.Json;

using SQLite;

using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models {
	public class ExtraInfoMetadata : AccountRelatedModel {
		protected override string RemoteAppName => "crm";
		
		[MaxLength(512)]
		public string? Title { get; set; }

		[MaxLength(512)]
		public string? Name { get; set; }

		[MaxLength(128)]
		public string? InfoType { get; set; }

		public string? Specification { get; set; }

		public int DisplayOrder { get; set; }
	}
}
