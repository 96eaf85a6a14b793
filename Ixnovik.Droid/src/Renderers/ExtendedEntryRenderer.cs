/*
 * Android renderer for ExtendedEntry that adds three behaviours to the stock entry: an error
 * message on the EditText, a read-only mode and a click command. Read-only and the click listener
 * are applied on attach and again when their properties change. The error is pushed when Error or
 * Text changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Android.Widget;
using Ixnovik.Controls;
using Ixnovik.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using View = Android.Views.View;

[assembly: ExportRenderer(typeof(ExtendedEntry), typeof(ExtendedEntryRenderer))]
namespace Ixnovik.Droid.Renderers
{
    public class ExtendedEntryRenderer : EntryRenderer, View.IOnClickListener
    {
        public ExtendedEntry Element
        {
            get { return base.Element as ExtendedEntry; }
        }

        public ExtendedEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Error is not set here. It first appears when Error or Text changes.
            UpdateReadOnly();
            UpdateOnClick();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(sender, args);

            // Text changes reapply the bound Error so the shown message keeps matching the element
            // after edits.
            if(args.PropertyName == ExtendedEntry.ErrorProperty.PropertyName ||
                args.PropertyName == Entry.TextProperty.PropertyName)
                UpdateError();

            if (args.PropertyName == ExtendedEntry.ReadOnlyProperty.PropertyName)
                UpdateReadOnly();

            if (args.PropertyName == ExtendedEntry.OnClickProperty.PropertyName)
                UpdateOnClick();
        }

        public void OnClick(View v)
        {
            // The command gets a null parameter. With no command bound, a click does nothing.
            Element.OnClick?.Execute(null);
        }

        private void UpdateError()
        {
            Control.Error = Element.Error;
        }

        private void UpdateOnClick()
        {
            Control.SetOnClickListener(this);
        }

        private void UpdateReadOnly()
        {
            // Without focus the keyboard does not open, while taps still reach the click listener.
            Control.Focusable = !Element.ReadOnly;
            Control.FocusableInTouchMode = !Element.ReadOnly;
        }
    }
}
