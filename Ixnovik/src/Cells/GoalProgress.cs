/*
 * Turns goal statistics into display values once, in the constructor; the setters raise no
 * notifications, so later changes to the statistics are not reflected here.
 */
using System;
using Ixnovik.Databases.Models;
using Ixnovik.Localization;

namespace Ixnovik.Cells
{
    public class GoalProgress : Model<Ixnovik.Databases.Models.GoalAttributionStats>
    {
        public String GoalName { get; set; }
        public String RemainingTimeMessage { get; set; }
        public double UserProgress { get; set; }
        public String UserProgressMessage { get; set; }
        public double GroupProgress { get; set; }
        public String GroupProgressMessage { get; set; }
        public String UserCompletionStreak { get; set; }

        public GoalProgress(GoalAttributionStats stats) : base(stats)
        {
            GoalName = stats.GoalName;
            RemainingTimeMessage = FormatRemainingTime(stats.DueDate - DateTime.Today);
            // Progress arrives as a percentage and is scaled to a fraction: 75 becomes 0.75, with
            // the message 75%.
            UserProgress = stats.UserProgress / 100d;
            UserProgressMessage = $"{stats.UserProgress}%";
            GroupProgress = stats.GroupAverageProgress / 100d;
            GroupProgressMessage = $"{stats.GroupAverageProgress}%";
            // Exactly one completion uses the single-completion text; every other count, including
            // zero, is formatted into the general message.
            if (stats.UserCompletionStreak == 1)
            {
                UserCompletionStreak = AppResources.GoalCompletionStreakOnceMessage;
            }
            else {
                UserCompletionStreak = String.Format(AppResources.GoalCompletionStreakMessage, stats.UserCompletionStreak);
            }
        }

        /// <summary>
        /// Days are the whole days from today to the due date, truncated: one day ahead gives 1 and
        /// GoalDeadlineTodayMessage, two gives GoalDeadlineTomorrowMessage, three gives the days
        /// message with 3, and today or earlier gives the closed message.
        /// </summary>
        private String FormatRemainingTime(TimeSpan t) {
            int days = (int)t.TotalDays;
            if (days > 0) {
                if (days == 1) {
                    return AppResources.GoalDeadlineTodayMessage;
                }
                else if (days == 2) {
                    return AppResources.GoalDeadlineTomorrowMessage;
                }
                return String.Format(AppResources.GoalDeadlineDaysMessage, days);
            }
            return AppResources.GoalDeadlineClosedMessage;
        }
    }
}
