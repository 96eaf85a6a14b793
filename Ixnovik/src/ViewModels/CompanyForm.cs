/*
 * Backs the create and edit form for a company: brand name, description and website write straight
 * through to the model, while phone, email, address cells and tag toggles are held locally and
 * applied only when Save runs. DoSave validates the form and every address cell, then drops
 * unnamed addresses. It splits tag attributions into those kept on the model and those still to be
 * written, and saves the company and then each child stamped with the company's Id. It adds a
 * creator permission when the account requires one, publishes through the sync client, and finally
 * either raises OnCompanyCaptured or pops the page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Ixnovik.Cells;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Events;
using Ixnovik.Extensions;
using Ixnovik.Localization;
using Ixnovik.Validations.Attributes;
using Xamarin.Forms;

using System.Threading.Tasks;
using Ixnovik.Helpers;
using Ixnovik.Sync;

namespace Ixnovik.ViewModels
{
    public class CompanyForm : BaseForm
    {
        /// <summary>
        /// Raised after a save, in place of closing the page, when the form was opened with
        /// canCaptureNewCompany set.
        /// </summary>
        public event OnItemCaptured OnCompanyCaptured;

        private string phone;
        private string email;
        private ObservableCollection<Cells.Address> addresses;
		private IEnumerable tags;

		[Required("BrandName")]
        public string BrandName
        {
            get
            {
                return Item.BrandName;
            }
            set
            {
                // Brand name and official name are kept identical; the form edits only the brand
                // name.
                Item.BrandName = value;
                Item.OfficialName = value;
                OnPropertyChanged("BrandName");
            }
        }

        public string Description
        {
            get
            {
                return Item.Description;
            }
            set
            {
                Item.Description = value;
                OnPropertyChanged("Description");
            }
        }

        public Ixnovik.Databases.Models.Company Item { get; set; }

        public string Website
        {
            get
            {
                return Item.Website;
            }
            set
            {
                Item.Website = value;
                OnPropertyChanged("Website");
            }
        }

        public string Phone
        {
            get
            {
                return phone;
            }
            set
            {
                phone = value;
                OnPropertyChanged("Phone");
            }
        }

        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
                OnPropertyChanged("Email");
            }
        }

        public bool CanCaptureNewCompany { get; set; }

        public ObservableCollection<Cells.Address> Addresses
        {
            get
            {
                // Built from the model's addresses on first read and then cached; edits go to the
                // cells, not to Item.Addresses, until DoSave copies them back.
                return addresses = addresses ?? new ObservableCollection<Cells.Address>(from item in Item.Addresses select new Cells.Address(item));
            }
        }

        public IEnumerable Tags
        {
            get
            {
                return tags;
            }
            set
            {
                tags = value;
                OnPropertyChanged("Tags");
            }
        }

        public ICommand Save { get; private set; }
        public ICommand AddAddress { get; private set; }
        public ICommand ShowCountries { get; private set; }
		public ICommand TagSelected { get; private set; }

        public CompanyForm (Ixnovik.Databases.Models.Company company, bool canCaptureNewCompany = false)
        {
            Item = company;
            CanCaptureNewCompany = canCaptureNewCompany;
            Title = company.IsCreating ? AppResources.NewCompany : company.BrandName;

            Save = new Command(async () => await DoSave());
            AddAddress = new Command(DoAddAdress);
            TagSelected = new Command<Tag>(DoTagSelected);
            // Email and phone are copied into fields, so edits stay off the model until a save.
            email = Item.Email.EmailAddress;
            phone = Item.Phone.PhoneNumber;

			GetTags();
        }

		private async void GetTags ()
		{
			var tags = await Tag.GetCompanyTags();
			// The tuple sets IsActive as a side effect and then yields the tag itself. Because the
			// query is deferred, IsActive is recomputed each time the view enumerates Tags, and a
			// tag is marked active when any of the company's attributions carries its Id.
			Tags = from t in tags
				   select (t.IsActive = Item.TagAttributions.Exists((attr) => attr.TagId == t.Id), t).t;
		}

        private async Task DoSave ()
        {
            // Form-level errors stop the save before anything is written; so does the first
            // address cell that has errors.
            Validate();
            if (HasErrors)
            {
                return;
            }

            foreach (var addressCell in addresses)
            {
                addressCell.Validate();
                if (addressCell.HasErrors)
                {
                    return;
                }
            }

			/// Remove empty address fields
			addresses = new ObservableCollection<Cells.Address>(from cell in addresses where !string.IsNullOrEmpty(cell.Item.Name) select cell);
			// Keeps every attribution except those never stored (Id 0) and then deleted, so a tag
			// toggled on and off before saving leaves nothing behind. For example, Id 0 with
			// WasDeleted is dropped, while Id 5 with WasDeleted is kept so that its removal gets
			// saved.
			var attrs = Item.TagAttributions.Where((attr) => attr.Id != 0 || !attr.WasDeleted).ToList();
			// The model keeps only attributions still in force, while attrs still holds
			// unattributed stored rows and is what gets saved below, so their unattribution date
			// persists.
			Item.TagAttributions = attrs.Where((ta) => ta.UnattributionDate == null).ToList();
			
			// A creator is set only when neither the foreign key nor the navigation is filled, so
			// an edit keeps the existing creator.
			if (!Item.CreatedById.HasValue && Item.CreatedBy == null) {
				Item.CreatedBy = AppConfig.User;
			}

			if (!string.IsNullOrEmpty(email)) {
				Item.UpdateEmail(email);
			}
			if (!string.IsNullOrEmpty(phone)) {
				Item.UpdatePhone(phone);
			}

			// Address cells are written back to the model before it is saved.
			Item.Addresses = new List<Databases.Models.Address>(from cell in addresses select cell.Item);
            SegmentHelper.TrackEvent(Item.IsCreating ? "Empresa Criada": "Empresa Editada");
			// Children are saved only after the company, and each one is stamped with Item.Id
			// right before its own save.
			await Item.Save(true, false);

			if (!string.IsNullOrEmpty(email)) {
				await Item.Email.Save(true, false);
			}
			if (!string.IsNullOrEmpty(phone)) {
				await Item.Phone.Save(true, false);
			}
			foreach (var cell in addresses) {
				cell.Item.CompanyId = Item.Id;
				await cell.Item.Save(true, false);
			}
			foreach (var ci in attrs) {
				ci.CompanyId = Item.Id;
				await ci.Save(true, false);
			}

            // When company permissions are enabled on the account, a permission row of type "C" is
            // created for the current user unless one already exists for this company.
            if (AppConfig.CurrentAccount.CompanyPermissionEnabled)
            {
                var found = await CompanyPermission.Exists(Item, AppConfig.User);

                if (!found)
                {
                    await new CompanyPermission()
                    {
                        Account = AppConfig.CurrentAccount,
                        Company = Item,
                        User = AppConfig.User,
                        CreatedBy = AppConfig.User,
                        CreationTimestamp = DateTime.Now,
                        PermissionType = "C"
                    }.Save(true, false);
                }
            }
            
            // Triggers an immediate publish on the shared sync client once all rows are saved.
            MqttSyncClient.Instance.PublishNow();

            if (CanCaptureNewCompany)
            {
                OnCompanyCaptured?.Invoke(this, new ItemSelectedArgs(Item));
            }
            else
            {
                await PopNavigation();
            }
        }

        private void DoAddAdress ()
        {
            // A blank cell is appended; if it is left without a name, it is discarded at save.
            addresses.Add(new Cells.Address(new Ixnovik.Databases.Models.Address()));
            UpdateScrollView();
        }

		private void DoTagSelected (Tag item)
        {
            // Relies on item.IsActive already holding the new state: an existing attribution is
            // reopened when the tag is active, or stamped with the current time and marked deleted
            // when it is not.
            var attribution = Item.TagAttributions.FirstOrDefault((a) => a.TagId == item.Id);
			if (attribution != null) {
                attribution.UnattributionDate = item.IsActive ? (DateTime?)null : DateTime.Now;
                attribution.WasDeleted = !item.IsActive;
				return;
			}

			// With no attribution for the tag, a new one is staged on the model; it is written
			// only when DoSave runs.
			var ci = new TagAttribution();
			ci.CompanyId = Item.Id;
			ci.TagId = item.Id;
			Item.TagAttributions.Add(ci);
        }
    }
}
