/*
 * Holds a feed entry under remote app "feed": the time, rendered content, a user picture and a
 * private flag.
 */
using Ixnovik.Serializers.Converters;

using Newtonsoft.Json;

using System;

namespace Ixnovik.Databases.Models {
	public class Feed : AccountRelatedModel {
		protected override string RemoteAppName => "feed";

		public DateTime FeedTime { get; set; }
		public string? Rendered { get; set; }
		public string? UserPicture { get; set; }		
		public bool IsPrivate { get; set; }
	}
}
