/*
 * Binds a RatingView to an Android RatingBar in both directions. The element's Rating is copied to
 * the bar on attach and on each Rating change, and changes made on the bar are written back to the
 * element. The change handler is attached for a new element and detached for an old one.
 */
using System.ComponentModel;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Ixnovik.Controls;
using Ixnovik.Droid.Renderers;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(RatingView), typeof(RatingViewRenderer))]
namespace Ixnovik.Droid.Renderers
{
    public class RatingViewRenderer : ViewRenderer<RatingView, RatingBar>
    {
        public RatingViewRenderer(Context context)
                : base(context)
        {
        }

        protected override RatingBar CreateNativeControl()
        {
            var ratingBar = new RatingBar(Context);

            var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            ratingBar.LayoutParameters = layoutParams;

            // Five stars in whole steps, so ratings fall on 0 to 5.
            ratingBar.StepSize = 1.0f;
            ratingBar.NumStars = 5;

            return ratingBar;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<RatingView> e)
        {
            base.OnElementChanged(e);

            // The control is created here only if none has been set yet.
            if (Control == null)
                SetNativeControl(CreateNativeControl());

            if (e.NewElement != null)
            {
                UpdateRating();

                Control.RatingBarChange += OnRatingBarChanged;
            }

            if (e.OldElement != null)
            {
                Control.RatingBarChange -= OnRatingBarChanged;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName.Equals(RatingView.RatingProperty.PropertyName))
            {
                UpdateRating();
            }
        }

        private void OnRatingBarChanged(object sender, RatingBar.RatingBarChangeEventArgs e)
        {
            // The float rating is truncated to int. With step size 1 it is already whole.
            Element.Rating = (int)e.Rating;
        }

        private void UpdateRating()
        {
            // A null rating leaves the bar at its current value.
            if (Element.Rating.HasValue)
            {
                Control.Rating = (float)Element.Rating.Value;
            }
        }
    }
}
