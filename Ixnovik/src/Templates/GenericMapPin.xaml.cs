/*
 * Map pin data template, compiled from XAML at build time, whose handlers pass pin clicks and
 * info-window clicks to the pin's bound Generic object, which is given as the sender along with
 * the original event arguments.
 */
using Ixnovik.Abstractions.Maps.Markers;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericMapPin : DataTemplate
    {
        public GenericMapPin()
        {
            InitializeComponent();
        }

        private void MarkerClicked(object sender, PinClickedEventArgs e)
        {
            // If the pin is bound to anything other than Generic, the click is silently ignored.
            if ((sender as Pin).BindingContext is Generic ctx)
                ctx.OnMarkerClicked(ctx, e);
        }

        private void InfoWindowClicked(object sender, PinClickedEventArgs e)
        {
            if ((sender as Pin).BindingContext is Generic ctx)
                ctx.OnInfoWindowClicked(ctx, e);
        }
    }
}
