/*
 * Models a postal address that belongs either to a company or to the account itself. Suggestions,
 * visits, emails, phones, locations and contacts link to it by AddressId. Formatting properties
 * build display strings from the fields. The static queries read non-deleted addresses through the
 * local async connection, choosing a company's rows, a contact's company's rows or account-only
 * rows.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Extensions;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models
{
    public class Address : AccountRelatedModel
    {
        protected override string RemoteAppName => "crm";

        /// <summary>
        /// Server company id under JSON key "company". GetAddressesFor(Company) treats a null here,
        /// together with a null CompanyId, as an account address.
        /// </summary>
        [JsonProperty(PropertyName = "company")]
        public int? GlobalCompanyId { get; set; }

        [MaxLength(128)]
        public string Name { get; set; } = string.Empty;

        [MaxLength(128)]
        public string StreetName { get; set; } = string.Empty;

        [MaxLength(16)]
        public string Number { get; set; } = string.Empty;

        [MaxLength(128)]
        public string City { get; set; } = string.Empty;

        [MaxLength(128)]
        public string State { get; set; } = string.Empty;

        /// <summary>
        /// Unlike the other text fields, this defaults to "BR" instead of an empty string.
        /// </summary>
        [MaxLength(128)]
        public string Country { get; set; } = "BR";

        [MaxLength(16)]
        public string ZipCode { get; set; } = string.Empty;

        [MaxLength(64)]
        public string Complement { get; set; } = string.Empty;

        [MaxLength(50)]
        public string VatIdentification { get; set; } = string.Empty;

        [ForeignKey(typeof(Company))]
        public int? CompanyId { get; set; }

        [ManyToOne(nameof(CompanyId))]
        [JsonIgnore]
        public Company Company { get; set; }

        [OneToMany("AddressId")]
        [JsonIgnore]
        public List<Suggestion> Suggestions { get; set; }

        [OneToMany("AddressId")]
        [JsonIgnore]
        public List<Visit> Visits { get; set; }

        [OneToMany("AddressId")]
        [JsonIgnore]
        public List<Email> Emails { get; set; }

        [OneToMany("AddressId")]
        [JsonIgnore]
        public List<Phone> Phones { get; set; }

        [OneToMany("AddressId")]
        [JsonIgnore]
        public List<Location> Locations { get; set; }

        [OneToMany("AddressId")]
        [JsonIgnore]
        public List<Contact> Contacts { get; set; }

        [JsonIgnore]
        public string CanonicalAddress
        {
            get
            {
                // Example: StreetName "Rua A", Number "10", empty Complement, City "X", State "SP"
                // and ZipCode "01000" give "Rua A, 10 - X, SP. CEP 01000".
                var address = StreetName;
                address += $", {Number}";

                if (!string.IsNullOrEmpty(Complement)) {
                    address += $", {Complement}";
                }

                address += $" - {City}";
                address += $", {State}";

                if (!string.IsNullOrEmpty(ZipCode)) {
                    address += $". CEP {ZipCode}";
                }

                return address;
            }
        }

        [JsonIgnore]
        public string SimpleInfo =>
            StreetName + ", " + Number + " " + (!string.IsNullOrEmpty(Complement) ? "," + Complement : "") + " - " +
            City + ", " + State;

        [JsonIgnore]
        public string FullInfo => Name + "\n" + CanonicalAddress;

        [JsonIgnore]
        public Location MainLocation
        {
            // Returns null when Locations was never loaded or is empty; otherwise it returns the
            // last element in loaded order.
            get {
                if (Locations == null) {
                    return null;
                }

                if (Locations.Count == 0) {
                    return null;
                }
                
                return Locations.Last();
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public static Task<IEnumerable> GetAddressesFor(Company company)
        {
            // A null or unsaved company (Id 0) gets an empty list without touching the database.
            if (company == null || company.Id == 0) {
                return Task.FromResult<IEnumerable>(new List<Address>());
            }

            using var conn = IxnovikDatabase.GetAsyncConnection();

            // Returns the company's own addresses plus the account's addresses, sorted by Name.
            return conn.Table<Address>()
                .Where(addresses =>
                    // Account addressses or only company addresses.
                    ((addresses.CompanyId == company.Id) || (addresses.GlobalCompanyId == null && addresses.CompanyId == null)) &&
                    addresses.WasDeleted == false).OrderBy(a => a.Name)
                .ToListAsync().ToEnumerable<List<Address>>();
        }

        public static Task<IEnumerable> GetAddressesFor(Contact contact)
        {
            // A contact with no company has nothing to match, so it gets an empty list.
            if (contact == null || !contact.CompanyId.HasValue) {
                return Task.FromResult<IEnumerable>(new List<Address>());
            }

            using var conn = IxnovikDatabase.GetAsyncConnection();

            return conn.Table<Address>()
                .Where(addresses =>
                    addresses.CompanyId == contact.CompanyId &&
                    addresses.WasDeleted == false)
                .ToListAsync().ToEnumerable<List<Address>>();
        }

        public static Task<IEnumerable> GetAccountAddresses()
        {
            using var conn = IxnovikDatabase.GetAsyncConnection();

            // Account addresses here are those with no local CompanyId; unlike
            // GetAddressesFor(Company), GlobalCompanyId is not checked.
            return conn.Table<Address>()
                .Where(addresses =>
                    addresses.CompanyId == null &&
                    addresses.WasDeleted == false)
                .ToListAsync().ToEnumerable<List<Address>>();
        }
    }
}
