/*
 * Binds a contact form page to a view model over a contact model, either one passed in or a new
 * one made for a company.
 */
using Ixnovik.Databases.Models;
using Ixnovik.ViewModels;

using Xamarin.Forms;

namespace Ixnovik.Pages
{
    public partial class ContactForm : BaseContentPage
    {
        new public Ixnovik.ViewModels.ContactForm BindingContext
        {
            get => base.BindingContext as Ixnovik.ViewModels.ContactForm;
            set => base.BindingContext = value;
        }
        /// <summary>
        /// Creates an empty contact already linked to the company and defers to the contact
        /// constructor, so page setup lives in one place.
        /// </summary>
        public ContactForm(Databases.Models.Company company) : this(new Databases.Models.Contact() { Company = company })
        {
        }
        public ContactForm(Databases.Models.Contact contact)
        {
            InitializeComponent();

            BindingContext = new Ixnovik.ViewModels.ContactForm(contact);
        }
    }
}
