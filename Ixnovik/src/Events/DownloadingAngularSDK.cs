/*
 * Delegate type for handlers of a download event, receiving DownloadEventArgs.
 */
namespace Ixnovik.Events
{
    public delegate void Downloading(object sender, DownloadEventArgs args);
}
