/*
 * Logs a device activity. The timestamp is set at construction from DateTime.Now, which is local
 * time, not UTC, and the class carries the NoConverter JSON attribute.
 */
using System;
using System.Diagnostics;

using Ixnovik.Serializers.Converters;

using Newtonsoft.Json;

using SQLite;

namespace Ixnovik.Databases.Models {
	[JsonConverter(typeof(NoConverter))]
	public class DeviceActivity : BaseModel {
		public DateTime Timestamp { get; set; }
		public string? Activity { get; set; }
		public string? DeviceId { get; set; }

		public DeviceActivity() {
			Timestamp = DateTime.Now;
		}
	}
}
