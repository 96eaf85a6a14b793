/*
 * Android renderer for ExtendedLabel that paints the label's background color and corner radius
 * through a rectangular GradientDrawable set as the native TextView's background. The drawable is
 * created in CreateNativeControl, then colored and rounded when a new element attaches. It is
 * rounded again whenever CornerRadius changes, while every other property change goes to the base
 * renderer.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Label = Xamarin.Forms.Label;

[assembly: ExportRenderer(typeof(Ixnovik.Controls.ExtendedLabel), typeof(Ixnovik.Droid.Renderers.ExtendedLabelRenderer))]
namespace Ixnovik.Droid.Renderers
{
    public class ExtendedLabelRenderer : LabelRenderer
    {
        public new Ixnovik.Controls.ExtendedLabel Element
        {
            get { return base.Element as Ixnovik.Controls.ExtendedLabel; }
        }

        public ExtendedLabelRenderer(Context context) : base(context)
        {

        }

        protected override TextView CreateNativeControl()
        {
            var roundFrame = new GradientDrawable();
            roundFrame.SetShape(ShapeType.Rectangle);

            var textField = base.CreateNativeControl();
            textField.SetPadding(4, 4, 4, 4);
            textField.SetBackgroundColor(Color.Transparent.ToAndroid());

            // This replaces the transparent color set just above, so the GradientDrawable is the
            // background that UpdateBackgroundColor and SetCornerRadius later look up.
            textField.SetBackground(roundFrame);

            return textField;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                UpdateBackgroundColor();
                SetCornerRadius();
            }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // CornerRadius changes are handled here without calling the base renderer; all other
            // properties fall through to it.
            if (e.PropertyName == Ixnovik.Controls.ExtendedLabel.CornerRadiusProperty.PropertyName)
            {
                SetCornerRadius();
            }
            else
                base.OnElementPropertyChanged(sender, e);
        }
        /// <summary>
        /// Puts the color into the drawable's fill instead of replacing the background, so the
        /// rounded shape survives; does nothing if there is no control or the background is not a
        /// GradientDrawable.
        /// </summary>
        protected override void UpdateBackgroundColor()
        {
            if (Control == null)
            {
                return;
            }
            GradientDrawable gradientBackground = Control.Background as GradientDrawable;
            if (gradientBackground == null)
            {
                return;
            }

            gradientBackground.SetColor(Element.BackgroundColor.ToAndroid());
        }

        /// <summary>
        /// GradientDrawable reads the radius in pixels, so a CornerRadius of 8 gives an 8-pixel
        /// corner.
        /// </summary>
        private void SetCornerRadius()
        {
            GradientDrawable gradientBackground = Control.Background as GradientDrawable;
            if (gradientBackground == null)
            {
                return;
            }

            gradientBackground.SetCornerRadius(Element.CornerRadius);
        }
    }
}
