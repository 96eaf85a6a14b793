/*
 * Shows a modal PIN entry page over the app when a logged-in account requires a PIN, and removes
 * it once the PIN is validated.
 */
using Ixnovik.Pages;
using System.Linq;
using CustomForms.Core;
using Xamarin.Forms;

namespace Ixnovik.Services
{
    // account pin should always be set for locking on resume
    // not setting pin will result no request from pin
    public static class PinLock
    {
        public static bool CanShow => 
            AppConfig.IsLoggedIn
            && AppConfig.CurrentAccount != null
            && AppConfig.CurrentAccount.RequirePin
            && !App.PreventPinRequest;

        public static void Lock()
        {
            if (!CanShow)
            {
                return;
            }

            // A null Navigation makes the comparison false, so the check falls through.
            bool isShowingPinAlready = Application.Current.MainPage.Navigation?.ModalStack.Any(page => page is PinInput) == true;
            if (isShowingPinAlready)
            {
                return;
            }

            Page current = Application.Current.MainPage;
            // No lock is shown over the login, data loading or PIN display pages.
            if (current is Login || current is LoadData || current is ShowPin)
            {
                return;
            }

            var pin = new PinInput();
            // Unlock removes this handler again, so the view model keeps no reference to the
            // static handler.
            pin.BindingContext.PinValidated += Unlock;
            Application.Current.MainPage.Navigation?.PushModalAsync(pin);
        }

        private static void Unlock(object sender, System.EventArgs args)
        {
            (sender as ViewModels.PinInput).PinValidated -= Unlock;
            // Pops whichever modal is on top, which is expected to be the PIN page pushed by Lock.
            Application.Current.MainPage.Navigation?.PopModalAsync();
        }
    }
}
