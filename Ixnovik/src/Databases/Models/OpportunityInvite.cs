using System;
using SQLiteNetExtensions.Attributes;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLiteNetExtensions.Extensions;


namespace Ixnovik.Databases.Models
{
	public class OpportunityInvite : AccountRelatedModel
	{
		protected override string RemoteAppName => "crm";

		[JsonProperty("opportunity")]
		public int? GlobalOpportunityId {
			get;
			set;
		}

		[ForeignKey(typeof(Opportunity))]
		public int? OpportunityId {
			get;
			set;
		}

		[ManyToOne(nameof(OpportunityId))]
		[JsonIgnore]
		public Opportunity Opportunity { get; set; }


		[JsonProperty("invited_by")]
		public int? GlobalInvitedById {
			get;
			set;
		}

		[ForeignKey(typeof(User))]
		public int? InvitedById {
			get;
			set;
		}

		[ManyToOne(nameof(InvitedById))]
		[JsonIgnore]
		public User InvitedBy { get; set; }


		[JsonProperty("invites")]
		public int? GlobalInvitesId {
			get;
			set;
		}

		[ForeignKey(typeof(User))]
		public int? InvitesId {
			get;
			set;
		}

		[ManyToOne(nameof(InvitesId))]
		[JsonIgnore]
		public User Invites { get; set; }


		/// <summary>
		/// Holds one of the OpportunityInviteStatus codes. Opportunity's SQL grants access only for
		/// the accepted code "A".
		/// </summary>
		public string Status {
			get;
			set;
		}


		public DateTime OpenDate {
			get;
			set;
		}


		public DateTime? AcceptedDate {
			get;
			set;
		}


		public bool IsOpportunityOwner {
			get;
			set;
		}

		/// <summary>
		/// Returns the user's invites that are still open, whatever their deleted flag, and in no
		/// particular order.
		/// </summary>
		public static Task<List<OpportunityInvite>> GetNotifyingInvites (User user)
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection ())
			{
				return conn.Table<OpportunityInvite> ().Where (invite => invite.InvitesId == user.Id && invite.Status == OpportunityInviteStatus.OPEN).ToListAsync ();
			}
		}

		/// <summary>
		/// Counts non-deleted invites the user sent, in any status.
		/// </summary>
		public static Task<int> CountByInvitingUser (User user)
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection ())
			{
				return conn.Table<OpportunityInvite> ().Where (invite => invite.WasDeleted == false && invite.InvitedById == user.Id).CountAsync ();
			}
		}
	}

	/// <summary>
	/// The ACCEPTED code "A" is repeated as a literal in Opportunity's SQL, so those queries must
	/// change together with it.
	/// </summary>
	public static class OpportunityInviteStatus
	{
		public readonly static string OPEN = "O";
		public readonly static string ACCEPTED = "A";
		public readonly static string DENIED = "D";
		public readonly static string REVOKED = "R";
	}

	public class OpportunityRevoke : AccountRelatedModel
	{
		protected override string RemoteAppName => "crm";

		[JsonProperty("opportunity")]
		public int? GlobalOpportunityId {
			get;
			set;
		}

		[ForeignKey(typeof(Opportunity))]
		public int? OpportunityId {
			get;
			set;
		}

		[ManyToOne(nameof (OpportunityId))]
		[JsonIgnore]
		public Opportunity Opportunity { get; set; }

		[JsonProperty("revoked_by")]
		public int? GlobalRevokedById {
			get;
			set;
		}

		[ForeignKey(typeof(User))]
		public int? RevokedById {
			get;
			set;
		}

		[ManyToOne(nameof (RevokedById))]
		[JsonIgnore]
		public User RevokedBy { get; set; }

		[JsonProperty("revokes")]
		public int? GlobalRevokesId {
			get;
			set;
		}

		[ForeignKey(typeof(User))]
		public int? RevokesId {
			get;
			set;
		}

		[ManyToOne(nameof (RevokesId))]
		[JsonIgnore]
		public User Revokes { get; set; }

		public DateTime RevokedDate {
			get;
			set;
		}
	}
}
