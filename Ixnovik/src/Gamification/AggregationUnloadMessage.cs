/*
 * Carries the code of an aggregation to remove; ActiveAggregations listens for it and unloads
 * every loaded aggregation with that code. A null or empty code throws at construction.
 */
using System;

namespace Ixnovik.Gamification
{
    internal class AggregationUnloadMessage
    {
        internal string AggregationCode { get; private set; }

        internal AggregationUnloadMessage(string aggregationCode)
        {
            if (string.IsNullOrEmpty(aggregationCode))
            {
                throw new ArgumentNullException(nameof(aggregationCode));
            }
            AggregationCode = aggregationCode;
        }
    }
}
