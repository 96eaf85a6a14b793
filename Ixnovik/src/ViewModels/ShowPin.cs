/*
 * Shows the current user's PIN. GoHome opens the Home page after a normal login, or closes the
 * modal when the page was opened for PIN recovery.
 */
using Ixnovik.Databases.Models;
using Ixnovik.Pages;
using System.Windows.Input;
using Xamarin.Forms;

namespace Ixnovik.ViewModels
{
    public class ShowPin : Base
    {
        public User User { get; private set; }
        public ICommand GoHome { get; private set; }

        private bool RecoverPin { get; set; }

        public ShowPin(bool recoverPin = false)
        {
            RecoverPin = recoverPin;
            // The user is read once at construction.
            User = AppConfig.User;

            GoHome = new Command(DoGoHome);
        }

        private void DoGoHome()
        {
            if (RecoverPin == false)
                ShowPage(new Pages.Home());
            else
                CloseModal();
        }

    }
}
