/*
 * Declares picker operations built around a PhotoCaptureContext: allocate it, fill it by capturing
 * a photo, read it resized with options, then clear it; Resize works on raw bytes with no context.
 */
using System.Threading.Tasks;

namespace CustomForms.MediaPicker
{
    public interface IMediaPicker
    {
        PhotoCaptureContext AllocatePhotoCaptureContext();
        Task<bool> CapturePhotoAsync(PhotoCaptureContext context);
        void ClearContext(PhotoCaptureContext context);
        byte[] ResizeAndRead(PhotoCaptureContext context, ImageReadOptions options);
        byte[] Resize(byte[] imageData, ImageReadOptions options);
    }
}
