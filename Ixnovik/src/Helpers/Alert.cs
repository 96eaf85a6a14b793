/*
 * Shows modal alerts on the application's current main page. The two- and three-argument forms
 * only wait for dismissal, and the first of them uses the localized Ok text for its button. The
 * four-argument form returns true when the accept button is pressed.
 */
using System;
using System.Threading.Tasks;
using Ixnovik.Localization;
using Xamarin.Forms;

namespace Ixnovik.Helpers
{
    public static class Alert
    {
        static void RunOnMainThread(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }

        public static async Task ShowAlert(string title, string message) {
            await Application.Current.MainPage.DisplayAlert(title, message, AppResources.Ok);
        }

        public static async Task ShowAlert(string title, string message, string accept) {
            await Application.Current.MainPage.DisplayAlert(title, message, accept);
        }

        /// <summary>
        /// Returns the DisplayAlert task directly so the caller awaits the user's choice.
        /// </summary>
        public static Task<bool> ShowAlert(string title, string message, string accept, string cancel) {
            return Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
        }
    }
}
