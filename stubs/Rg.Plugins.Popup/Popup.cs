// Stand-in for Rg.Plugins.Popup (package not served here): a popup is a ContentPage shown through Xamarin.Forms'
// modal navigation of the application's main page.
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>Whether a tap outside the popup closes it.</summary>
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }

        public bool IsAnimated { get; }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        /// <summary>Raised before a popup is closed through PopAsync.</summary>
        public event EventHandler<PopupNavigationEventArgs> Popping;

        private static INavigation Navigation => Application.Current.MainPage.Navigation;

        public Task PushAsync(PopupPage page, bool animate = true) => Navigation.PushModalAsync(page, animate);

        /// <summary>Closes the popup on top of the modal stack.</summary>
        public async Task PopAsync(bool animate = true)
        {
            if (!(Navigation.ModalStack.LastOrDefault() is PopupPage page))
            {
                throw new InvalidOperationException("No popup page is open.");
            }
            Popping?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            await Navigation.PopModalAsync(animate);
        }
    }
}
