/*
 * Popup version of BaseContentPage: relays appear and disappear events to a Base view model, and
 * lets subclasses block back-button dismissal.
 */
using Ixnovik.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Ixnovik.Pages
{
    public abstract class BasePopupPage : PopupPage
    {
        public virtual bool IsModal => false;

        public new Base BindingContext
        {
            get => base.BindingContext as Base;
            set => base.BindingContext = value;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext != null)
                BindingContext.OnPageAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (BindingContext != null)
                BindingContext.OnPageDisappearing();
        }

        /// <summary>
        /// Returning true marks the back press as handled, so a popup whose IsModal is overridden
        /// to true stays open.
        /// </summary>
        protected override bool OnBackButtonPressed() =>
            IsModal;
    }
}
