/*
 * Publishes the current user's number of unlocked achievements, from UnlockedAchievement.Count,
 * each time an UnlockedAchievement message for that user arrives.
 */
using System.Threading.Tasks;
using Ixnovik;
using Ixnovik.Databases.Models;
using Ixnovik.Databases.Models.Messages;

namespace Ixnovik.Gamification.Aggregations
{
    internal class AggAchievementsUnlockCount : AggregationBase
    {
        public override string Code
        {
            get
            {
                return "achievements_unlock_count";
            }
        }

        protected override System.Type AggregationType
        {
            get
            {
                return typeof(UnlockedAchievement);
            }
        }

        protected override async Task Handle(string database, Model obj)
        {
            User user = AppConfig.User;
            // The item is cast directly rather than with as, so a message carrying another type
            // throws InvalidCastException, which SafeHandle tracks.
            int? userId = ((UnlockedAchievement)obj.Item).UserId;
            int id = user.Id;
            if (userId.GetValueOrDefault() == id && userId.HasValue)
            {
                int result = await UnlockedAchievement.Count(user);
                Publish(new AggregationResultMessage(this, result));
            }
        }
    }
}
