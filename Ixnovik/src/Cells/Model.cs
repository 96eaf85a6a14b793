/*
 * Base class for cell view models that wrap a database item T and expose it to bindings.
 * Subclasses add properties that read and write through Item, and they use the protected helpers
 * to navigate or show popups. Validate runs a FormValidator created for the runtime subclass type
 * and publishes its errors through Errors and HasErrors.
 */
using Ixnovik.Databases.Models;
using Ixnovik.Extensions;
using Ixnovik.Helpers;
using Ixnovik.Validations.Attributes;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Ixnovik.Validations;
using Device = Xamarin.Forms.Device;

namespace Ixnovik.Cells
{
    public abstract class Model<T> : BindableObject 
        where T : IDbModel
    {
        private bool isSyncing;
        private FormValidator itemValidator;
        public ObservableCollection<ValidationAttribute> Errors
        {
            get => errors;
            // Replacing the collection also raises HasErrors, which depends on it. Adding items to
            // the same collection raises no HasErrors change.
            set
            {
                errors = value;
                
                OnPropertyChanged(nameof(Errors));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        private ObservableCollection<ValidationAttribute> errors = new ObservableCollection<ValidationAttribute>();

        public bool HasErrors => Errors.Count > 0;

        public T Item { get; set; }
        
        public int Id
        {
            get => Item.Id;
            // Writes straight to Item and raises no change notification.
            set
            {
                var item = Item;
                item.Id = value;
            }
        }

        public bool IsSyncing
        {
            get => isSyncing;
            set
            {
                isSyncing = value;
                OnPropertyChanged(nameof(IsSyncing));
                OnPropertyChanged(nameof(SyncIcon));
            }
        }

        private FormValidator ItemValidator
        {
            get => itemValidator;
            set
            {
                itemValidator = value;
                OnPropertyChanged(nameof(ItemValidator));
            }
        }

        public string SyncIcon => IsSyncing ? "ic_indicator_sync" : "";

        public Model(T item)
        {
            Item = item;
            // GetType() gives the concrete subclass, such as ProposalForm, not Model<T>.
            ItemValidator = new FormValidator(GetType());
        }

        /// <summary>
        /// Finds the navigation stack only when MainPage is a FlyoutPage whose Detail is a
        /// NavigationPage, and does nothing otherwise. The push is queued on the main thread, so
        /// the returned task completes before the page is shown.
        /// </summary>
        protected async Task NavigateTo(Page page) =>
            Device.BeginInvokeOnMainThread(async () =>
                await (((Xamarin.Forms.Application.Current.MainPage as FlyoutPage)?.Detail as NavigationPage)?.PushAsync(page) ?? Task.CompletedTask));

        protected async Task PopNavigation(bool animation = true) =>
            await (((Xamarin.Forms.Application.Current.MainPage as FlyoutPage)?.Detail as NavigationPage)?.PopAsync(animation) ?? Task.CompletedTask);

        protected Task ShowPopup(PopupPage page) =>
            PopupNavigation.Instance.PushAsync(page);

        /// <summary>
        /// Declared async void, so callers cannot await it. A failing pop, including when the page
        /// chain resolves to null and the await throws, is reported to ExceptionTracker instead of
        /// being thrown.
        /// </summary>
        protected async void CloseModal()
        {
            try
            {
                await ((Xamarin.Forms.Application.Current.MainPage as FlyoutPage)
                    ?.Detail as NavigationPage)
                    ?.Navigation
                    .PopModalAsync();
            }
            catch(Exception ex)
            {
                ExceptionTracker.Track(ex);
            }
        }

        public void Validate()
        {
            ItemValidator.Validate(this);
            Errors = ItemValidator.Errors;
        }

    }
}
