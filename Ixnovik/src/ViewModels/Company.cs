/*
 * Exposes one stored company to a detail page, with text that falls back to "-" when empty, phone,
 * email, address and tag children that load later, and commands that open contacts, the feed or a
 * new appointment. The constructor starts loading at once: each child load is an async void method
 * that awaits its own fetch on Item and then raises the matching property change, so bindings fill
 * in independently and in no fixed order. SubscribeEvents connects post-save signals for the
 * company and its children, and UnsubscribeEvents disconnects them; Dispose also calls
 * UnsubscribeEvents. The company, address and tag handlers first check that the saved row belongs
 * to this company.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixnovik.Cells;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Events;
using Ixnovik.Extensions;
using Ixnovik.Localization;
using Ixnovik.Pages;
using Xamarin.Forms;

namespace Ixnovik.ViewModels
{
	public class Company : BaseDetail<Ixnovik.Databases.Models.Company>
	{
		/// <summary>
		/// Redeclares the base Item with the concrete model type, so bindings and handlers can use
		/// Company members without casts.
		/// </summary>
		new public Ixnovik.Databases.Models.Company Item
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

		public string BrandName
		{
			get
			{
				return Item.BrandName;
			}
		}
		
		public string Description
		{
			get
			{
				return Item.Description.Coalesce("-");
			}
		}

		public string Website
		{
			get
			{
				return Item.Website.Coalesce("-");
			}
		}

		public string Email
        {
            get
            {
                // Reads the email child that LoadEmail fetches; the binding is refreshed once
                // GetEmails completes.
                return Item.Email.EmailAddress.Coalesce("-");
            }
        }

        public IEnumerable Addresses
        {
            get
            {
                return Item.Addresses;
            }
        }

        public IEnumerable TagAttributions
		{
			get
			{
				if (Item.TagAttributions == null) return null;
				// Projects each attribution to its tag, so the view lists tags rather than
				// attribution rows.
				return from attr in Item.TagAttributions select attr.Tag;
			}
		}

		public ICommand ShowContacts { get; private set; }
		public ICommand CreateAppointment { get; private set; }
		public ICommand ShowFeed { get; private set; }

		public Ixnovik.Cells.Phone Phone { get; set; }

		public Company (Ixnovik.Databases.Models.Company item) : base(item)
		{
			ShowContacts = new Command(DoShowContacts);
			ShowFeed = new Command(DoShowFeed);
			CreateAppointment = new Command(DoCreateAppointment);

			// Loading starts in the constructor and is not awaited, so the object is returned
			// before any child data arrives.
			LoadData();
		}

		public override void Dispose(bool isDisposing)
		{
			// Disconnects every post-save handler, so the signal registry keeps no reference to a
			// disposed view model.
			UnsubscribeEvents();

			base.Dispose(isDisposing);
		}

		public override async Task OnPageAppearing()
		{
			await base.OnPageAppearing();

			UnsubscribeEvents();
		}

		public override void OnPageDisappearing()
		{
			base.OnPageDisappearing();

			SubscribeEvents();
		}

		private void SubscribeEvents()
		{
			MessagingCenter.Unsubscribe<string, Ixnovik.Databases.Models.Messages.Model>(this, typeof(Ixnovik.Databases.Models.Company).FullName);

			Databases.Signals.PostSave.Connect<Ixnovik.Databases.Models.Company>(this, OnCompanySaved);
			Databases.Signals.PostSave.Connect<Ixnovik.Databases.Models.Email>(this, OnEmailSaved);
			Databases.Signals.PostSave.Connect<Ixnovik.Databases.Models.Phone>(this, OnPhoneSaved);
			Databases.Signals.PostSave.Connect<Ixnovik.Databases.Models.Address>(this, OnAddressSaved);
			Databases.Signals.PostSave.Connect<Ixnovik.Databases.Models.TagAttribution>(this, OnTagSaved);
		}

		private void UnsubscribeEvents()
		{
			Databases.Signals.PostSave.Disconnect<Ixnovik.Databases.Models.Company>(this);
			Databases.Signals.PostSave.Disconnect<Ixnovik.Databases.Models.Email>(this);
			Databases.Signals.PostSave.Disconnect<Ixnovik.Databases.Models.Phone>(this);
			Databases.Signals.PostSave.Disconnect<Ixnovik.Databases.Models.Address>(this);
			Databases.Signals.PostSave.Disconnect<Ixnovik.Databases.Models.TagAttribution>(this);
		}

		private async void LoadData ()
		{
            // While a migration runs, only a warning is shown and no child data is fetched, so
            // phone, addresses and tags stay unloaded.
            if (AppConfig.IsMigrating)
            {
                await ShowAlert(AppResources.DialogTitleWarning, AppResources.MigrationRunning);
                return;
            }

			// Each call is async void and not awaited, so the four fetches overlap and their
			// property changes arrive in whatever order they finish.
			LoadPhone();
			LoadEmail();
			LoadAddresses();
			LoadTags();
		}

		private async void LoadPhone()
        {
            await Item.GetPhones();
            // The phone cell is rebuilt from the phone just fetched, and the change notification
            // makes the view rebind to the new cell.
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
            await Item.GetAddresses();
            OnPropertyChanged("Addresses");
        }

		private async void LoadTags()
		{
			await Item.GetTagAttributions();
			OnPropertyChanged("TagAttributions");
		}

		private async void DoShowContacts ()
        {
            var page = new Pages.Contacts(Item);
            await NavigateTo(page);
        }

        private async void DoShowFeed ()
        {
            var page = new Pages.Feed(Item);
            await NavigateTo(page);
        }

        private async void DoCreateAppointment ()
        {
            var page = new Pages.AppointmentEdit(new Databases.Models.Appointment(), Item);
            await NavigateTo(page);
        }

		private async void OnCompanySaved (string database, Databases.Models.Messages.Model arg)
		{
			var company = arg.Item as Databases.Models.Company;
			// Saves of other companies are ignored; the saved instance replaces Item and only the
			// three plain text properties are re-announced.
			if (!company.Id.Equals(Item.Id)) return;
			Item = company;
			OnPropertyChanged("BrandName");
			OnPropertyChanged("Description");
			OnPropertyChanged("Website");
		}

		private async void OnPhoneSaved (string database, Databases.Models.Messages.Model arg)
		{
			// Phone and email saves trigger a reload from storage without checking which company
			// the saved row belongs to.
			LoadPhone();
		}

		private async void OnEmailSaved (string database, Databases.Models.Messages.Model arg)
		{
			LoadEmail();
		}

		private async void OnAddressSaved (string database, Databases.Models.Messages.Model arg)
		{
			var address = arg.Item as Databases.Models.Address;
			if (!address.CompanyId.Equals(Item.Id)) return;

			// Upsert by Id: an address whose Id is already in the list replaces that entry in
			// place, otherwise it is appended. For example, a saved address with Id 7 overwrites
			// the entry whose Id is 7.
			var index = Item.Addresses.FindIndex((item) => item.Id == address.Id);
			if (index < 0) {
				Item.Addresses.Add(address);
			} else {
				Item.Addresses[index] = address;
			}
			OnPropertyChanged("Addresses");
		}

		private async void OnTagSaved (string database, Databases.Models.Messages.Model arg)
		{
			var attribution = arg.Item as Databases.Models.TagAttribution;
			if (!attribution.CompanyId.Equals(Item.Id)) return;

			// A set unattribution date means the tag was taken off, so the attribution is removed
			// instead of upserted.
			if (attribution.UnattributionDate != null)
			{
				Item.TagAttributions.Remove(attribution);
				OnPropertyChanged("TagAttributions");
				return;
			}
			
			// Same upsert by Id as for addresses: a matching entry is replaced in place, otherwise
			// the attribution is appended.
			var index = Item.TagAttributions.FindIndex((item) => item.Id == attribution.Id);
			if (index < 0) {
				Item.TagAttributions.Add(attribution);
			} else {
				Item.TagAttributions[index] = attribution;
			}
			OnPropertyChanged("TagAttributions");
		}
	}
}
