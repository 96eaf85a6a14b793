/*
 * String codes for gamification metrics, grouped in the nested Code class. They cover counts,
 * durations, ratios and intervals for visits, calls, goals, proposals, companies, contacts,
 * opportunities and unlocked achievements.
 */
namespace Ixnovik.Constants
{
    public static class Gamefication
    {
        /// <summary>
        /// Each value is const, so it is copied into every assembly that uses it at compile time,
        /// and changing a code means rebuilding those assemblies. Other components see the string
        /// value, not the field name.
        /// </summary>
        public static class Code
        {
            /// <summary>
            /// The value says unlock where the name says unlocked, so text lookups must use the
            /// value as written.
            /// </summary>
            public const string ACHIEVEMENT_UNLOCKED_COUNT = "achievements_unlock_count";
            public const string ACCEPTED_PROPOSALS_COUNT = "accepted_proposals_count";
            public const string BREAK_COUNT = "break_count";
            public const string DONE_VISIT_DURATION = "done_visit_duration";
            /// <summary>
            /// The value uses plural visits, unlike DONE_VISIT_DURATION, so match on the string
            /// exactly as written.
            /// </summary>
            public const string DONE_VISIT_COUNT = "done_visits_count";
            public const string DONE_VISITS_IN_WEEK = "done_visits_in_week";
            public const string VISIT_SAME_CITY = "visit_same_city";
            public const string VISIT_DISTINCT_CITIES = "visit_distinct_cities";
            public const string VISIT_DISTINCT_STATES = "visit_distinct_states";
            public const string VISIT_DISTINCT_COUNTRIES = "visit_distinct_countries";
            public const string VISIT_SPECIFIC_COUNTRY = "visit_specific_country";
            public const string VISIT_START_DISTANCE = "visit_start_distance";
            public const string VISIT_THEN_CALL = "visit_then_call";
            public const string REPORT_SEND_INTERVAL = "report_send_interval";
            public const string COMPANY_CREATION_COUNT = "company_creation_count";
            public const string COMPANY_TAG_ATTRIBUTION_COUNT = "company_tag_attribution_count";
            public const string CONTACT_CREATION_COUNT = "contact_creation_count";
            public const string SUGGESTION_VISITS_COUNT = "suggestion_visits_count";
            public const string FAILED_GOALS_COUNT = "failed_goals_count";
            public const string GOAL_COMPLETION_TIME_RATIO = "goal_completion_time_ratio";
            public const string COMPLETED_GOALS_COUNT = "completed_goals_count";
            public const string OPPORTUNITY_CREATION_COUNT = "opportunity_creation_count";
            public const string OPPORTUNITY_INVITE_COUNT = "opportunity_invite_count";
            public const string PROPOSALS_ACCEPTANCE_TIME = "proposals_acceptance_time";
            /// <summary>
            /// The value is singular proposal_count, while the field name is plural.
            /// </summary>
            public const string PROPOSALS_COUNT = "proposal_count";
            public const string PHONE_CALL_COUNT = "phone_call_count";
            public const string PHONE_CALL_DURATION = "phone_call_duration";
            public const string PHONE_CALL_IN_DAY = "phone_call_in_day";
        }
    }
}
