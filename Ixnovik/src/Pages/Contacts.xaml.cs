/*
 * Code-behind for a list page of one company's contacts. The XAML loads before the view model is
 * bound. The same selection callback reaches the base page and the view model. The typed
 * BindingContext getter yields null for any other bound type.
 */
#region usings

using Ixnovik.Databases.Models;
using Ixnovik.Events;
using Ixnovik.ViewModels;
using Xamarin.Forms.Xaml;

#endregion usings

namespace Ixnovik.Pages
{
    public partial class Contacts : BaseListPage
    {
        public new ViewModels.Contacts BindingContext
        {
            get => base.BindingContext as ViewModels.Contacts;
            set => base.BindingContext = value;
        }

        public Contacts(Databases.Models.Company company, OnItemSelected onItemSelected = null) : base(onItemSelected)
        {
            InitializeComponent();

            BindingContext = new ViewModels.Contacts(company, onItemSelected);
        }
    }
}
