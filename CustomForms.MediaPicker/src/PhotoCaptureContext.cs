/*
 * Carries a photo as a file path, raw bytes, or both; each single-value constructor fills the
 * other member with an empty value, and ClearData resets both.
 */
namespace CustomForms.MediaPicker
{
    public class PhotoCaptureContext
    {    
        public string FilePath { get; set; }
        public byte[] ImageData { get; set; }
        public PhotoCaptureContext(string filePath)
        {
            FilePath = filePath;
            ImageData = new byte[0];
        }
        public PhotoCaptureContext(byte[] imageData)
        {
            ImageData = imageData;
            FilePath = "";
        }
        public PhotoCaptureContext(string filePath, byte[] imageData)
        {
            FilePath = filePath;
            ImageData = imageData;
        }
        public void ClearData()
        {
            FilePath = string.Empty;
            // After ClearData, ImageData is null rather than empty, so readers must check for
            // null.
            ImageData = null;
        }
    }
}
