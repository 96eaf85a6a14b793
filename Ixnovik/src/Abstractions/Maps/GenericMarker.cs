/*
 * A map pin with two empty click handlers that subclasses can override.
 */
using Xamarin.Forms.Maps;

namespace Ixnovik.Abstractions.Maps
{
    public class GenericMarker : Pin
    {
        public GenericMarker()
        {
        }

        public virtual void OnMarkerClicked(object sender, PinClickedEventArgs args)
        {
        }

        public virtual void OnInfoWindowClicked(object sender, PinClickedEventArgs args)
        {
        }
    }
}
