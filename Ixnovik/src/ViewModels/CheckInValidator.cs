using System;
using System.Threading.Tasks;
using Ixnovik.Extensions;
using Xamarin.Essentials;

namespace Ixnovik.ViewModels
{
    /// <summary>
    /// Decides whether a visit may be checked in from where the device is: location must be on and
    /// allowed, and the device must be within the auto-start distance of the address. The distance
    /// block can be lifted by the user (AllowDistantCheckIn = false).
    /// </summary>
    public class CheckInValidator
    {
        private readonly Databases.Models.Address address;
        private bool allowDistantCheckIn;

        public bool IsLocationDisabled { get; set; }
        public bool IsLocationUnauthorized { get; set; }

        /// <summary>
        /// True while the device is too far (or its distance unknown) and the user has not
        /// confirmed a distant check-in.
        /// </summary>
        public bool AllowDistantCheckIn
        {
            get => allowDistantCheckIn;
            set
            {
                allowDistantCheckIn = value;
                UpdateCanCheckIn();
            }
        }

        public bool CanCheckIn { get; private set; }

        /// <summary>
        /// Latitude and longitude 0 until a position is obtained.
        /// </summary>
        public Location CurrentLocation { get; private set; } = new Location();

        /// <summary>
        /// Metres from the address; zero or less when it could not be measured.
        /// </summary>
        public double CheckInDistance { get; private set; }

        public CheckInValidator(Databases.Models.Address address)
        {
            this.address = address;
        }

        public async Task Validate()
        {
            IsLocationDisabled = false;
            IsLocationUnauthorized = false;
            CheckInDistance = -1;

            try
            {
                CurrentLocation = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromSeconds(15))) ?? new Location();
            }
            catch (FeatureNotEnabledException)
            {
                IsLocationDisabled = true;
            }
            catch (PermissionException)
            {
                IsLocationUnauthorized = true;
            }

            var target = address?.MainLocation;
            if (target?.Latitude == null || target.Longitude == null)
            {
                // An address without coordinates cannot be checked for distance.
                allowDistantCheckIn = false;
            }
            else if (CurrentLocation.Latitude == 0)
            {
                allowDistantCheckIn = true;
            }
            else
            {
                var destination = new Location(target.Latitude.Value, target.Longitude.Value);
                var distance = CurrentLocation.DistanceTo(destination, RemoteConfig.AppointmentAutoStartDistance);
                CheckInDistance = Math.Round(CurrentLocation.CalculateDistance(destination, DistanceUnits.Kilometers) * 1000);
                allowDistantCheckIn = distance.Precision != Constants.Geolocation.Distance.Arriving;
            }

            UpdateCanCheckIn();
        }

        private void UpdateCanCheckIn()
        {
            CanCheckIn = !IsLocationDisabled && !IsLocationUnauthorized && !allowDistantCheckIn;
        }
    }
}
