/*
 * Delegate type for handlers notified of publishing, receiving OutgoingQueueEventArgs.
 */
namespace Ixnovik.Events
{
    public delegate void OnPublished(object sender, OutgoingQueueEventArgs args);
}
