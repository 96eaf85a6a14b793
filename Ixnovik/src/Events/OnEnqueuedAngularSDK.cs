/*
 * Delegate type for handlers notified of enqueueing, receiving OutgoingQueueEventArgs.
 */
namespace Ixnovik.Events
{
    public delegate void OnEnqueued(object sender, OutgoingQueueEventArgs args);
}
