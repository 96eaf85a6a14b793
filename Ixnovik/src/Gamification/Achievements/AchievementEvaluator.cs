/*
 * Holds one achievement with its parsed predicate and unlocks it the first time a checked value
 * satisfies the predicate. On a match it persists an UnlockedAchievement and then broadcasts
 * AchievementUnlockedMessage. A failed save clears the unlocked flag, so a later Check can try
 * again.
 */
using System;
using System.Collections.Generic;
using Ixnovik.Databases.Models;
using Ixnovik.Helpers;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Ixnovik.Gamification.Achievements {
    public class AchievementEvaluator {

        AchievementPredicate Predicate;
        bool Unlocked = false;
        object UnlockLock = new object();
        public Achievement Achievement { get; private set; }

        internal AchievementEvaluator(Achievement achievement) {
            if (achievement == null) throw new ArgumentNullException(nameof(achievement));

            Achievement = achievement;
            // Parsing happens here, so a malformed predicate string makes the constructor throw.
            Predicate = new AchievementPredicate(achievement.Predicate);
        }

        internal bool Check(object value) {
            lock (UnlockLock) {
                // The lock makes test-and-unlock atomic across threads. AchievementUnlocked is
                // async void and sets Unlocked before its first await, so returning Unlocked
                // yields true while the save finishes in the background.
                if (!Unlocked && EvaluatePredicate(value)) {
                    AchievementUnlocked();
                    return Unlocked;
                }

                return false;
            }
        }

        bool EvaluatePredicate(object value) {
            try {
                var evaluationContext = new JObject();
                // The value is exposed under the name "value", so predicates refer to it as
                // "@value".
                evaluationContext["value"] = new JValue(value);

                return Predicate.Evaluate(evaluationContext);
            }
            catch (Exception e) {
                var parameters = new Dictionary<string, string>() {
                    { nameof(Achievement), Achievement.Id.ToString() },
                    { "Aggregation", Achievement.AggregationCode },
                    { nameof(Achievement.Predicate), Achievement.Predicate },
                    { "Value", value.ToString() },
                };
                ExceptionTracker.Track(e, parameters);
                // Evaluation errors are tracked and treated as not met, which leaves the
                // achievement locked.
                return false;
            }
        }

        async void AchievementUnlocked() {
            Unlocked = true;

            var unlockedAchievement = new UnlockedAchievement(){
                AchievementId = Achievement.Id,
                UserId = AppConfig.User.Id,
                UnlockTimestamp = DateTime.Now
            };
            try {
                await unlockedAchievement.Save();
            }
            catch (Exception e) {
                var parameters = new Dictionary<string, string>() {
                    { nameof(Achievement), Achievement.Id.ToString() },
                };
                ExceptionTracker.Track(e, parameters);
                lock (UnlockLock) {
                    // The flag is reset under the same lock after the await, so the next Check can
                    // retry.
                    Unlocked = false;
                }
                return;
            }

            // The message is sent only after a successful save.
            MessagingCenter.Send(new AchievementUnlockedMessage(this, Achievement), nameof(AchievementUnlockedMessage));
        }

    }
}
