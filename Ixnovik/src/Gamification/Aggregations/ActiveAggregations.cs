/*
 * Keeps the set of aggregations currently subscribed to stored-model messages, at most one per
 * code. Load replaces the whole set: it unsubscribes and clears the current aggregations, then
 * resolves each code through a fresh AggregationsFactory and subscribes the result. An
 * AggregationUnloadMessage removes the aggregations with that code, and Clear tears everything
 * down, including that subscription. Changes to the list are made while holding a lock on the list
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixnovik.Databases.Models.Messages;
using Ixnovik.Helpers;
using Xamarin.Forms;

namespace Ixnovik.Gamification.Aggregations
{
    public class ActiveAggregations
    {
        private List<AggregationBase> Aggregations = new List<AggregationBase>();

        public ActiveAggregations()
        {
            // For HandleUnloadRequest to run, a sender must pass the AggregationUnloadMessage
            // itself as the sender and "AggregationUnloadMessage" as the message name to
            // MessagingCenter.Send.
            MessagingCenter.Subscribe<AggregationUnloadMessage>(this, nameof(AggregationUnloadMessage), HandleUnloadRequest);
        }

        /// <summary>
        /// Load aggregations based on unlock condition for the achievement
        /// </summary>
        internal void Load(IEnumerable<string> aggregationCodes)
        {
            lock (Aggregations)
            {
                // A new factory builds new aggregation instances, so a reload never reuses objects
                // that ClearAggregations has already unsubscribed.
                AggregationsFactory factory = new AggregationsFactory();

                ClearAggregations();
                foreach (string code in aggregationCodes)
                {
                    // GetAggregation throws for unknown codes; such a code is tracked and skipped.
                    AggregationBase aggregation = null;
                    try
                    {
                        aggregation = factory.GetAggregation(code);
                    }
                    catch (KeyNotFoundException)
                    {
                    }
                    if (aggregation != null)
                    {
                        Load(aggregation);
                    }
                    else
                    {
                        ExceptionTracker.Track(new Exception($"Could not load aggregation with code {code}"));
                    }

                }
            }
        }

        /// <summary>
        /// Loads an aggregation
        /// </summary>
        private void Load(AggregationBase agg)
        {
            // A code already in the list is ignored, so a code passed twice is subscribed only
            // once. Subscribe runs before Add.
            if (!Aggregations.Any(x => x.Code == agg.Code))
            {
                agg.Subscribe();
                Aggregations.Add(agg);
            }
        }

        /// <summary>
        /// Handles the unload message.
        /// </summary>
        private void HandleUnloadRequest(AggregationUnloadMessage message)
        {
            // Errors from Unload are tracked together with the code instead of being raised back
            // into MessagingCenter.
            try
            {
                Unload(message.AggregationCode);
            }
            catch (System.Exception e) {
                var values = new Dictionary<string, string>() { { "ActiveAggregations.HandleUnloadRequest", "Aborted" } };
                values["Aggregation"] = message.AggregationCode;
                ExceptionTracker.Track(e, values);
            }
        }

        /// <summary>
        /// Unloads aggregation
        /// </summary>
        private void Unload(string aggregationCode)
        {
            lock (Aggregations)
            {
                var similarAggregations = Aggregations.Where(x => x.Code == aggregationCode).ToList();

                foreach (AggregationBase agg in similarAggregations)
                {
                    // Each matching aggregation is unsubscribed before it is removed, so no
                    // handler keeps receiving messages for a removed entry.
                    agg.Unsubscribe();
                }

                Aggregations.RemoveAll(x => x.Code == aggregationCode);
            }
        }

        /// <summary>
        /// Takes no lock itself; Load and Clear call it while holding the lock on Aggregations.
        /// </summary>
        private void ClearAggregations()
        {
            foreach (AggregationBase agg in Aggregations)
            {
                agg.Unsubscribe();
            }
            Aggregations.Clear();
        }

        /// <summary>
        /// Clears all logic/subscriptions
        /// </summary>
        internal void Clear()
        {
            lock (Aggregations)
            {
                ClearAggregations();
                // After this the instance no longer reacts to unload messages, because only the
                // constructor subscribes; listening again needs a new ActiveAggregations.
                MessagingCenter.Unsubscribe<AggregationUnloadMessage>(this, nameof(AggregationUnloadMessage));
            }
        }
    }
}
