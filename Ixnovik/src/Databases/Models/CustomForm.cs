/*
 * Holds form definitions whose JSON text sits in the Definition column. Setting Definition parses
 * it into FormDefinition and reads the "title" key. When JSON is deserialized, the "definition"
 * object fills FormDefinition. OnDeserialized then writes it back through the Definition setter,
 * which parses it again, so the text and the object agree.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SQLite;

using System;
using System.Collections;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;


namespace Ixnovik.Databases.Models {
	public class CustomForm : AccountRelatedModel {
		private string? definition;
		private string? title;

		protected override string RemoteAppName => "customforms";

		[MaxLength(128)]
		public string Name { get; set; }

		[JsonIgnore] public string? Definition {
			get {
				return definition;
			}
			set {
				definition = value;
				ParseJson();
			}
		}

		[JsonProperty("definition"), Ignore] public JObject FormDefinition { get; set; }

		/// <summary>
		/// Caches on first read. When the definition has no "title" key, Value returns null and
		/// Name is used. A later change to Name does not change an already cached title.
		/// </summary>
		[JsonIgnore] public string Title {
			get {
				title = title ?? Name;

				return title;
			}
		}

		public override string ToString() {
			return Name;
		}

		private void ParseJson() {
			if (!string.IsNullOrEmpty(Definition)) {
				FormDefinition = JObject.Parse(Definition);
				// nameof(title) is the string "title", so this reads the definition's "title" key.
				title = FormDefinition.Value<string>(nameof(title));
			}
		}

		[OnDeserialized]
		void OnDeserialized(StreamingContext context) {
			Definition = FormDefinition.ToString();
		}

		public static async Task<CustomForm?> GetFormByName(string name) {

			using (var conn = IxnovikDatabase.GetAsyncConnection()) {
				return await conn.Table<CustomForm>()
					.Where(f => f.Name == name && !f.WasDeleted)
					.FirstOrDefaultAsync();
			}
		}

		public static async Task<CustomForm?> GetVisitForm() {
			return await GetFormByName("visit-form");
		}

		/// <summary>
		/// Sorting by Title happens in memory, after the non-deleted rows are loaded.
		/// </summary>
		public static async Task<IEnumerable?> GetAll() {
			using (var conn = IxnovikDatabase.GetAsyncConnection()) {
				var forms = await conn.Table<CustomForm>()
					.Where(f => !f.WasDeleted)
					.ToListAsync();

				return forms.OrderBy(i => i.Title).ToList();
			}
		}
	}
}
