/*
 * Collects the evaluators for achievements that share one aggregation code and passes each
 * aggregation result to all of them. Add, Remove and Check lock the list, so calls from different
 * threads don't interleave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixnovik.Databases.Models;
using Ixnovik.Gamification.Aggregations;
using Ixnovik.Helpers;

namespace Ixnovik.Gamification.Achievements {
    class AchievementGroup {

        List<AchievementEvaluator> AchievementEvaluators = new List<AchievementEvaluator>();
        internal string AggregationCode { get; private set; }
        internal bool IsEmpty => AchievementEvaluators.Count == 0;

        internal AchievementGroup(string aggregationCode) {
            AggregationCode = aggregationCode;
        }

        internal void Add(AchievementEvaluator evaluator) {
            lock (AchievementEvaluators) {
                // Duplicates by achievement Id are ignored, so re-adding an achievement keeps the
                // existing evaluator and its unlocked state.
                if (!AchievementEvaluators.Any(w => w.Achievement.Id == evaluator.Achievement.Id)) {
                    AchievementEvaluators.Add(evaluator);
                }
            }
        }

        internal void Remove(Achievement achievement) {
            lock (AchievementEvaluators) {
                AchievementEvaluators.RemoveAll(w => w.Achievement.Id == achievement.Id);
            }
        }

        internal void Check(AggregationResultMessage msg) {
            lock (AchievementEvaluators) {
                foreach (var evaluator in AchievementEvaluators) {
                    Check(evaluator, msg);
                }
            }
        }

        void Check(AchievementEvaluator evaluator, AggregationResultMessage msg) {
            try {
                // Errors from one evaluator are tracked and swallowed, so the rest of the
                // evaluators are still checked.
                evaluator.Check(msg.Value);
            }
            catch (Exception e) {
                ExceptionTracker.Track(e, null);
            }
        }
    }
}
