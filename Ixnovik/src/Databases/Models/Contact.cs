/*
 * Stores CRM contacts in the local SQLite database and maps them to and from JSON. Each related
 * record has two ids. The Global* id is the one read from the JSON key, such as "company". The
 * plain *Id column is the local foreign key behind the ManyToOne navigation property. Emails and
 * phones are loaded on demand by GetEmails and GetPhones, and the address and company by
 * GetAddress and GetCompany. The Phone and Email properties and the Update methods treat each
 * contact as having a single phone and a single email.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;

using SQLite;

using SQLiteNetExtensions.Attributes;

using Ixnovik.Serializers.Converters;

namespace Ixnovik.Databases.Models {
	public class Contact : AccountRelatedModel {
		protected override string RemoteAppName => "crm";

		[MaxLength(128)]
		public string Name { get; set; }

		[MaxLength(128)]
		public string JobDescription { get; set; } = string.Empty;

		/// <summary>
		/// Nothing in this class copies between GlobalCompanyId and CompanyId, so each one must be
		/// set on its own.
		/// </summary>
		[JsonProperty("company")] public int? GlobalCompanyId { get; set; }
		[ForeignKey(typeof(Company))] public int? CompanyId { get; set; }

		[ManyToOne("CompanyId")]
		[JsonIgnore] public Company? Company { get; set; }

		[JsonProperty("address")] public int? GlobalAddressId { get; set; }
		[ForeignKey(typeof(Address))] public int? AddressId { get; set; }

		[ManyToOne("AddressId")]
		[JsonIgnore] public Address? Address { get; set; }

		[JsonProperty("created_by")] public int? GlobalCreatedById { get; set; }
		[ForeignKey(typeof(User))] public int? CreatedById { get; set; }

		[ManyToOne("CreatedById")]
		[JsonIgnore] public User? CreatedBy { get; set; }

		[JsonConverter(typeof(DateConverter))] public DateTime CreationDate { get; set; }

		[OneToMany("ContactId")]
		[JsonIgnore] public List<Email> Emails { get; set; } = new List<Email>();

		[OneToMany("ContactId")]
		[JsonIgnore] public List<Phone> Phones { get; set; } = new List<Phone>();

		[OneToMany("ContactId")]
		[JsonIgnore] public List<Appointment>? Appointments { get; set; }

		/// <summary>
		/// Returns the first phone, or a new Phone when Phones is empty or null, and stamps it with
		/// this contact's Id. A new Phone is not added to the list, so changes to it only stick
		/// when passed through UpdatePhone.
		/// </summary>
		[Ignore, JsonIgnore] public Phone Phone {
			get {
				var phone = Phones?.FirstOrDefault() ?? new Phone();
				phone.ContactId = Id;
				return phone;
			}
		}

		[Ignore, JsonIgnore] public Email Email {
			get {
				var email = Emails?.FirstOrDefault() ?? new Email();
				email.ContactId = Id;
				return email;
			}
		}

		public override string ToString() {
			return Name;
		}

		/// <summary>
		/// Returns this company's contacts that are not soft-deleted, sorted by Name, or an empty
		/// list when there are none.
		/// </summary>
		public static Task<List<Contact>?> GetContactsFor(Company company) {
			using (var connection = IxnovikDatabase.GetAsyncConnection()) {
				return connection.Table<Contact>()
					.Where(contacts => contacts.CompanyId == company.Id && contacts.WasDeleted == false)
					.OrderBy(contact => contact.Name)
					.ToListAsync();
			}
		}

		/// <summary>
		/// When IsCreating is set, Emails is left untouched. Otherwise the whole list is replaced
		/// with the non-deleted Email rows whose ContactId matches this Id.
		/// </summary>
		public async Task GetEmails() {
			if (IsCreating) {
				return;
			}

			using (var connection = IxnovikDatabase.GetAsyncConnection()) {
				var emails = await connection.Table<Email>()
					.Where(e => e.ContactId == Id && e.WasDeleted == false)
					.ToListAsync();

				Emails = emails;
			}
		}

		public async Task GetPhones() {
			if (IsCreating) {
				return;
			}

			using (var connection = IxnovikDatabase.GetAsyncConnection()) {
				var phones = await connection.Table<Phone>()
					.Where(e => e.ContactId == Id && e.WasDeleted == false)
					.ToListAsync();

				Phones = phones;
			}
		}

		/// <summary>
		/// Passes the property name to Db.GetChild, and nameof keeps that string in step with the
		/// Address property.
		/// </summary>
		public async Task GetAddress() {
			await Db.GetChild(this, nameof(Address));
		}

		public async Task GetCompany() {
			await Db.GetChild(this, nameof(Company));
		}

		/// <summary>
		/// Reuses the first existing phone object when there is one. Every other phone is dropped
		/// from the list, so Phones ends with exactly one entry.
		/// </summary>
		public void UpdatePhone(string phoneNumber) {
			var phone = Phone;
			phone.PhoneNumber = phoneNumber;
			phone.ContactId = Id;
			Phones.Clear();
			Phones.Add(phone);
		}

		public void UpdateEmail(string emailAddress) {
			var email = Email;
			email.EmailAddress = emailAddress;
			email.ContactId = Id;
			Emails.Clear();
			Emails.Add(email);
		}

		/// <summary>
		/// Counts the non-deleted contacts whose CreatedById equals user.Id, which is bound to the
		/// ? placeholder.
		/// </summary>
		public static Task<int> CreatedByUserCount(User user) {
			using (var connection = IxnovikDatabase.GetAsyncConnection()) {
				return connection.ExecuteScalar<int>(@"
					SELECT COUNT(DISTINCT Id)
					FROM Contact
					WHERE WasDeleted = 0
					AND CreatedById = ?
					", user.Id);
			}
		}
	}
}
