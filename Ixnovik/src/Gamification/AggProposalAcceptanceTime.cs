/*
 * Measures how long a proposal opened by the current user took to reach status "A", as ModifiedAt
 * minus CreatedAt, and publishes it as a TimeSpan. Handle awaits nothing, so it is not async and
 * returns Task.CompletedTask.
 */
using System;
using System.Threading.Tasks;
using Ixnovik;
using Ixnovik.Databases.Models;
using Ixnovik.Databases.Models.Messages;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification
{
    internal class AggProposalAcceptanceTime : AggregationBase
    {
        public override string Code
        {
            get
            {
                return "proposals_acceptance_time";
            }
        }

        protected override Type AggregationType
        {
            get
            {
                return typeof(Proposal);
            }
        }

        protected override Task Handle(string database, Model message)
        {
            User user = AppConfig.User;
            Proposal proposal = message.Item as Proposal;
            int? openedBy = proposal.OpenById;
            int id = user.Id;
            if (openedBy.GetValueOrDefault() == id && openedBy.HasValue && proposal.Status == "A")
            {
                DateTime? modifiedAt = proposal.ModifiedAt;
                DateTime minValue = DateTime.MinValue;
                // Proposals with no ModifiedAt, or with one equal to DateTime.MinValue, publish
                // nothing. Example: created Monday 10:00 and modified Wednesday 16:00 gives
                // 2.06:00:00.
                if (modifiedAt.HasValue ? (modifiedAt.GetValueOrDefault() > minValue != default(bool)) : false)
                {
                    modifiedAt = proposal.ModifiedAt;
                    TimeSpan result = modifiedAt.Value - proposal.CreatedAt;
                    Publish(new AggregationResultMessage(this, result));
                }
            }
            return Task.CompletedTask;
        }
    }
}
