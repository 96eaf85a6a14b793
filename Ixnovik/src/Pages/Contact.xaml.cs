/*
 * Loads the page's XAML, then binds it to a view model wrapping the given contact model.
 */
using Ixnovik.Databases.Models;
using Ixnovik.ViewModels;

using Xamarin.Forms;

namespace Ixnovik.Pages
{
    public partial class Contact : BaseContentPage
    {
        new public Ixnovik.ViewModels.Contact BindingContext
        {
            get => base.BindingContext as Ixnovik.ViewModels.Contact;
            set => base.BindingContext = value;
        }

        public Contact(Databases.Models.Contact contact)
        {
            // Runs before the binding context is set, so the XAML elements exist when bindings
            // resolve.
            InitializeComponent();

            BindingContext = new Ixnovik.ViewModels.Contact(contact);
        }
    }
}
