using Xamarin.Forms;

namespace Ixnovik.Controls
{
    /// <summary>
    /// Star rating; null until the user picks a value.
    /// </summary>
    public class RatingView : View
    {
        public static readonly BindableProperty RatingProperty =
            BindableProperty.Create(nameof(Rating), typeof(int?), typeof(RatingView), null, BindingMode.TwoWay);

        public int? Rating
        {
            get => (int?)GetValue(RatingProperty);
            set => SetValue(RatingProperty, value);
        }
    }
}
