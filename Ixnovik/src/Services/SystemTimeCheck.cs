/*
 * Compares the time reported by the server with the device clock. When they differ by more than 15
 * minutes, it shows an alert and then terminates the app. The instance is a lazily created
 * singleton.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixnovik.HTTP;
using Ixnovik.Localization;
using Xamarin.Forms;

namespace Ixnovik.Services
{
    internal class SystemTimeCheck
    {
        public static SystemTimeCheck Instance
        {
            get
            {
                return Implementation.Value;
            }
        }

        private readonly static TimeSpan MaxDifference = TimeSpan.FromMinutes(15);

        private readonly ServerTime serverTimeApi = new ServerTime();

        private SystemTimeCheck()
        {
        }

        internal async Task Run()
        {
            try
            {
                DateTime? deviceTime = await serverTimeApi.RequestTime();
                // A missing time skips the check.
                if (!deviceTime.HasValue)
                {
                    return;
                }

                DateTime now = DateTime.Now;
                // Duration makes the check symmetric. Example: server 12:00 and device 12:20 give
                // 20 minutes and trigger the alert; exactly 15 minutes does not.
                if ((deviceTime.Value - now).Duration() > MaxDifference)
                {
                    await RequestTimeSetup();
                }
            }
            catch (HttpRequestException)
            {
                // no connection to connect to time api
            }
            catch (Exception)
            {
                // any unkown exception
            }
        }

        private async Task RequestTimeSetup()
        {
            await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.SystemTimeIncorrect, AppResources.Quit);
            // Termination waits until the alert is dismissed.
            App.Terminate();
        }

        private static Lazy<SystemTimeCheck> Implementation = new Lazy<SystemTimeCheck>(() => new SystemTimeCheck(), LazyThreadSafetyMode.ExecutionAndPublication);
    }
}
