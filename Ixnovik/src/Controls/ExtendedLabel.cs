/*
 * A Label with one extra bindable float, CornerRadius, which defaults to 0. This class only stores
 * the value.
 */
using Xamarin.Forms;

namespace Ixnovik.Controls
{
    /// <summary>
    /// Label whose background has rounded corners.
    /// </summary>
    public class ExtendedLabel : Label
    {
        /// <summary>
        /// The default must be 0f, not 0: an int default would not match the float type, and
        /// BindableProperty.Create would throw.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(ExtendedLabel), 0f);

        public float CornerRadius
        {
            get => (float)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
