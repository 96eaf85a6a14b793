/*
 * Publishes the total number of proposals created by the current user, read from
 * Proposal.CreatedByUserCount, each time a Proposal message arrives for a proposal that user
 * opened. The message only triggers the recount; apart from OpenById, its fields are not used.
 */
using System.Threading.Tasks;
using Ixnovik;
using Ixnovik.Databases.Models;
using Ixnovik.Databases.Models.Messages;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification
{
    internal class AggProposalsCount : AggregationBase
    {
        public override string Code
        {
            get
            {
                return "proposal_count";
            }
        }

        protected override System.Type AggregationType
        {
            get
            {
                return typeof(Proposal);
            }
        }

        protected override async Task Handle(string database, Model message)
        {
            Proposal proposal = message.Item as Proposal;
            User user = AppConfig.User;
            int? openedBy = proposal.OpenById;
            int id = user.Id;
            // A null OpenById never matches, even when the user id is 0.
            if (openedBy.GetValueOrDefault() == id && openedBy.HasValue)
            {
                int result = await Proposal.CreatedByUserCount(user);
                Publish(new AggregationResultMessage(this, result));
            }
        }
    }
}
