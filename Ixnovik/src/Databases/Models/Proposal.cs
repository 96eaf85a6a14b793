/*
 * Maps a CRM proposal for an opportunity to a local SQLite row and to JSON, pairing each remote
 * Global*Id (read and written under its JsonProperty name) with a local foreign key that drives
 * the SQLite relations, while the navigation objects stay out of JSON. A proposal owns a list of
 * appraisals. GetDetails loads the relations and picks CurrentAppraisal, which Save stamps and
 * writes right after the proposal itself. Static helpers query non-deleted proposals by
 * opportunity or by the user who opened them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Ixnovik.Localization;
using Ixnovik.Serializers.Converters;
using Xamarin.Essentials;

namespace Ixnovik.Databases.Models
{
	public class Proposal : AccountRelatedModel
	{
        protected override string RemoteAppName => "crm";
        public string Description { get; set; }
		public decimal Value { get; set; }
		/// <summary>
		/// Single-letter status code: the code handles O (open, the constructor's value), A, C, D
		/// and E, and StatusInfo gives any other letter the same text as O.
		/// </summary>
		[Indexed,MaxLength(1)]
		public string Status { get; set; }
		[JsonProperty("opportunity")]
		public int? GlobalOpportunityId { get; set; }
		[ForeignKey(typeof(Opportunity))]
		public int? OpportunityId { get; set; }
		[ManyToOne("OpportunityId"),JsonIgnore]
		public Opportunity Opportunity { get; set; }
		[MaxLength(64)]
		public string ExternalAppCode { get; set; }
		[JsonProperty("open_by")]
		public int? GlobalOpenById { get; set; }
		[ForeignKey(typeof(User))]
		public int? OpenById { get; set; }
		[ManyToOne("OpenById"), JsonIgnore]
		public User OpenBy { get; set; }
		[JsonProperty("closed_by")]
		public int? GlobalClosedById { get; set; }
		[ForeignKey(typeof(User))]
		public int? ClosedById { get; set; }
		[ManyToOne("ClosedById")]
		[JsonIgnore]
		public User ClosedBy { get; set; }
		[JsonConverter(typeof(DateConverter))]
		public DateTime CreatedAt { get; set; }
        [JsonConverter(typeof(DateConverter))]
		public DateTime? ModifiedAt { get; set; }
        [JsonConverter(typeof(DateConverter))]
		public DateTime ExpiresOn { get; set; }
		[OneToMany("ProposalId"), JsonIgnore]
		public List<ProposalAppraisal> ProposalAppraisals { get; set; }
		[OneToMany("ProposalId"), JsonIgnore]
		public List<ProposalExtraInfo> ExtraInfos { get; set; }
		/// <summary>
		/// Formats Value as currency for the current culture and appends StatusInfo after " - ".
		/// </summary>
		[JsonIgnore]
		public string Info => $"{Value:C} - " + StatusInfo;

		[JsonIgnore]
		public string StatusInfo
		{
            get
			{
                // O shows CreatedAt, E shows ExpiresOn and every other code shows the nullable
                // ModifiedAt; the conditional yields DateTime?, so a null ModifiedAt formats as an
                // empty date.
                var date = Status == "O" ? CreatedAt : (Status == "E") ? ExpiresOn : ModifiedAt;
                string m = string.Empty;
                switch (Status)
                {
                    case "A":
                        m = AppResources.ProposalAcceptedOn;
                        break;
                    case "C":
                        m = AppResources.ProposalCanceledOn;
                        break;
                    case "D":
                        m = AppResources.ProposalDeniedOn;
                        break;
                    case "E":
                        m = AppResources.ProposalExpiredOn;
                        break;
                    default:
                        m = AppResources.ProposalOpenOn;
                        break;
                }
                return string.Format(m, date?.ToString("dd/MMM/yyyy"));
            }
		}

		/// <summary>
		/// Not stored as a column ([Ignore]) and not serialized; GetDetails sets it and Save needs
		/// it non-null.
		/// </summary>
		ProposalAppraisal currentAppraisal;
		[Ignore, JsonIgnore]
        public ProposalAppraisal CurrentAppraisal { get => currentAppraisal; set { currentAppraisal = value; } }

        public Proposal()
		{
            CreatedAt = DateTime.Now;
			// Expiry is midnight today plus 30 days, the first of ExpirationChoices.
			ExpiresOn = DateTime.Now.Date + TimeSpan.FromDays(30);
			Status = "O";
		}

        /// <summary>
        /// CurrentAppraisal must be set, normally through GetDetails, before calling. The proposal
        /// is saved first with syncCreate forced to false, and only then is its Id copied into the
        /// appraisal's ProposalId; syncCreate reaches only the appraisal's save.
        /// </summary>
        public override async Task Save(bool sync = true, bool syncCreate = false)
        {
            CurrentAppraisal.Date = DateTime.Now;
			ModifiedAt = DateTime.Now;
            await base.Save(sync, false);
			CurrentAppraisal.ProposalId = Id;
			await CurrentAppraisal.Save(sync, syncCreate);
        }
		/// <summary>
		/// Returns the last appraisal in list order, or null when the list is not loaded or is
		/// empty.
		/// </summary>
		public ProposalAppraisal GetLastAppraisal()
		{
			if (ProposalAppraisals != null)
			{
				return ProposalAppraisals.LastOrDefault();
            }
            return null;
        }

        public async Task GetDetails()
        {
            if (Opportunity == null)
            {
                await Db.GetChild(this, "Opportunity");
            }
            if (ProposalAppraisals == null)
            {
                await Db.GetChild(this, "ProposalAppraisals");
            }
            // With no stored appraisals, an unsaved one is added in memory for the current user at
            // probability 0, so CurrentAppraisal has an object for Save to write.
            if (ProposalAppraisals.Count == 0)
            {
                var proposalAppraisal = new ProposalAppraisal
                {
                    AppraiserId = AppConfig.User.Id,
                    Probability = 0
                };
                ProposalAppraisals.Add(proposalAppraisal);
            }
            CurrentAppraisal = GetLastAppraisal();
        }

		public static Task<List<Proposal>> GetFor(Opportunity opportunity)
		{
			using (var connection = IxnovikDatabase.GetAsyncConnection())
			{
				return connection.Table<Proposal>().Where(item => item.OpportunityId == opportunity.Id && item.WasDeleted == false).ToListAsync();
			}
		}

		/// <summary>
		/// Builds a new list on every access: 30, 60, 90 and 120 days.
		/// </summary>
		public static List<TimeSpan> ExpirationChoices
		{
			get
			{
                return new List<TimeSpan>() {
					TimeSpan.FromDays(30), TimeSpan.FromDays(60), TimeSpan.FromDays(90), TimeSpan.FromDays(120)
				};
			}
		}
        /// <summary>
        /// Counts non-deleted proposals the user opened that have status A and a CreatedAt on or
        /// after fromDate; CreatedByUserCount below drops the status and date filters.
        /// </summary>
        public static Task<int> AcceptedCount(User user, DateTime fromDate)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                return connection.Table<Proposal>().Where(proposal => proposal.WasDeleted == false && proposal.OpenById == user.Id && proposal.CreatedAt >= fromDate && proposal.Status == "A").CountAsync();
            }
        }
        public static Task<int> CreatedByUserCount(User user)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                return connection.Table<Proposal>().Where(proposal => proposal.WasDeleted == false && proposal.OpenById == user.Id).CountAsync();
            }
        }
    }
}
