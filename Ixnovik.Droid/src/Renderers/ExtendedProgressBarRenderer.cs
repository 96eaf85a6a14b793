/*
 * Android renderer for ExtendedProgressBar that shows an indeterminate bar tinted with BarColor.
 * Once the element's Value rounds above zero, it switches to a determinate bar on a 0 to 100
 * scale.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Ixnovik.Controls;
using Ixnovik.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtendedProgressBar), typeof(ExtendedProgressBarRenderer))]
namespace Ixnovik.Droid.Renderers
{
    public class ExtendedProgressBarRenderer : ProgressBarRenderer
    {
        public ExtendedProgressBar Element
        {
            get { return base.Element as ExtendedProgressBar; }
        }

        public ExtendedProgressBarRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // Max is 100, so a Value between 0 and 1 maps straight to percent.
                Control.Max = 100;
                Control.Indeterminate = true;
                // The tint is applied only here, when the element is attached.
                SetBarColor();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if(e.PropertyName == ExtendedProgressBar.ValueProperty.PropertyName)
                SetProgress();
        }

        private void SetBarColor()
        {
            // SrcIn recolours the drawable to BarColor while keeping its alpha shape.
            Control.ProgressDrawable.SetColorFilter(Element.BarColor.ToAndroid(), PorterDuff.Mode.SrcIn);
            Control.IndeterminateDrawable.SetColorFilter(Element.BarColor.ToAndroid(), PorterDuff.Mode.SrcIn);
        }

        private void SetProgress()
        {
            // Example: Value 0.42 gives 42. Value 0.004 gives 0.4, which rounds to 0, so the bar
            // goes back to indeterminate.
            int progress = Convert.ToInt32(Element.Value * 100);
            if (progress == 0)
            {
                Control.Indeterminate = true;
            }
            else
            {
                Control.Progress = progress;
                Control.Indeterminate = false;
            }
        }
    }
}
