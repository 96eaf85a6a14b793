using System;
namespace Ixnovik.Gamification.Aggregations
{
    /// <summary>
    /// Result published by an aggregation; Value holds a boxed int, float, double, TimeSpan or
    /// string.
    /// </summary>
    internal class AggregationResultMessage
    {
        /// <summary>
        /// Gets the aggregation that sent this message
        /// </summary>
        public AggregationBase Aggregation { get; private set; }

        /// <summary>
        /// Gets the value that was set by aggregation
        /// </summary>
        public object Value { get; private set; }

        /// <summary>
        /// Represent the result of aggregation processing of an incoming message
        /// </summary>
        internal AggregationResultMessage(AggregationBase sender, int value)
        {
            Aggregation = sender;
            Value = value;
        }

        /// <summary>
        /// Represent the result of aggregation processing of an incoming message
        /// </summary>
        internal AggregationResultMessage(AggregationBase sender, float value)
        {
            Aggregation = sender;
            Value = value;
        }

        /// <summary>
        /// Represent the result of aggregation processing of an incoming message
        /// </summary>
        internal AggregationResultMessage(AggregationBase sender, double value)
        {
            Aggregation = sender;
            Value = value;
        }

        /// <summary>
        /// Represent the result of aggregation processing of an incoming message
        /// </summary>
        internal AggregationResultMessage(AggregationBase sender, TimeSpan value)
        {
            Aggregation = sender;
            Value = value;
        }

        /// <summary>
        /// Represent the result of aggregation processing of an incoming message
        /// </summary>
        internal AggregationResultMessage(AggregationBase sender, string value)
        {
            Aggregation = sender;
            Value = value;
        }
    }
}
