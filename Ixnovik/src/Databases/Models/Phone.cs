/*
 * Stores a phone number that belongs to one of four owners: a contact, a user profile, a company
 * or an address. It lets generic sync code treat that owner as a single object through the
 * GlobalObjectId, ObjectId and ContentType overrides. When several owner ids are set, the getters
 * all use the same precedence: contact, then user profile, then company, then address. The two id
 * setters route a value to the field that ContentType names. ContentType is recomputed from the
 * ids on each read, so an existing owner id decides where a new value goes.
 */
using SQLiteNetExtensions.Attributes;
using SQLite;
using Newtonsoft.Json;
using Ixnovik.Serializers.Converters;

namespace Ixnovik.Databases.Models
{
	public class Phone : GenericModel
	{
		/// <summary>
		/// Backs ContentType. The getter overwrites it whenever an owner id is set, so a value set
		/// directly survives only while no owner ids are set.
		/// </summary>
		private string contentType;

		protected override string RemoteAppName => "crm";

		[MaxLength (32)]
		public string PhoneNumber {
			get;
			set;
		}

		[MaxLength (64)]
		[JsonConverter(typeof(StringEmptyConverter))]
		public string Observations {
			get;
			set;
		}

		[JsonProperty ("address")]
		public int? GlobalAddressId {
			get;
			set;
		}

		[ForeignKey (typeof (Address))]
		public int? AddressId {
			get;
			set;
		}

		[ManyToOne (nameof (AddressId))]
		[JsonIgnore]
		public Address Address { get; set; }

		[JsonProperty ("company")]
		public int? GlobalCompanyId {
			get;
			set;
		}

		[ForeignKey (typeof (Company))]
		public int? CompanyId {
			get;
			set;
		}

		[ManyToOne (nameof (CompanyId))]
		[JsonIgnore]
		public Company Company { get; set; }

		[JsonProperty ("contact")]
		public int? GlobalContactId {
			get;
			set;
		}

		[ForeignKey (typeof (Contact))]
		public int? ContactId {
			get;
			set;
		}

		[ManyToOne (nameof (ContactId))]
		[JsonIgnore]
		public Contact Contact { get; set; }

		[JsonProperty ("userprofile")]
		public int? GlobalUserProfileId {
			get;
			set;
		}

		[ForeignKey (typeof (User))]
		public int? UserProfileId {
			get;
			set;
		}

		[ManyToOne (nameof (UserProfileId))]
		[JsonIgnore]
		public User UserProfile { get; set; }

		/// <summary>
		/// The getter checks contact, then user profile, then company, then address, and the first
		/// non-null wins; the setter writes only the field chosen by ContentType and does nothing
		/// for an unknown type.
		/// </summary>
		[Ignore]
		public override int? GlobalObjectId {
			get {
				if (GlobalContactId != null) {
					return GlobalContactId;
				} else if (GlobalUserProfileId != null) {
					return GlobalUserProfileId;
				} else if (GlobalCompanyId != null) {
					return GlobalCompanyId;
				} else {
					return GlobalAddressId;
				}
			}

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

		[Ignore]
		[JsonIgnore]
		public override int? ObjectId {
			get {
				if (ContactId != null) {
					return ContactId;
				} else if (UserProfileId != null) {
					return UserProfileId;
				} else if (CompanyId != null) {
					return CompanyId;
				} else {
					return AddressId;
				}
			}
			// Routes by the current ContentType, not by which id is set. For example, with
			// ContactId 4 already set, assigning 9 here makes ContentType "crm.contact", so
			// ContactId becomes 9 even if "crm.company" was stored before.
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
		/// Later checks overwrite earlier ones, so contact wins over user profile, company and
		/// address, the same order as ObjectId. With no ids set, the last stored value is returned.
		/// </summary>
		[Ignore]
		[JsonProperty(Order = 0)]
		public override string ContentType {
			// With AddressId 2 and CompanyId 5 set, the address check runs first and the company
			// check replaces it, giving "crm.company".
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
