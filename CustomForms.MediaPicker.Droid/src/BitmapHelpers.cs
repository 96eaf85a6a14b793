using Android.App;
using Android.Graphics;

using JavaFile = Java.IO.File;

namespace CustomForms.MediaPicker.Droid
{
  /// <summary>
  /// Decodes and scales photos to the size that ImageReadOptions asks for (Rect.Resize).
  /// </summary>
  static class BitmapHelpers
  {
    public static Bitmap LoadAndResizeBitmap(JavaFile file, Android.Net.Uri uri, ImageReadOptions options, Activity activity)
    {
      // The bounds come first, so a large photo is decoded at the smallest power-of-two reduction that still
      // covers the target size.
      var bounds = new BitmapFactory.Options { InJustDecodeBounds = true };
      BitmapFactory.DecodeFile(file.AbsolutePath, bounds);
      if (bounds.OutWidth < 1 || bounds.OutHeight < 1)
        throw new MediaPickerException("Image could not be decoded");

      var size = Rect.Resize(bounds.OutWidth, bounds.OutHeight, options);
      int sample = 1;
      while (bounds.OutWidth / (sample * 2) >= size.Width && bounds.OutHeight / (sample * 2) >= size.Height)
        sample *= 2;

      using var decoded = BitmapFactory.DecodeFile(file.AbsolutePath, new BitmapFactory.Options { InSampleSize = sample });
      return Bitmap.CreateScaledBitmap(decoded, size.Width, size.Height, true);
    }

    public static Bitmap FromBytes(byte[] data) =>
      BitmapFactory.DecodeByteArray(data, 0, data.Length) ?? throw new MediaPickerException("Image could not be decoded");

    public static Bitmap Resize(Bitmap bitmap, ImageReadOptions options)
    {
      var size = Rect.Resize(bitmap.Width, bitmap.Height, options);
      return Bitmap.CreateScaledBitmap(bitmap, size.Width, size.Height, true);
    }
  }
}
