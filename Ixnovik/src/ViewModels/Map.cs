/*
 * Rebuilds the pin list on every appearance from the pending appointments. Each appointment's
 * details are loaded to reach its location, and the pin is labelled with the appointment's text.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Ixnovik.Abstractions.Maps.Markers;
using Xamarin.Forms.Maps;

namespace Ixnovik.ViewModels
{
    /// <summary>
    /// Pins of the pending appointments whose address has a location.
    /// </summary>
    public class Map : Base
    {
        public ObservableCollection<Pin> Positions { get; } = new ObservableCollection<Pin>();

        public override async Task OnPageAppearing()
        {
            await base.OnPageAppearing();

            // Cleared first so that pins from an earlier appearance are not shown twice.
            Positions.Clear();
            foreach (Databases.Models.Appointment appointment in await Databases.Models.Appointment.Pending())
            {
                // Without this call the Location read next would not be filled in.
                await appointment.GetDetails();
                var location = appointment.Location;
                if (location?.Latitude == null || location.Longitude == null)
                {
                    continue;
                }

                Positions.Add(new Generic
                {
                    Label = appointment.ToString(),
                    Position = new Position(location.Latitude.Value, location.Longitude.Value)
                });
            }
        }
    }
}
