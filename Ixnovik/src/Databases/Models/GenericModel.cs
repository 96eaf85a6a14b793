/*
 * Abstract base for models whose owner varies in type. It exposes the owner through ObjectId,
 * GlobalObjectId and ContentType, and is serialized by GenericDjangoConverter.
 */
using Ixnovik.Serializers.Converters;

using Newtonsoft.Json;

using SQLiteNetExtensions.Attributes;

using SQLite;


namespace Ixnovik.Databases.Models {
	[JsonConverter(typeof(GenericDjangoConverter))]
	public abstract class GenericModel : AccountRelatedModel {
		public abstract int? ObjectId { get; set; }
		public abstract int? GlobalObjectId { get; set; }
		public abstract string? ContentType { get; set; }

	}
}
