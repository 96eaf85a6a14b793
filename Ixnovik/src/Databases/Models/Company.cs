/*
 * Holds the CRM company record: its own columns plus one-to-many lists such as addresses,
 * contacts, emails and phones. Those lists are not stored as columns and are filled on demand by
 * the Get* loaders. Static helpers run raw SQL on the Company table, and the permission-aware ones
 * join CompanyPermission so that non-managers see only companies for which they hold a live
 * permission row. Phone and Email expose the first loaded entry as an editable object. UpdatePhone
 * and UpdateEmail replace the loaded list with that single entry, so the matching loader must run
 * first for an existing entry to be reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Ixnovik.Extensions;
using Ixnovik.Serializers.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models
{
    public class Company : AccountRelatedModel
    {
        /// <summary>
        /// Soft-deleted and inactive companies are excluded, and UPPER makes the brand-name sort
        /// ignore case.
        /// </summary>
        private static string AllActiveQuery = @"
            SELECT * FROM Company 
            WHERE WasDeleted = 0 AND IsActive = 1
            ORDER BY UPPER(BrandName)
            ";

        /// <summary>
        /// DISTINCT lists a company once even when the user holds several permission rows for it;
        /// the single ? takes the user's local Id.
        /// </summary>
        private static string AllActiveAllowedToUserQuery = @"
            SELECT DISTINCT C.* FROM Company C, CompanyPermission CP
            WHERE C.WasDeleted = 0 AND C.IsActive = 1
            AND CP.CompanyId = C.Id
            AND CP.UserId = ?
            AND CP.WasDeleted = 0
            ORDER BY UPPER(C.BrandName)
            ";

        protected override String RemoteAppName
        {
            get { return "crm"; }
        }
        
		[MaxLength(128)]
		public string OfficialName { get; set; }
        
		[MaxLength(128)]
		public string BrandName { get; set; }
        
		[MaxLength(256)]
		public string Description { get; set; }
        
		[MaxLength(128)]
		public string Website { get; set; }
		
        public DateTime CreatedAt { get; set; } = DateTime.Now;
		
        /// <summary>
        /// Server key of the creator as sent in JSON, separate from the local CreatedById below.
        /// </summary>
        [JsonProperty("created_by")]
		public int? GlobalCreatedById { get; set; }
		
        [ForeignKey(typeof(User))]
		public int? CreatedById { get; set; }
		
        /// <summary>
        /// Save copies this user's local Id into CreatedById once the user is set and has been
        /// saved.
        /// </summary>
        [ManyToOne(nameof(CreatedById)), JsonIgnore]
		public User CreatedBy { get; set; }

        [Indexed]
        public bool IsActive { get; set; } = true;
        
        /// <summary>
        /// Ignore keeps these lists out of the Company table; each stays empty until its matching
        /// Get* method loads it.
        /// </summary>
        [Ignore, JsonIgnore]
		[OneToMany(nameof(Address.CompanyId))]
		public List<Address> Addresses { get; set; } = new List<Address>();

        [Ignore, JsonIgnore]
        [OneToMany(nameof(Contact.CompanyId))]
        public List<Contact> Contacts { get; set; } = new List<Contact>();

        [Ignore, JsonIgnore]
        [OneToMany(nameof(Opportunity.CompanyId))]
        public List<Opportunity> Opportunities { get; set; } = new List<Opportunity>();

        [Ignore, JsonIgnore]
        [OneToMany(nameof(Suggestion.CompanyId))]
        public List<Suggestion> Suggestions { get; set; } = new List<Suggestion>();
      
        [Ignore, JsonIgnore]
        [OneToMany(nameof(Appointment.CompanyId))]
        public List<Appointment> Appointments { get; set; } = new List<Appointment>();
        
        [Ignore, JsonIgnore]
        [OneToMany(nameof(Email.CompanyId))]
		public List<Email> Emails { get; set; } = new List<Email>();
        
        [Ignore, JsonIgnore]
        [OneToMany(nameof(Phone.CompanyId))]
		public List<Phone> Phones { get; set; } = new List<Phone>();
        
        [Ignore, JsonIgnore]
        [OneToMany(nameof(Note.CompanyId))]
        public List<Note> Notes { get; set; } = new List<Note>();

        [Ignore, JsonIgnore]
        [OneToMany(nameof(TagAttribution.CompanyId))]
        public List<TagAttribution> TagAttributions { get; set; } = new List<TagAttribution>();
        
        /// <summary>
        /// CreatedAt and IsActive repeat their initializers, while Description and Website start as
        /// empty strings rather than null.
        /// </summary>
        public Company () 
            : base() 
        {
            this.IsActive = true;
            this.CreatedAt = DateTime.Now;
            this.Description = string.Empty;
            this.Website = string.Empty;
        }

        public override string ToString()
        {
            // Returns null when BrandName has not been set.
            return this.BrandName;
        }
        
        [Ignore, JsonIgnore]
        public Phone Phone
        {
            get
            {
                // Returns the first loaded phone, or a new unsaved one when the list is null or
                // empty. The CompanyId assignment also changes that first list entry, and it
                // writes 0 if this company has not been saved yet.
                var p = Phones != null? Phones.FirstOrDefault() : new Phone();
                if(p == null) {
                    p = new Phone();
                }
                p.CompanyId = this.Id;
                return p;
            }
        }
        
        [Ignore, JsonIgnore]
        public Email Email
        {
            get
            {
                // Same fallback as Phone: the first loaded email or a new one, with its CompanyId
                // overwritten by this company's Id.
                var e = Emails != null? Emails.FirstOrDefault() : new Email();
                if(e == null) {
                    e = new Email();
                }
                e.CompanyId = this.Id;
                return e;
            }
        }

        public async Task GetEmails()
        {
            using(var connection = IxnovikDatabase.GetAsyncConnection())
            {
                // Only rows not soft-deleted are loaded, and the result replaces the whole list
                // rather than merging into it.
                var list = await connection.Table<Email>()
                        .Where(e => e.CompanyId == this.Id && e.WasDeleted == false)
                        .ToListAsync();
                this.Emails = list;
            }
        }
        
        public async Task GetPhones()
        {
            using(var connection = IxnovikDatabase.GetAsyncConnection())
            {
                var list = await connection.Table<Phone>()
                        .Where(e => e.CompanyId == this.Id && e.WasDeleted == false)
                        .ToListAsync();
                this.Phones = list;
            }
        }

        public async Task GetAddresses()
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                // Ordered by Name so the list comes back in display order.
                var list = await connection.Table<Address>()
                    .Where(e => e.CompanyId == this.Id && e.WasDeleted == false)
                    .OrderBy(a => a.Name)
                    .ToListAsync();

                this.Addresses = list;
            }
        }

        public async Task GetOpportunities()
        {
            // An unsaved company gets an empty list without querying the database.
            if (this.IsCreating)
            {
                this.Opportunities = new List<Opportunity>();
                return;
            }
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                // Inactive opportunities are excluded as well as deleted ones.
                var list = await connection.Table<Opportunity>()
                    .Where(e => e.CompanyId == this.Id && 
                                e.WasDeleted == false &&
                                e.IsActive == true)
                    .ToListAsync();

                this.Opportunities = list;
            }
        }

        public async Task GetContacts()
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                var list = await connection.Table<Contact>()
                    .Where(e => e.CompanyId == this.Id && e.WasDeleted == false)
                    .ToListAsync();

                this.Contacts = list;
            }
        }
        
        public async Task GetTagAttributions()
        {
            // The lookup is delegated to TagAttribution.GetFor, and its result replaces the list.
            this.TagAttributions = await TagAttribution.GetFor(this);
        }
        
        /// <summary>
        /// Counts the same set of rows that AllActiveQuery returns.
        /// </summary>
        public static Task<int> CountActive()
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                var query = @"SELECT COUNT(*) FROM Company WHERE WasDeleted = 0 AND IsActive = 1";
                return connection.ExecuteScalar<int>(query);
            }
        }

        public static async Task<IEnumerable> GetAllActive()
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                var companies = await conn.Query<Company>(AllActiveQuery);
                return companies;
            }
        }

        /// <summary>
        /// Unlike GetAllActiveAllowedToUser, this count applies the permission join to every user,
        /// managers included.
        /// </summary>
        public static async Task<int> CountAllowedActive(User user)
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                return await conn.ExecuteScalar<int>(@"
                    SELECT COUNT(DISTINCT C.Id)
                    FROM Company C, CompanyPermission CP
                    WHERE C.WasDeleted = 0 AND C.IsActive = 1
                    AND CP.CompanyId = C.Id
                    AND CP.UserId = ?
                    AND CP.WasDeleted = 0
                    ", user.Id);
            }
        }

        public static async Task<IEnumerable> GetAllActiveAllowedToUser(User user)
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                // Managers skip the permission rows and see every active company.
                if(user.IsManager)
                {
                    var companies = await conn.Query<Company>(AllActiveQuery);
                    return companies;
                }
                else
                {
                    var companies = await conn.Query<Company>(
                        AllActiveAllowedToUserQuery,
                        user.Id);
                    return companies;
                }
            }
        }

        public Task<int> OpenProposalsCount(User user)
        {
            // {0} is filled by string.Format with an optional join condition. The query has no other
            // braces, so the format call is safe as long as that stays true. The first ? is always
            // the company Id.
            var query = @"
                select count(P.Id)
                  from proposal P
                  join opportunity O
                    on O.Id = P.OpportunityId
                   and O.CompanyId = ?
                   and O.IsActive = 1 
                   and O.WasDeleted = 0
                  {0}
                 where P.Status = 'O'             
            ";

            var args = new List<object> { this.Id };
            string condition = string.Empty;
            // Non-managers count only proposals on opportunities they opened or were invited to
            // with status 'A'. The two added arguments fill its two ?, in that order.
            if (!user.IsManager)
            {
                condition += @"
                     and (O.OpenById = ? or exists (
                        select 1 from OpportunityInvite I
                        where I.OpportunityId = O.Id
                        and I.InvitesId = ?
                        and I.WasDeleted = 0
                        and I.Status = 'A'
                     ))
                ";
                args.Add(user.Id);
                args.Add(user.Id);
            }

            query = string.Format(query, condition);
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                return conn.ExecuteScalar<int>(query, args.ToArray());
            }
        }

        /// <summary>
        /// Counts non-deleted companies whose local CreatedById equals the user's local Id;
        /// inactive companies are included.
        /// </summary>
        public static Task<int> CreatedByUserCount(User user)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                return connection.ExecuteScalar<int>(@"
                    SELECT COUNT(DISTINCT Id)
                    FROM Company
                    WHERE WasDeleted = 0
                    AND CreatedById = ?
                    ", user.Id);
            }
        }

        /// <summary>
        /// Same count, limited to CreatedAt on or after fromDate; the bound is inclusive.
        /// </summary>
        public static Task<int> CreatedByUserCount(User user, DateTime fromDate)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                return connection.ExecuteScalar<int>(@"
                    SELECT COUNT(DISTINCT Id)
                    FROM Company
                    WHERE WasDeleted = 0
                    AND CreatedById = ?
                    AND CreatedAt >= ?
                    ", user.Id, fromDate);
            }
        }

        /// <summary>
        /// Takes the first phone (or a new one), sets the number and leaves it as the only entry in
        /// Phones. Other loaded phones are dropped from the list only, not from the database, and
        /// nothing is saved here.
        /// </summary>
        public void UpdatePhone(string phoneNumber)
        {
            var phone = this.Phone;
            phone.PhoneNumber = phoneNumber;
            phone.CompanyId = this.Id;
            this.Phones.Clear();
            this.Phones.Add(phone);
        }

        /// <summary>
        /// Mirrors UpdatePhone for Emails: the first or a new email gets the address and becomes
        /// the list's only entry, with no save.
        /// </summary>
        public void UpdateEmail(string emailAddress)
        {
            var email = this.Email;
            email.EmailAddress = emailAddress;
            email.CompanyId = this.Id;
            this.Emails.Clear();
            this.Emails.Add(email);
        }
    }
}
