using System;
using System.Threading.Tasks;
using Ixnovik.Helpers;
using Xamarin.Essentials;

namespace Ixnovik.Services
{
    /// <summary>
    /// Base of the location tasks: each asks the device for one position and hands it to
    /// ProcessLocation, or reports a timeout or a refused permission.
    /// </summary>
    public abstract class Location
    {
        /// <summary>
        /// Default request: medium accuracy, waiting up to 15 seconds.
        /// </summary>
        protected virtual GeolocationRequest GeolocationOptions =>
            new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(15));

        /// <summary>
        /// The task's work. It returns whether the task wants to be run again; RunOnce runs it a
        /// single time either way.
        /// </summary>
        protected abstract Task<bool> DoWork();

        protected abstract Task HandleUnauthorized();

        protected abstract Task OnTimeout();

        protected abstract Task ProcessLocation(Xamarin.Essentials.Location position);

        /// <summary>
        /// Starts the work without waiting for it; failures are tracked, never thrown.
        /// </summary>
        public async void RunOnce()
        {
            try
            {
                await DoWork();
            }
            catch (Exception ex)
            {
                ExceptionTracker.Track(ex);
            }
        }

        protected async Task GetLocation()
        {
            Xamarin.Essentials.Location position;
            try
            {
                position = await Geolocation.GetLocationAsync(GeolocationOptions);
            }
            catch (Exception ex) when (ex is PermissionException || ex is FeatureNotEnabledException)
            {
                await HandleUnauthorized();
                return;
            }

            // No fix within the request's timeout.
            if (position == null)
            {
                await OnTimeout();
                return;
            }

            await ProcessLocation(position);
        }
    }
}
