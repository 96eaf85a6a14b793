/*
 * Holds one instance of every known aggregation and looks them up by Code. Each factory builds its
 * own instances, so two factories never share aggregation objects. Repeated GetAggregation calls
 * on one factory return the same object for a code.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixnovik.Gamification.Aggregations
{
    internal class AggregationsFactory
    {
        internal readonly List<AggregationBase> AggregationList;

        public AggregationsFactory()
        {
            AggregationList = new List<AggregationBase>()
            {
                new AggCountVisitsDone(),
                new AggCountVisitsDoneInWeek(),
                new AggCountSuggestionVisits(),
                new AggCalcDoneVisitDuration(),

                new AggCompanyCreationCount(),
                new AggContactCreationCount(),
                new AggOpportunityCreationCount(),
                new AggAcceptedProposalsCount(),

                new AggProposalAcceptanceTime(),

                new AggCompletedGoalsCount(),
                new AggFailedGoalsCount(),
                new AggGoalCompletionTimeRatio(),

                new AggVisitDistinctCities(),
                new AggVisitDistinctStates(),
                new AggVisitDistinctCountries(),
                new AggVisitSameCity(),
                new AggVisitStartDistance(),
                new AggVisitSpecificCountry(),

                new AggProposalsCount(),
                new AggBreakCount(),
                new AggCompanyTagAttributionCount(),
                new AggOpportunityInviteCount(),
                new AggPhoneCallDuration(),
                new AggPhoneCallCount(),
                new AggVisitThenCall(),
                new AggPhoneCallsInDay(),
                new AggVisitReportSendTime(),
                new AggAchievementsUnlockCount()
            };

            // Codes are compared through a HashSet: if two aggregations share a code, the set is
            // smaller than the list, and the error is reported to App Center without throwing.
            var set = new HashSet<string>(AggregationList.Select(a => a.Code));
            if (AggregationList.Count != set.Count)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(new System.Exception("Aggregation codes not unique"));
            }
        }

        /// <summary>
        /// Factory that returns specific aggregation instances
        /// </summary>
        internal AggregationBase GetAggregation(string aggregationCode)
        {
            // When codes are duplicated, FirstOrDefault returns the earliest one in
            // AggregationList.
            AggregationBase aggregation = AggregationList.FirstOrDefault(x => x.Code == aggregationCode);

            // Unknown, null or empty codes throw KeyNotFoundException; ActiveAggregations.Load
            // catches it and reports the code.
            if (aggregation == null)
                throw new System.Collections.Generic.KeyNotFoundException($"Aggregation with code {aggregationCode} does not exist");

            return aggregation;
        }
    }
}
