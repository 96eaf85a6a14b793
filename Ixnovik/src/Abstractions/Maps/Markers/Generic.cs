/*
 * A map pin that, when tapped, opens the device's maps app at the pin's position with its label as
 * the place name.
 */
using Xamarin.Forms.Maps;
using Xamarin.Essentials;

namespace Ixnovik.Abstractions.Maps.Markers
{
    public class Generic : Pin
    {
        public Generic() : base()
        {
        }

        public virtual async void OnMarkerClicked(object sender, PinClickedEventArgs args)
        {
            // A sender that is not a Generic pin is ignored.
            var pin = sender as Generic;

            if (pin == null)
            {
                return;
            }

            var mapLaunchOptions = new MapLaunchOptions
            {
                Name = pin.Label
            };

            await Xamarin.Essentials.Map.OpenAsync(pin.Position.Latitude, pin.Position.Longitude, mapLaunchOptions);
        }

        /// <summary>
        /// Left empty so subclasses can react to a tap on the info window.
        /// </summary>
        public virtual async void OnInfoWindowClicked(object sender, PinClickedEventArgs args)
        {
        }
    }
}
