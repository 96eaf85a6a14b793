/*
 * Each time the page appears, fills three bound lists for the signed-in user. Goal progress and
 * unlocked achievements come from the local database over one connection, and six totals are built
 * from UserStats and the account's StatsChampions. Each setter raises PropertyChanged so the page
 * rebinds that list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;

namespace Ixnovik.ViewModels
{
    /// <summary>
    /// The signed-in user's goals, totals (a star marks where the user leads the account) and
    /// unlocked achievements.
    /// </summary>
    public class MyProgress : Base
    {
        private IEnumerable goals, stats, achievements;

        public IEnumerable Goals
        {
            get => goals;
            private set { goals = value; OnPropertyChanged(nameof(Goals)); }
        }

        public IEnumerable Stats
        {
            get => stats;
            private set { stats = value; OnPropertyChanged(nameof(Stats)); }
        }

        public IEnumerable Achievements
        {
            get => achievements;
            private set { achievements = value; OnPropertyChanged(nameof(Achievements)); }
        }

        public override async Task OnPageAppearing()
        {
            await base.OnPageAppearing();

            var user = AppConfig.User;
            // One connection serves both the goal and the achievement queries and is disposed
            // before the stats are read.
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                // Only goals not flagged as deleted are included, newest due date first.
                var goalStats = await connection.Table<GoalAttributionStats>()
                    .Where(item => item.UserId == user.Id && item.WasDeleted == false)
                    .OrderByDescending(item => item.DueDate)
                    .ToListAsync();
                Goals = goalStats.Select(item => new Cells.GoalProgress(item)).ToList();

                // The stored query takes the user id as its only parameter and maps rows straight
                // into achievement cells.
                Achievements = await connection.Query<Cells.UnlockedAchievement>(Databases.Models.UnlockedAchievement.UnlockedAchievementsListQuery, user.Id);
            }

            // When no stats are stored, a blank UserStats is used, so each total shows that
            // object's default values.
            var userStats = await UserStats.GetForUser(user) ?? new UserStats();
            var champions = await StatsChampions.GetForAccount(AppConfig.CurrentAccount);
            // A star appears where the account's champion id for that total equals the user's id.
            // Suggested visits and completed goals never carry one.
            Stats = new List<Cells.UserStat>
            {
                Stat("Visits", "\uf041", userStats.VisitsCount, champions.VisitsCountChampionId == user.Id),
                Stat("Minutes in visits", "\uf017", userStats.VisitsDuration, champions.VisitsDurationChampionId == user.Id),
                Stat("Suggested visits", "\uf0eb", userStats.SuggestedVisitsCount, false),
                Stat("Accepted proposals", "\uf0b1", userStats.AcceptedProposalsCount, champions.AcceptedProposalsCountChampionId == user.Id),
                Stat("Created companies", "\uf1ad", userStats.CreatedCompaniesCount, champions.CreatedCompaniesCountChampionId == user.Id),
                Stat("Completed goals", "\uf091", userStats.CompletedGoalsCount, false),
            };
        }

        /// <summary>
        /// The count is shown as text, for example 42 becomes "42". The name and icon strings are
        /// passed through unchanged.
        /// </summary>
        private static Cells.UserStat Stat(string name, string icon, int value, bool isChampion) =>
            new Cells.UserStat { Name = name, Icon = icon, Value = value.ToString(), IsChampion = isChampion };
    }
}
