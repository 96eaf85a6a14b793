/*
 * Backs the create and edit form for a contact that belongs to a company. Name, phone and email
 * are held in fields seeded from the model and applied on save, while job description and address
 * write straight to the model. DoSave validates the form, saves the contact, then updates and
 * saves email and phone only when they are non-empty, and finally closes the page.
 */
using System.Collections;
using System.Windows.Input;
using Ixnovik.Databases.Models;
using Ixnovik.Localization;
using Ixnovik.Validations.Attributes;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace Ixnovik.ViewModels
{
    public class ContactForm : BaseForm
    {
        private string name;
        private string phone;
        private string email;

        [Required("Name")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public Ixnovik.Databases.Models.Contact Item { get; set; }

        public string JobDescription
        {
            get
            {
                return Item.JobDescription;
            }
            set
            {
                Item.JobDescription = value;
                OnPropertyChanged("JobDescription");
            }
        }

        public Address Address
        {
            get
            {
                return Item.Address;
            }
            set
            {
                Item.Address = value;
                OnPropertyChanged("Address");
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

        public IEnumerable Addresses
        {
            get
            {
                // Offers the owning company's addresses as choices for the contact's address; this
                // needs Item.Company to be set.
                return Item.Company.Addresses;
            }
        }

        public ICommand Save { get; private set; }

        public ContactForm (Ixnovik.Databases.Models.Contact contact)
        {
            Item = contact;
            // Requires contact.Company to be set; its Id becomes the contact's foreign key before
            // any editing.
            Item.CompanyId = contact.Company.Id;
            Title = contact.IsCreating ? AppResources.NewContact : contact.Name;

            Save = new Command(async () => await DoSave());
            email = Item.Email.EmailAddress;
            phone = Item.Phone.PhoneNumber;
            // Assigned through the property, which also raises its change notification.
            Name = Item.Name;
        }

        private async Task DoSave()
        {
            Validate();
            if (HasErrors)
            {
                return;
            }

            // The validated name is copied to the model only here, so leaving without saving keeps
            // the model's old name.
            Item.Name = Name;
			
			await Item.Save(true, false);

            // An emptied email or phone field leaves the stored value unchanged rather than
            // clearing it.
            if (!string.IsNullOrEmpty(Email))
            {
				Item.UpdateEmail(Email);
				await Item.Email.Save(true, false);
            }

            if (!string.IsNullOrEmpty(Phone))
            {
				Item.UpdatePhone(Phone);
                await Item.Phone.Save(true, false);
            }

            await PopNavigation();
        }
    }
}
