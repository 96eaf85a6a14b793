/*
 * Lists the two scale modes an ImageReadOptions carries in ScaleType.
 */
namespace CustomForms.MediaPicker
{
    public enum ImageScaleType
    {
        BoundingSize, Resolution
    }
}
