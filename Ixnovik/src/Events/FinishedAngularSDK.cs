/*
 * Delegate type for handlers of a finished event, receiving StatusEventArgs.
 */
namespace Ixnovik.Events
{
    public delegate void Finished(object sender, StatusEventArgs args);
}
