/*
 * Loads the page's XAML, then makes a view model wrapping the given Address its binding context.
 */
using Ixnovik.Databases.Models;
using Ixnovik.ViewModels;

using Xamarin.Forms;

namespace Ixnovik.Pages
{
    public partial class AddressAdd : BaseContentPage
    {
        new public Ixnovik.ViewModels.AddressAdd BindingContext
        {
            // The as cast yields null, not an exception, if another object type was assigned.
            get => base.BindingContext as Ixnovik.ViewModels.AddressAdd;
            set => base.BindingContext = value;
        }

        public AddressAdd(Address address)
        {
            InitializeComponent();

            BindingContext = new Ixnovik.ViewModels.AddressAdd(address);
        }
    }
}
