/*
 * Builds a model's remote name as app name, a dot and the lowercased type name, so "crm" and a
 * type named Contact give "crm.contact".
 */
using Newtonsoft.Json;

using SQLite;

namespace Ixnovik.Databases.Models {
	public abstract class DjangoBaseModel : BaseModel {
		[JsonIgnore] protected abstract string RemoteAppName { get; }

		[JsonIgnore] public string RemoteModelName { get { return RemoteAppName + '.' + GetType().Name.ToLower(); } }
	}
}
