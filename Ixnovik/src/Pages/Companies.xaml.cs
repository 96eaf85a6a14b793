/*
 * Code-behind for the companies list page. The constructor loads the XAML first, then binds a view
 * model. That view model gets the selection callback and the flag for whether capturing a new
 * company is allowed. The typed BindingContext getter returns null if something else is bound.
 */
#region usings

using Ixnovik.Databases.Models;
using Ixnovik.Events;
using Ixnovik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion usings

namespace Ixnovik.Pages
{
    public partial class Companies : BaseListPage
    {
        public new ViewModels.Companies BindingContext
        {
            get => base.BindingContext as ViewModels.Companies;
            set => base.BindingContext = value;
        }

        public Companies(OnItemSelected onItemSelected = null, bool canCaptureNewCompany = false) : base(onItemSelected)
        {
            InitializeComponent();

            BindingContext = new ViewModels.Companies(onItemSelected, canCaptureNewCompany: canCaptureNewCompany);
        }
    }
}
