/*
 * Presents one stored contact on a detail page: name, job and email show "-" when empty, and the
 * company name is empty text when there is no company. Loading starts in the constructor and again
 * whenever this contact is saved. Email, phone, address and company are fetched by separate async
 * void methods, each raising its own property change. The save-message subscription is taken when
 * the page appears and dropped when it disappears or the view model is disposed.
 */
using System;
using Ixnovik.Cells;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Localization;
using Ixnovik.Pages;
using Xamarin.Forms;

using Ixnovik.Extensions;
using System.Threading.Tasks;

namespace Ixnovik.ViewModels
{
    public class Contact : BaseDetail<Ixnovik.Databases.Models.Contact>
    {
        /// <summary>
        /// Redeclares the base detail item with the concrete contact type.
        /// </summary>
        new public Ixnovik.Databases.Models.Contact Item
        {
            get
            {
                return base.Item;
            }
            set
            {
                base.Item = value;
            }
        }

        public string CompanyName
        {
            get
            {
                if (Item.Company == null)
                {
                    return string.Empty;
                }
                return Item.Company.BrandName;
            }
        }

        public string Name
        {
            get
            {
                return Item.Name.Coalesce("-");
            }
        }

        public string JobDescription
        {
            get
            {
                return Item.JobDescription.Coalesce("-");
            }
        }

        public string Email
        {
            get
            {
                return Item.Email.EmailAddress.Coalesce("-");
            }
        }

        public Databases.Models.Address Address
        {
            get
            {
                return Item.Address;
            }
        }

        public bool HasAddress
        {
            get
            {
                // Lets the view hide the address block until LoadAddresses has fetched an address.
                return Item.Address != null;
            }
        }

        public Ixnovik.Cells.Phone Phone { get; set; }

        public Contact(Ixnovik.Databases.Models.Contact item) : base(item)
        {
            this.LoadData();
        }

        public override void Dispose(bool isDisposing)
        {
            // Drops the contact save subscription, so the messaging center no longer calls into
            // this instance.
            MessagingCenter.Unsubscribe<string, Ixnovik.Databases.Models.Messages.Model>(this, typeof(Ixnovik.Databases.Models.Contact).FullName);
            base.Dispose(isDisposing);
        }

        public override async Task OnPageAppearing()
        {
            await base.OnPageAppearing();

            SubscribeEvents();
        }

        public override void OnPageDisappearing()
        {
            base.OnPageDisappearing();

            UnsubscribeEvents();
        }

        private async void LoadData()
        {
            // During a migration only a warning is shown, so the contact's children stay unloaded.
            if (AppConfig.IsMigrating)
            {
                await ShowAlert(AppResources.DialogTitleWarning, AppResources.MigrationRunning);
                return;
            }

            LoadEmail();
            LoadPhone();
            LoadAddresses();
            LoadCompany();
        }

        private async void LoadPhone()
        {
            await Item.GetPhones();
            // Links the fetched phone back to this contact before wrapping it in a cell.
            Item.Phone.Contact = Item;
            Phone = new Ixnovik.Cells.Phone(Item.Phone);
            OnPropertyChanged("Phone");
        }

        private async void LoadEmail()
        {
            await Item.GetEmails();
            OnPropertyChanged("Email");
        }

        private async void LoadAddresses()
        {
            await Item.GetAddress();
            OnPropertyChanged("Address");
            OnPropertyChanged("HasAddress");
        }

        private async void LoadCompany()
		{
			// Skips the lookup when the caller already attached the company, as the contacts list
			// does on selection.
			if (Item.Company == null) {
				await Item.GetCompany();
			}
            OnPropertyChanged("CompanyName");
        }
        
        private void SubscribeEvents()
        {
            // Unsubscribing first means repeated appearances leave a single registration instead
            // of stacking handlers.
            MessagingCenter.Unsubscribe<string, Ixnovik.Databases.Models.Messages.Model>(this, typeof(Ixnovik.Databases.Models.Contact).FullName);

            MessagingCenter.Subscribe<string, Ixnovik.Databases.Models.Messages.Model>(this, typeof(Ixnovik.Databases.Models.Contact).FullName, OnContactSaved);
        }

        private void UnsubscribeEvents()
        {
            MessagingCenter.Unsubscribe<string, Ixnovik.Databases.Models.Messages.Model>(this, typeof(Ixnovik.Databases.Models.Contact).FullName);
        }

		/// <summary>
		/// Swaps in the saved instance of the shown contact, then reloads its children and refreshes
		/// every binding; saves of other contacts are ignored.
		/// </summary>
		private void OnContactSaved(string database, Databases.Models.Messages.Model arg)
        {
            var contact = arg.Item as Databases.Models.Contact;
            if (!contact.Id.Equals(Item.Id)) return;
            Item = contact;
            this.LoadData();
            AllPropertiesChanged();
        }

        /// <summary>
        /// Detaches itself from the closing form page and then reloads the children and refreshes
        /// every binding, so it runs only once per attachment.
        /// </summary>
        private void FormClosed(object sender, EventArgs e)
        {
            (sender as Pages.ContactForm).Disappearing -= FormClosed;
            this.LoadData();
            AllPropertiesChanged();
        }
    }
}
