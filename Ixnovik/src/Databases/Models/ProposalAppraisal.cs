/*
 * Holds one appraisal of a proposal, with the appraising user, a probability and a date, and
 * stores each link as a remote id plus a local foreign key.
 */
using System;
using Ixnovik.Localization;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models
{
    public class ProposalAppraisal : AccountRelatedModel
	{
        protected override string RemoteAppName => "crm";
        [JsonProperty("proposal")]
		public int? GlobalProposalId { get; set; }
		[ForeignKey(typeof(Proposal))]
		public int? ProposalId { get; set; }
		[ManyToOne("ProposalId"), JsonIgnore]
		public Proposal Proposal { get; set; }
        [JsonProperty("appraiser")]
		public int? GlobalAppraiserId { get; set; }
        [ForeignKey(typeof(User))]
		public int? AppraiserId { get; set; }
        [ManyToOne("AppraiserId"), JsonIgnore]
		public User Appraiser { get; set; }
		public int Probability { get; set; }
		/// <summary>
		/// Reset to the current time each time Proposal.Save writes this appraisal.
		/// </summary>
		public DateTime Date { get; set; }
	}
}
