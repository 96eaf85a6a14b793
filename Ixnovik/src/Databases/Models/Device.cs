/*
 * Describes an app install: the device id, app and OS versions, creation time and a Blocked flag.
 * UserId comes from the "user" JSON key, while LocalUserId is the local column behind the User
 * relation.
 */
using System;

using Newtonsoft.Json;

using SQLite;

using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models {
	public class Device : AccountRelatedModel {
		protected override string RemoteAppName => "mobile";

		[JsonProperty("user")] public int? UserId { get; set; }
		public int? LocalUserId { get; set; }

		[ManyToOne("LocalUserId")]
		[JsonIgnore] public User? User { get; set; }

		[MaxLength(50)] public string? DeviceId { get; set; }
		public string? AppVersion { get; set; }
		public int AppBuild { get; set; }
		public string? Os { get; set; }
		public string? OsVersion { get; set; }
		public DateTime CreationAt { get; set; }
		public bool Blocked { get; set; }
	}
}
