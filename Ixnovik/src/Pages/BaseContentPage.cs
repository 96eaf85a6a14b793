/*
 * Forwards each page appear and disappear event to a view model derived from Base, after
 * Xamarin.Forms' own handling.
 */
using Ixnovik.ViewModels;
using Xamarin.Forms;

namespace Ixnovik.Pages
{
    public abstract class BaseContentPage : ContentPage
    {
        /// <summary>
        /// Null when the context isn't a Base, which skips the hooks below.
        /// </summary>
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
    }
}
