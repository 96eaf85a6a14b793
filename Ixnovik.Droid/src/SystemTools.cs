/*
 * Android side of ISystemTools. Memory figures are read fresh from ActivityManager on each
 * property access, and location counts as enabled across the GPS and network providers. Two
 * shortcuts open the system screens for location settings and for this app's details.
 */
using System;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Net;
using Ixnovik.Helpers;
using Xamarin.Essentials;


namespace Ixnovik.Droid
{
    public class SystemTools : ISystemTools
    {
        long ISystemTools.AvailableMemory
        {
            // Each memory property fetches a new snapshot in bytes, so two reads can disagree.
            get { return GetMemoryInfo().AvailMem; }
        }

        bool ISystemTools.IsLocationEnabled
        {
            get
            {
                var locationManager = Application.Context.GetSystemService(Context.LocationService) as LocationManager;

                // A missing location service is reported as location off.
                if (locationManager == null)
                    return false;

                bool gpsEnabled = locationManager.IsProviderEnabled(LocationManager.GpsProvider);
                bool networkEnabled = locationManager.IsProviderEnabled(LocationManager.NetworkProvider);

                // Either provider being on counts as enabled.
                return gpsEnabled || networkEnabled;
            }
        }

        bool ISystemTools.IsMemoryLow
        {
            get { return GetMemoryInfo().LowMemory; }
        }

        long ISystemTools.LowMemoryThreshold
        {
            get { return GetMemoryInfo().Threshold; }
        }

        long ISystemTools.TotalMemory
        {
            get { return GetMemoryInfo().TotalMem; }
        }

        void ISystemTools.OpenLocationSettings()
        {
            var settingsIntent = new Intent("android.settings.LOCATION_SOURCE_SETTINGS");
            // NewTask is required because the activity is started from the application context,
            // not from an activity.
            settingsIntent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(settingsIntent);
        }

		void ISystemTools.OpenAppSettings()
		{
			var context = Application.Context;
			var settingsIntent = new Intent("android.settings.APPLICATION_DETAILS_SETTINGS");
            settingsIntent.AddFlags(ActivityFlags.NewTask);

			// The package URI selects this app's own details page.
			var uri = global::Android.Net.Uri.FromParts("package", AppInfo.PackageName, null);
            settingsIntent.SetData(uri);

            Application.Context.StartActivity(settingsIntent);
		}

        [Obsolete("Use Xamarin.Essentials Instead (https://docs.microsoft.com/pt-br/xamarin/essentials/maps)")]
        void ISystemTools.RouteTo(double latitude, double longitude, string label)
        {
        }

        private ActivityManager.MemoryInfo GetMemoryInfo()
        {
            var activityManager = global::Android.App.Application.Context.GetSystemService(Context.ActivityService) as ActivityManager;
            var memoryInfo = new ActivityManager.MemoryInfo();
            // Fills memoryInfo in place.
            activityManager.GetMemoryInfo(memoryInfo);

            return memoryInfo;
        }
    }
}
