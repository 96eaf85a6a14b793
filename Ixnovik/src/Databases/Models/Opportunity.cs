/*
 * Stores a sales opportunity locally in SQLite and syncs it with the remote "crm" app. Each
 * related user or company appears twice: as a Global* id, the remote id carried in JSON, and as a
 * local foreign key that SQLiteNetExtensions uses to fill the navigation property. Save fills in
 * defaults before the base class persists the row. GetDetails loads missing relations on demand.
 * AllowedToUser and the two-argument GetOpportunitiesFor apply one visibility rule: a manager sees
 * all, and anyone else sees only what they opened or hold an accepted invite to.
 */
using System;
using SQLiteNetExtensions.Attributes;
using Ixnovik.Constants;
using System.Threading.Tasks;
using SQLite;
using System.Linq;
using Ixnovik.Serializers.Converters;
using Newtonsoft.Json;
using System.Collections.Generic;
using SQLiteNetExtensions.Extensions;

namespace Ixnovik.Databases.Models
{
	public class Opportunity : AccountRelatedModel
	{
		protected override string RemoteAppName => "crm";

		[MaxLength(64)]
		public String Name { get; set; }

		[MaxLength(256)]
		public String Description { get; set; }

		/// <summary>
		/// Filled from the JSON field "open_by". OpenById is the local key that the OpenBy relation
		/// resolves through.
		/// </summary>
		[JsonProperty("open_by")]
		public int? GlobalOpenById {
			get;
			set;
		}

		[ForeignKey(typeof(User))]
		public int? OpenById {
			get;
			set;
		}

		[ManyToOne(nameof(OpenById))]
		[JsonIgnore]
		public User OpenBy { get;  set; }

		[JsonProperty("closed_by")]
		public int? GlobalClosedById {
			get;
			set;
		}

		[ForeignKey(typeof(User))]
		public int? ClosedById {
			get;
			set;
		}

		[ManyToOne(nameof(ClosedById))]
		[JsonIgnore]
		public User ClosedBy { get;  set; }

		[JsonConverter(typeof(DateConverter))]
		public DateTime CreatedAt {
			get;
			set;
		}

		[JsonConverter(typeof(DateConverter))]
		public DateTime? ModifiedAt {
			get;
			set;
		}


		[MaxLength(1)]
		public string Status {
			get;
			set;
		}


		/// <summary>
		/// Indexed because every listing and count here filters on it. New instances start active.
		/// </summary>
		[IndexedAttribute]
		public bool IsActive {
			get;
			set;
		} = true;


		[JsonProperty("company")]
		public int? GlobalCompanyId {
			get;
			set;
		}

		[ForeignKey(typeof(Company))]
		public int? CompanyId {
			get;
			set;
		}

		[ManyToOne(nameof(CompanyId))]
		[JsonIgnore]
		public Company Company { get; set; }

		[OneToMany("OpportunityId")]
		[JsonIgnore]
		public List<OpportunityInvite> OpportunityInvites { get; set; }

		[OneToMany("OpportunityId")]
		[JsonIgnore]
		public List<Proposal> Proposals { get; set; }

		[OneToMany("OpportunityId")]
		[JsonIgnore]
		public List<Note> Notes { get; set; }

		/// <summary>
		/// Has no JSON field. The two-argument GetOpportunitiesFor fills it through its
		/// TotalProposals column alias, and every other load leaves it at zero.
		/// </summary>
		[JsonIgnore]
		public int TotalProposals { get; set; }

		/// <summary>
		/// New opportunities start open and are stamped with the local creation time.
		/// </summary>
		public Opportunity ()
		{
			CreatedAt = DateTime.Now;
			Status = OpportunityStatus.OPEN;
		}

		/// <summary>
		/// Sets the opener to the current user when none is set and cuts Name to its first 150
		/// characters, so a 200-character name keeps characters 0 to 149. It then stamps ModifiedAt
		/// before the base save, so the stamp is part of what gets saved and synced.
		/// </summary>
		public async override Task Save (bool sync = true, bool syncCreate = false)
		{
			if (OpenById == null) {
				OpenById = AppConfig.User.Id;
			}

			if(Name.Length > 150)
			{
				Name = Name.Substring(0, 150);
			}

			ModifiedAt = DateTime.Now;

			await base.Save (sync, syncCreate);
		}

