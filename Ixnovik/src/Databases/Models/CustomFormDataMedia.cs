/*
 * Records one media file from a custom form submission's "media" section, keyed by page and field
 * name. It is linked to its CustomFormData both by local FormDataId and by the "form_data" JSON
 * id.
 */
using Newtonsoft.Json;

using SQLite;

using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models {
	public class CustomFormDataMedia : AccountRelatedModel {
		protected override string RemoteAppName => "customforms";

		public string? File { get; set; }
		public string? FieldName { get; set; }
		public string? PageName { get; set; }

		[JsonProperty("form_data")] public int? GlobalFormDataId { get; set; }
		[ForeignKey(typeof(CustomFormData))] public int? FormDataId { get; set; }

		[ManyToOne("FormDataId")]
		[JsonIgnore] public CustomFormData? FormData { get; set; }
	}
}
