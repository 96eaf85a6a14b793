/*
 * A Xamarin.Forms effect registered as Ixnovik.Effects.UnderlineEffect that underlines an Android
 * TextView through its underline paint flag. The flag is set on attach and set again when Text or
 * FormattedText changes, and it is cleared on detach.
 */
using System;
using System.ComponentModel;
using Android.Graphics;
using Android.Widget;
using Ixnovik.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


[assembly: ResolutionGroupName("Ixnovik.Effects")]
[assembly: ExportEffect(typeof(UnderlineEffect), nameof(UnderlineEffect))]
namespace Ixnovik.Droid.Effects
{
    public class UnderlineEffect : PlatformEffect
    {
        /// <summary>
        /// Null when the native control is not a TextView. Both helpers then return without
        /// changes, and any exception they hit is ignored.
        /// </summary>
        public new TextView Control
        {
            get { return base.Control as TextView; }
        }

        protected override void OnAttached()
        {
            SetUnderline();
        }

        protected override void OnDetached()
        {
            RemoveUnderline();
        }

        protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);

            if (args.PropertyName == Label.TextProperty.PropertyName || args.PropertyName == Label.FormattedTextProperty.PropertyName)
                SetUnderline();
        }

        void SetUnderline()
        {
            try
            {
                if (Control == null)
                    return;

                // Only the underline bit is added, other paint flags stay, and setting it twice
                // changes nothing.
                Control.PaintFlags |= PaintFlags.UnderlineText;

            }
            catch (Exception)
            {
            }
        }

        void RemoveUnderline()
        {
            try
            {
                if (Control == null)
                    return;

                // Clears only the underline bit and leaves the other flags.
                Control.PaintFlags &= ~PaintFlags.UnderlineText;

            }
            catch (Exception)
            {
            }
        }

    }
}
