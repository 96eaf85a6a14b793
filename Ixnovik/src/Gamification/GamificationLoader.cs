/*
 * Process-wide entry point that turns the current user's locked achievements into live
 * aggregations. Load reads AppConfig and acts only when the current account has achievements
 * enabled. It then fetches the locked achievements, registers each one with
 * LockedAchievementsManager, and loads the distinct aggregation codes they name into
 * ActiveAggregations. Unload clears both and swaps in fresh, empty instances, so a later Load
 * starts from nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixnovik.Databases.Models;
using Ixnovik.Gamification.Achievements;
using Ixnovik.Gamification.Aggregations;
using Ixnovik.Helpers;

namespace Ixnovik.Gamification
{
    internal class GamificationLoader
    {
        /// <summary>
        /// ExecutionAndPublication lets only one thread run the constructor, so every caller gets
        /// the same instance.
        /// </summary>
        private static System.Lazy<GamificationLoader> Implementation = new System.Lazy<GamificationLoader>(() => new GamificationLoader(), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        private readonly object StateLock = new object();

        private ActiveAggregations ActiveAggregations;

        private LockedAchievementsManager LockedAchievements;

        public static GamificationLoader Instance
        {
            get
            {
                return GamificationLoader.Implementation.Value;
            }
        }

        private GamificationLoader()
        {
            LockedAchievements = new LockedAchievementsManager();
            ActiveAggregations = new ActiveAggregations();
        }

        public async Task Load()
        {
            try 
            {
                User user = AppConfig.User;
                Account account = AppConfig.CurrentAccount;

                if (account != null && account.AchievementsEnabled)
                {
                    // The same sequence is enumerated twice, first by LoadLockedAchievements and
                    // then by LoadAggregations.
                    IEnumerable lockedAchievements = await Achievement.GetLocked(user);

                    LoadLockedAchievements(lockedAchievements);
                    LoadAggregations(lockedAchievements);
                }
            } catch(System.Exception e)
            {
                ExceptionTracker.Track(e);
            }
        }

        private void LoadLockedAchievements(IEnumerable lockedAchievements)
        {
            foreach (Achievement achievement in lockedAchievements)
            {
                // A failure on one achievement is tracked, and the loop goes on with the next.
                try {
                    LockedAchievements.Add(achievement);
                } catch (System.Exception e)
                {
                    ExceptionTracker.Track(e);
                }
            }
        }

        private void LoadAggregations(IEnumerable lockedAchievements)
        {
            // The HashSet removes repeated codes, so achievements that share an aggregation load
            // it only once. A null code reaches the factory and is tracked there as unknown.
            HashSet<string> codes = new HashSet<string>(from a in lockedAchievements.Cast<Achievement>() select a.AggregationCode);
            ActiveAggregations.Load(codes);
        }

        public void Unload()
        {
            lock (StateLock)
            {
                ActiveAggregations.Clear();
                LockedAchievements.Clear();
                // Cleared instances receive no more messages, so the next sign-in gets new ones.
                LockedAchievements = new LockedAchievementsManager();
                ActiveAggregations = new ActiveAggregations();
            }
        }

    }
}
