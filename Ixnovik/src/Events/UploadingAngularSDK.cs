/*
 * Delegate type for handlers of an upload event, receiving UploadEventArgs.
 */
namespace Ixnovik.Events
{
    public delegate void Uploading(object sender, UploadEventArgs args);
}
