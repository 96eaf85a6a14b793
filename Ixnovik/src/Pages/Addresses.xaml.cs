/*
 * Code-behind for a list page of one company's addresses. The new BindingContext property reads
 * back the view model with an "as" cast, so it yields null if another object is bound. The same
 * selection callback goes to both the base page and the view model.
 */
#region usings

using Ixnovik.Databases.Models;
using Ixnovik.Events;
using Ixnovik.ViewModels;
using Xamarin.Forms.Xaml;

#endregion usings

namespace Ixnovik.Pages
{
    public partial class Addresses : BaseListPage
    {
        public new ViewModels.Addresses BindingContext
        {
            get => base.BindingContext as ViewModels.Addresses;
            set => base.BindingContext = value;
        }

        public Addresses(Databases.Models.Company company, OnItemSelected onItemSelected = null) : base(onItemSelected)
        {
            InitializeComponent();

            BindingContext = new ViewModels.Addresses(company, onItemSelected);
        }
    }
}
