/*
 * Delegate type for status handlers, receiving ProgressEventArgs with each notification.
 */
namespace Ixnovik.Events
{
    public delegate void OnStatus(object sender, ProgressEventArgs args);
}
