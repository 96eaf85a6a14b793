/*
 * Base class for view models that drive Xamarin.Forms pages. Most navigation helpers expect
 * Application.Current.MainPage to be a FlyoutPage whose Detail is a NavigationPage, and they push,
 * pop or replace pages on that detail stack. ShowPage instead swaps the whole root page. ShowModal
 * and CloseModal use the root page's modal stack, and ShowPopup and ClosePopup use the global
 * Rg.Plugins.Popup stack. The class also holds shared alert wrappers, a way to raise change
 * notifications for every property, and the standard Dispose pattern with a finalizer.
 */
using Ixnovik.Helpers;
using Ixnovik.Pages;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ixnovik.ViewModels
{
    public abstract class Base : BindableObject, IDisposable
    {
        /// <summary>
        /// Set on the first Dispose call, so later calls from Dispose() or the finalizer return
        /// early.
        /// </summary>
        bool disposed;

        /// <summary>
        /// Null when the root page is not a FlyoutPage, for example after ShowPage has replaced it
        /// with a plain page; PopToRoot checks for this case.
        /// </summary>
        protected FlyoutPage HomePage
            => Application.Current.MainPage as FlyoutPage;

        /// <summary>
        /// Requires HomePage to be non-null, and gives null when the detail is not a
        /// NavigationPage.
        /// </summary>
        public NavigationPage Navigation =>
            HomePage.Detail as NavigationPage;

        public virtual string Title
        {
            get;
            protected set;
        }

        /// <summary>
        /// Runs only when Dispose() was never called, because Dispose() suppresses finalization;
        /// false marks the finalizer path.
        /// </summary>
        ~Base()
        {
            Dispose(false);
        }

        /// <summary>
        /// Empty default, so derived view models override only the page events they need.
        /// </summary>
        public virtual async Task OnPageAppearing()
        {
        }

        public virtual void OnPageDisappearing()
        {
        }

        protected void ShowPage(Page page)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            // The root swap is posted to the UI thread, so ShowPage returns before MainPage
            // changes, while the null check above throws at once.
            RunOnMainThread(() =>
            {
                Application.Current.MainPage = page;
            });
        }

        /// <summary>
        /// Pushing onto the detail stack keeps the flyout around the new page.
        /// </summary>
        protected async Task NavigateTo(Page page, bool animated = true)
        {
            await (HomePage.Detail as NavigationPage).PushAsync(page, animated);
        }

        protected async Task PopNavigation(bool animation = true)
        {
            var navigationPage = HomePage.Detail as NavigationPage;
            // Unlike NavigateTo, this does nothing when the detail is not a NavigationPage.
            if (navigationPage == null)
            {
                return;
            }

            await navigationPage.PopAsync(animation);
        }

        /// <summary>
        /// async void, so callers cannot await the pop, and code after the call runs before it
        /// finishes.
        /// </summary>
        protected async void PopToRoot()
        {
            if (HomePage == null)
            {
                return;
            }

            var navigationPage = (HomePage)?.Detail as NavigationPage;
            if (navigationPage == null)
            {
                return;
            }

            await navigationPage.PopToRootAsync();
        }

        protected Task ShowModal(Page page)
        {
            // Uses the root page's navigation, so the modal covers both the flyout and its detail.
            return Application.Current.MainPage.Navigation?.PushModalAsync(page);
        }

        protected Task<Page> CloseModal()
        {
            return Application.Current.MainPage.Navigation?.PopModalAsync();
        }

        protected Task ShowPopup(PopupPage page)
        {
            return PopupNavigation.Instance.PushAsync(page);
        }

        protected async void ClosePopup()
        {
            await PopupNavigation.Instance.PopAsync();
        }

        protected void RunOnMainThread(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }

        protected async Task ShowAlert(string title, string message)
        {
            await Alert.ShowAlert(title, message);
        }

        protected async Task ShowAlert(string title, string message, string accept)
        {
            await Alert.ShowAlert(title, message, accept);
        }

        protected Task<bool> ShowAlert(string title, string message, string accept, string cancel)
        {
            return Alert.ShowAlert(title, message, accept, cancel);
        }

        protected void AllPropertiesChanged()
        {
            // GetRuntimeProperties includes inherited properties, so bindings to base members such
            // as Title are refreshed too.
            foreach (PropertyInfo prop in GetType().GetRuntimeProperties())
            {
                OnPropertyChanged(prop.Name);
            }
        }

        protected void NavigateToCustomForm(CustomForm customFormHelper)
        {
            // The stack is walked from the root up, and each page is inserted before the same
            // current page, so the old order is kept beneath the form; for example, stack [A, B]
            // with form page F becomes [A, B, F].
            foreach (Page page in this.Navigation.Navigation.NavigationStack)
            {
                customFormHelper.CurrentForm.Navigation.InsertPageBefore(page, ((NavigationPage)customFormHelper.CurrentForm).CurrentPage);
            }

            // The form becomes the detail, and the swipe gesture is turned off so the flyout
            // cannot be dragged open while the form is shown.
            this.HomePage.Detail = customFormHelper.CurrentForm;
            this.HomePage.IsGestureEnabled = false;
        }

        /// <summary>
        /// Reverses NavigateToCustomForm: newPage becomes the root of a fresh NavigationPage that
        /// replaces the detail, the flyout closes and its swipe gesture is turned back on.
        /// </summary>
        protected async Task NavigateBackFromCustomForm(BaseContentPage newPage)
        {
            FlyoutPage MasterPage = Application.Current.MainPage as FlyoutPage;

            NavigationPage nav = new NavigationPage();
            nav.BarBackgroundColor = Constants.Colors.IxnovikColor;
            nav.BarTextColor = Color.White;
            // Sizes newPage to the current detail area before it is pushed.
            newPage.Layout(MasterPage.DetailBounds);
            await nav.PushAsync(newPage);
            MasterPage.Detail = nav;
            MasterPage.IsPresented = false;
            MasterPage.IsGestureEnabled = true;
        }

        /// <summary>
        /// Only sets the flag here; isDisposing is true from Dispose() and false from the
        /// finalizer.
        /// </summary>
        public virtual void Dispose(bool isDisposing)
        {
            //If already disposed at once, return.
            if (disposed)
            {
                return;
            }

            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Forces a relayout only when the current detail page is a ContentPage whose content is a
        /// ScrollView; a null anywhere in that chain makes it a no-op.
        /// </summary>
        public void UpdateScrollView()
        {
            ((this.Navigation?.CurrentPage as ContentPage)?.Content as ScrollView)?.ForceLayout();
        }
    }
}
