/*
 * Holds settings for reading an image, and Validate checks their ranges, throwing
 * ArgumentOutOfRangeException when Quality is outside 1 to 100 or Size is below 1.
 */
using System;
namespace CustomForms.MediaPicker
{
    public class ImageReadOptions
    {
        public int Quality { get; set; }
        public int Size { get; set; }
        public ImageScaleType ScaleType { get; set; }
        /// <summary>
        /// Floating-point division maps Quality onto 0.01 to 1.0, so 75 gives 0.75 instead of
        /// truncating to 0.
        /// </summary>
        public float QualityRatio => Quality / 100.0f;
        public void Validate()
        {
            if(Quality < 1 || Quality > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(Quality), "Quality must be between 1 and 100");
            }
            if(Size < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(Size), "Size must be greater than 1");
            }
        }
    }
}
