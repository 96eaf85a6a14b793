/*
 * Wraps ProgressBar so that its progress and colour can be bound. Each property's change callback
 * copies the new value into ProgressBar's own Progress or ProgressColor.
 */
using Xamarin.Forms;

namespace Ixnovik.Controls
{
    /// <summary>
    /// Progress bar with a bindable value (0 to 1) and bar colour.
    /// </summary>
    public class ExtendedProgressBar : ProgressBar
    {
        /// <summary>
        /// Copied into Progress unchanged; this class does not clamp the value to 0 to 1.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(double), typeof(ExtendedProgressBar), 0d,
                propertyChanged: (bindable, oldValue, newValue) => ((ExtendedProgressBar)bindable).Progress = (double)newValue);

        /// <summary>
        /// The callback fires only on a change, so while BarColor stays Color.Default,
        /// ProgressColor keeps whatever value it already had.
        /// </summary>
        public static readonly BindableProperty BarColorProperty =
            BindableProperty.Create(nameof(BarColor), typeof(Color), typeof(ExtendedProgressBar), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((ExtendedProgressBar)bindable).ProgressColor = (Color)newValue);

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public Color BarColor
        {
            get => (Color)GetValue(BarColorProperty);
            set => SetValue(BarColorProperty, value);
        }
    }
}
