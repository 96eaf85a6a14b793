/*
 * Scales a width and height by one factor so that a side matches a target size, which keeps the
 * aspect ratio, and returns the factor used in Scale.
 */
namespace CustomForms.MediaPicker
{
    public class Rect
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public float Scale { get; set; }

        public Rect(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public static Rect Resize(int width, int height, ImageReadOptions options)
        {
            return Resize(new Rect(width, height), options);
        }

        public static Rect Resize(Rect rect, ImageReadOptions options)
        {
            float aspectWidth = (float)options.Size / rect.Width;
            float aspectHeight = (float)options.Size / rect.Height;
            float aspect;
            if (options.ScaleType == ImageScaleType.Resolution)
            {
                // Resolution takes the larger factor, so the shorter side reaches Size: 400x200
                // with Size 100 gives factors 0.25 and 0.5, picks 0.5, and yields 200x100.
                aspect = aspectWidth > aspectHeight ? aspectWidth : aspectHeight;
            }
            else
            {
                // The smaller factor fits both sides within Size: the same input yields 100x50.
                aspect = aspectWidth < aspectHeight ? aspectWidth : aspectHeight;
            }
            // Casting to int truncates the fractional pixels.
            int newWidth = (int)(rect.Width * aspect);
            int newHeight = (int)(rect.Height * aspect);
            return new Rect(newWidth, newHeight) { Scale = aspect };
        }
    }
}
