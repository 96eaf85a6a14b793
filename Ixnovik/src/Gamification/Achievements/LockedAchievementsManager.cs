/*
 * Keeps locked achievements grouped by aggregation code and links them to aggregation results
 * through MessagingCenter. Construction subscribes to aggregation results and to unlock messages.
 * Each result is checked by the group for its code, and a code with no group or an empty group
 * triggers an AggregationUnloadMessage. An unlock removes the achievement from its group, unloads
 * the aggregation once the group is empty, and shows a local notification. Access to the group
 * dictionary is serialized on a lock, and Clear empties it and ends both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixnovik.Databases.Models;
using Ixnovik.Gamification.Aggregations;
using Ixnovik.Helpers;
using Ixnovik.Localization;
using Shiny;
using Shiny.Notifications;
using Xamarin.Forms;

namespace Ixnovik.Gamification.Achievements {
    class LockedAchievementsManager {

        Dictionary<string, AchievementGroup> AchievementGroups = new Dictionary<string, AchievementGroup>();

        internal LockedAchievementsManager() {
            Subscribe();
        }

        void Subscribe() {
            MessagingCenter.Subscribe<AggregationResultMessage>(this, nameof(AggregationResultMessage), HandleAggregationResult);
            // The async lambda lets MessagingCenter's synchronous callback start the notification
            // work; HandleAchievementUnlocked catches its own exceptions.
            MessagingCenter.Subscribe<AchievementUnlockedMessage>(this, nameof(AchievementUnlockedMessage), async message => await HandleAchievementUnlocked(message));
        }

        void HandleAggregationResult(AggregationResultMessage message) {
            try {
                lock (AchievementGroups) {
                    if (AchievementGroups.TryGetValue(message.Aggregation.Code, out var group) && !group.IsEmpty) {
                        group.Check(message);
                    }
                    else {
                        // Asks for this aggregation to be unloaded because no locked achievement
                        // here depends on it.
                        MessagingCenter.Send(new AggregationUnloadMessage(message.Aggregation.Code), nameof(AggregationUnloadMessage));
                    }
                }
            }
            catch (Exception e) {
                var parameters = new Dictionary<string, string>() {
                    { nameof(HandleAggregationResult), "Aborted" },
                };
                parameters["Aggregation"] = message.Aggregation.Code;

                ExceptionTracker.Track(e, parameters);
            }
        }

        async Task HandleAchievementUnlocked(AchievementUnlockedMessage message) {
            try {
                lock (AchievementGroups) {
                    var aggregationCode = message.Achievement.AggregationCode;
                    if (AchievementGroups.TryGetValue(aggregationCode, out var group)) {
                        // Removing the unlocked achievement stops it from being checked again.
                        group.Remove(message.Achievement);

                        if (group.IsEmpty) {
                            AchievementGroups.Remove(aggregationCode);
                            MessagingCenter.Send(new AggregationUnloadMessage(aggregationCode), nameof(AggregationUnloadMessage));
                        }
                    }
                }

                // The notification is built after the lock is released, since C# does not allow
                // await inside a lock block. Its text joins the achievement's title and message
                // with " - ".
                var manager = ShinyHost.Resolve<INotificationManager>();
                var title = AppResources.AchievementUnlockedNotificationTitle;
                var service = message.Achievement.Title;
                var achievement = message.Achievement.Message;
                var notificationMessage = $"{service} - {achievement}";

                await manager.RequestAccess();
                await manager.Send(title, notificationMessage);
            }
            catch (Exception e) {
                var parameters = new Dictionary<string, string>() {
                    { nameof(HandleAchievementUnlocked), "Aborted" },
                    { nameof(Achievement), message.Achievement.Id.ToString() },
                    { "Aggregation", message.Achievement.AggregationCode },
                };
                ExceptionTracker.Track(e, parameters);
            }
        }

        internal void Add(Achievement achievement) {
            lock (AchievementGroups) {
                var aggregationCode = achievement.AggregationCode;

                // A group is created the first time its aggregation code appears.
                if (!AchievementGroups.TryGetValue(aggregationCode, out var aggregationGroup)) {
                    aggregationGroup = new AchievementGroup(aggregationCode);
                    AchievementGroups[aggregationCode] = aggregationGroup;
                }

                // The AchievementEvaluator constructor parses the predicate, so a malformed one
                // throws to the caller, possibly after an empty group has already been created for
                // its code.
                aggregationGroup.Add(new AchievementEvaluator(achievement));
            }
        }

        internal void Clear() {
            lock (AchievementGroups) {
                // Only the constructor calls Subscribe, so after Clear this instance receives no
                // further messages.
                AchievementGroups.Clear();

                MessagingCenter.Unsubscribe<AggregationResultMessage>(this, nameof(AggregationResultMessage));
                MessagingCenter.Unsubscribe<AchievementUnlockedMessage>(this, nameof(AchievementUnlockedMessage));
            }
        }
    }
}
