/*
 * Holds a submitted custom form's answers as JSON text in Data, kept in step with the parsed
 * FormData object. Save strips the "temporary" key. It also splits any "media" section into
 * separate CustomFormDataMedia rows, saved after this record so that they can carry its Id.
 */
using Ixnovik.Serializers.Converters;

using Humanizer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shiny.Jobs;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace Ixnovik.Databases.Models {
	public class CustomFormData : AccountRelatedModel {
		private string? data;

		protected override string RemoteAppName => "customforms";

		[JsonProperty("form")] public int? GlobalFormId { get; set; }
		[ForeignKey(typeof(CustomForm))] public int? FormId { get; set; }

		[ManyToOne("FormId")]
		[JsonIgnore] public CustomForm? Form { get; set; }

		[JsonConverter(typeof(JsonValueConverter), nameof(JsonValueConverter.WriteDefaultObject))]
		public string? Data {
			get {
				return data;
			}
			set {
				data = value;
				ParseJson();
			}
		}

		[JsonIgnore, Ignore] public JObject? FormData { get; set; }

		/// <summary>
		/// Example: for Data {"a":1,"temporary":2,"media":{"p1":{"photo":"x.jpg"}}}, {"a":1} is
		/// stored. One media row is then saved with PageName "p1", FieldName "photo" and File
		/// "x.jpg".
		/// </summary>
		public override async Task Save(bool sync = true, bool syncCreate = false) {
			ParseJson();
			FormData?.Remove("temporary");
			var medias = FormData?["media"];
			if (medias is not null) {
				FormData?.Remove("media");
				Data = FormData?.ToString();

				await base.Save(sync, syncCreate);

				await SaveMedias(FormData!, medias);
			}
			else {
				// Writes FormData back into Data, so the removal of "temporary" is persisted too.
				DeserializeJson();
				await base.Save(sync, syncCreate);
			}
		}

		public void DeserializeJson() {
			if (FormData is not null)
				Data = FormData.ToString();
		}

		/// <summary>
		/// Null or empty Data clears FormData. JObject.Parse throws when the text is not valid JSON
		/// or is not an object.
		/// </summary>
		public void ParseJson() {
			if (string.IsNullOrEmpty(Data)) {
				FormData = null;
				return;
			}
			FormData = JObject.Parse(Data);
		}

		/// <summary>
		/// Expects media to be an object of page objects whose properties map field names to file
		/// values. Any other shape makes a cast, or the null-forgiving Name access, throw.
		/// </summary>
		private async Task SaveMedias(JObject data, JToken medias) {
			foreach (var p in medias) {
				var pageName = (p as JProperty)!.Name;
				foreach (var m in p.First) {
					var sub = (JProperty)m;
					var media = new CustomFormDataMedia {
						FormDataId = Id,
						File = sub.Value.ToString(),
						FieldName = sub.Name,
						PageName = pageName
					};
					await media.Save();
				}
			}
		}

		/// <summary>
		/// Reads the value at "page.field". It returns null when the path is missing, or when
		/// SelectToken or the string cast throws, for example on an object value.
		/// </summary>
		private static string? GetMediaType(JObject data, string pageName, string fieldName) {
			try {
				return (string?)data.SelectToken($"{pageName}.{fieldName}");
			}
			catch {
				return null;
			}
		}
	}
}