		/// <summary>
		/// Does nothing while the record is still being created. Otherwise it loads Company, OpenBy
		/// and OpportunityInvites, each only if it is still null. ClosedBy, Proposals and Notes are
		/// never loaded here.
		/// </summary>
		public async Task GetDetails ()
		{
			if (IsCreating) return;
			if (Company == null) {
				await Db.GetChild<Opportunity> (this, nameof(Company));
			}
			if (OpenBy == null) {
				await Db.GetChild<Opportunity> (this, nameof(OpenBy));
			}
			if (OpportunityInvites == null) {
				await Db.GetChild<Opportunity> (this, nameof(OpportunityInvites));
			}
		}

		/// <summary>
		/// Managers pass without a query. Otherwise the left join yields one row per invite, and
		/// any row that matches the opener or an accepted, non-deleted invite makes the count
		/// positive. For example, a user who opened the opportunity gets at least one row, even
		/// with no invites.
		/// </summary>
		public async Task<bool> AllowedToUser (User user)
		{
			if (user.IsManager) return true;
			using (var conn = IxnovikDatabase.GetAsyncConnection ()) {
				return await conn.ExecuteScalar<int> (
					@"
                        select count(O.Id)
                        from Opportunity O

                        left join OpportunityInvite I
                        on I.OpportunityId = O.Id

                        where O.Id = ?
                        and O.IsActive = 1 and O.WasDeleted = 0
                        and (O.OpenById = ? or (
                            I.InvitesId = ?
                            and I.WasDeleted = 0
                            and I.Status = 'A'
                        ))
                        ", Id, user.Id, user.Id) > 0;
			}
		}

		/// <summary>
		/// Leaves out deleted proposals, unlike the TotalProposals column, so the two numbers can
		/// differ.
		/// </summary>
		public Task<int> GetProposalsCount()
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection())
			{
				return conn.Table<Proposal>().Where(prop => prop.WasDeleted == false && prop.OpportunityId == this.Id).CountAsync();
			}
		}

		public static Task<List<Opportunity>> GetAllActive ()
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection ())
			{
				return conn.Table<Opportunity> ().Where (o => o.IsActive == true && o.WasDeleted == false).ToListAsync ();
			}
		}

		/// <summary>
		/// Counts only rows that are active and not deleted for this company, with no per-user
		/// visibility check.
		/// </summary>
		public static Task<int> CountActive (Company company)
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection ())
			{
				return conn.Table<Opportunity> ().Where (opp => opp.WasDeleted == false && opp.CompanyId == company.Id && opp.IsActive == true).CountAsync ();
			}
		}

		public static Task<List<Opportunity>> GetOpportunitiesFor (Company company)
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection ())
			{
				return conn.Table<Opportunity> ().Where (opportunity =>
				opportunity.CompanyId == company.Id && opportunity.IsActive == true && opportunity.WasDeleted == false).OrderBy (opportunity => opportunity.Name).ToListAsync ();
			}
		}

		/// <summary>
		/// The group by O.Id folds the extra rows from the two left joins back into one row per
		/// opportunity. The manager flag is bound as the first parameter.
		/// </summary>
		public static Task<System.Collections.IEnumerable> GetOpportunitiesFor (Company company, User user)
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection ())
			{
				// Managers get every active opportunity of the company, other users only those they
				// opened or hold an accepted, not-deleted invite to; TotalProposals
				// counts distinct proposal ids, including deleted ones, and sorting is by
				// uppercased name.
				return conn.Query<Opportunity> (@"
					select distinct O.*, count(distinct P.Id) as TotalProposals
					from Opportunity O
                    left join Proposal P
                    on P.OpportunityId = O.Id
                    left join OpportunityInvite I
                    on I.OpportunityId = O.Id
                    where (? = 1 or O.OpenById = ? or (
						I.InvitesId = ?
						and I.WasDeleted = 0
						and I.Status = 'A'
					))
					and O.CompanyId = ?
					and O.IsActive = 1 and O.WasDeleted = 0
                    group by O.Id
					order by upper(O.Name)
					 ", user.IsManager, user.Id, user.Id, company.Id);
			}
		}

		public async static Task<int> CountBy (Company company, User user)
		{
			// This counts every row the query above returns, so it equals the number of active
			// opportunities of the company that the user may see.
			return (await GetOpportunitiesFor (company, user)).Cast<Opportunity> ().Count ();
		}

		/// <summary>
		/// Also counts inactive opportunities, because only the deleted flag and the opener are
		/// checked.
		/// </summary>
		public static Task<int> OpenedByUserCount (User user)
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection ())
			{
				return conn.Table<Opportunity> ().Where (opportunity => opportunity.WasDeleted == false && opportunity.OpenById == user.Id).CountAsync ();
			}
		}

		public override string ToString ()
		{
			return Name;
		}
	}
}
