/*
 * Stores an email address that belongs to exactly one kind of owner: a contact, a user profile, a
 * company or an address. GlobalObjectId, ObjectId and ContentType present that owner in a generic
 * form. The getters derive it from whichever id is set, and the setters route a value to the id
 * matching ContentType.
 */
using Ixnovik.Serializers.Converters;

using Newtonsoft.Json;

using SQLite;

using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models {
	public class Email : GenericModel {
		protected override string RemoteAppName => "crm";
		private string? contentType;

		[MaxLength(75)]
		public string EmailAddress { get; set; }

		[JsonProperty("address")] public int? GlobalAddressId { get; set; }
		[ForeignKey(typeof(Address))] public int? AddressId { get; set; }

		[ManyToOne("AddressId")]
		[JsonIgnore] public Address? Address { get; set; }

		[JsonProperty("company")] public int? GlobalCompanyId { get; set; }
		[ForeignKey(typeof(Company))] public int? CompanyId { get; set; }

		[ManyToOne("CompanyId")]
		[JsonIgnore] public Company? Company { get; set; }

		[JsonProperty("contact")] public int? GlobalContactId { get; set; }
		[ForeignKey(typeof(Contact))] public int? ContactId { get; set; }

		[ManyToOne("ContactId")]
		[JsonIgnore] public Contact? Contact { get; set; }

		/// <summary>
		/// Unlike the other Global ids, this has no JSON key of its own. It can be set through
		/// GlobalObjectId when ContentType is "common.userprofile".
		/// </summary>
		[JsonIgnore] public int? GlobalUserProfileId { get; set; }
		[ForeignKey(typeof(User))] public int? UserProfileId { get; set; }

		[ManyToOne("UserProfileId")]
		[JsonIgnore] public User? UserProfile { get; set; }

		[Ignore, JsonProperty(Order = 1)]
		public override int? GlobalObjectId {
			get {
				// Reads the first id that is set, so order matters when more than one is set:
				// contact, user profile, company, address.
				return GlobalContactId ?? GlobalUserProfileId ?? GlobalCompanyId ?? GlobalAddressId;
			}
			// Only the id that matches ContentType is written. With no ids set and no stored
			// content type, ContentType is null and the value is dropped, so ContentType must be
			// set first. Example: ContentType "crm.company" then 7 sets GlobalCompanyId to 7. The
			// JSON Order values put ContentType before this property.
			set {
				switch (ContentType) {
					case "crm.address":
						GlobalAddressId = value;
						break;
					case "crm.contact":
						GlobalContactId = value;
						break;
					case "crm.company":
						GlobalCompanyId = value;
						break;
					case "common.userprofile":
						GlobalUserProfileId = value;
						break;
				}
			}
		}

		[Ignore, JsonIgnore]
		public override int? ObjectId {
			get {
				return ContactId ?? UserProfileId ?? CompanyId ?? AddressId;
			}
			set {
				switch (ContentType) {
					case "crm.address":
						AddressId = value;
						break;
					case "crm.contact":
						ContactId = value;
						break;
					case "crm.company":
						CompanyId = value;
						break;
					case "common.userprofile":
						UserProfileId = value;
						break;
				}
			}
		}

		/// <summary>
		/// The getter also overwrites the stored field, so a value given to the setter only lasts
		/// while no id is set. Example: setting "crm.address" while ContactId is 3 reads back as
		/// "crm.contact".
		/// </summary>
		[Ignore, JsonProperty(Order = 0)] public override string? ContentType {
			// Each later check overrides an earlier one, so the contact wins over the user
			// profile, then the company, then the address. Note this order matches the
			// ObjectId precedence.
			get {
				if (GlobalAddressId != null || AddressId != null) {
					contentType = "crm.address";
				}
				if (GlobalCompanyId != null || CompanyId != null) {
					contentType = "crm.company";
				}
				if (GlobalUserProfileId != null || UserProfileId != null) {
					contentType = "common.userprofile";
				}
				if (GlobalContactId != null || ContactId != null) {
					contentType = "crm.contact";
				}
				return contentType;
			}
			set {
				contentType = value;
			}
		}
	}
}
