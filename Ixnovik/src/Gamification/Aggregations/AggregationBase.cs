/*
 * Subscribe registers with MessagingCenter under the full name of AggregationType, expecting a
 * string database name as the sender and a Model as the argument. Each message goes to Handle
 * through SafeHandle. Subclasses override Code, AggregationType and Handle, and call Publish to
 * send an AggregationResultMessage under the name "AggregationResultMessage".
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixnovik.Databases.Models.Messages;
using Ixnovik.Helpers;
using Xamarin.Forms;

namespace Ixnovik.Gamification.Aggregations
{
    /// <summary>
    /// Base class for all aggregations. Converts the raw data from message handling to result value,
    /// then publish result as event.
    /// </summary>
    internal abstract class AggregationBase
    {
        public abstract string Code { get; }

        protected abstract Type AggregationType { get; }
        #region Events handling

        public virtual void Subscribe()
        {
            // The async lambda runs as a fire-and-forget callback, so SafeHandle has to catch
            // every exception itself.
            MessagingCenter.Subscribe<string, Model>(this, AggregationType.FullName, async (database, message) =>
            {
                await this.SafeHandle(database, message);
            });
        }

        public virtual void Unsubscribe()
        {
            // Uses the same key as Subscribe; call it before dropping an instance so that it stops
            // receiving messages.
            MessagingCenter.Unsubscribe<string, Model>(this, AggregationType.FullName);
        }

        private async Task SafeHandle(string database, Model message)
        {
            try
            {
                await Handle(database, message);
            }
            catch (Exception e)
            {
                // The tracked report carries the id of the message's item so that the failing
                // record can be found.
                var extras = new Dictionary<string, string>()
                {
                    {"Message Item ID", message.Item.Id.ToString()}
                };
                ExceptionTracker.Track(e, extras);
            }
        }
        #endregion

        #region Methods to be overriden
        protected virtual async Task Handle(string database, Model message)
        {
            // A subclass that doesn't override Handle throws on every message; SafeHandle then
            // tracks that exception.
            throw new NotImplementedException("Aggregation not implemented for code:" + Code + " type:" + AggregationType.Name);
        }
        #endregion

        protected void Publish(AggregationResultMessage message)
        {
            MessagingCenter.Send(message, "AggregationResultMessage");
        }
    }
}
