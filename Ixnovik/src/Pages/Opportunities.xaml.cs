/*
 * Code-behind for a list page of one company's opportunities. After InitializeComponent it binds a
 * view model given the company and the selection callback, which the base page also receives. The
 * typed BindingContext getter yields null for other types.
 */
#region usings

using Ixnovik.Databases.Models;
using Ixnovik.Events;
using Ixnovik.ViewModels;
using Xamarin.Forms.Xaml;

#endregion usings

namespace Ixnovik.Pages
{
    public partial class Opportunities : BaseListPage
    {
        public new ViewModels.Opportunities BindingContext
        {
            get => base.BindingContext as ViewModels.Opportunities;
            set => base.BindingContext = value;
        }

        public Opportunities(Databases.Models.Company company, OnItemSelected onItemSelected = null) : base(onItemSelected)
        {
            InitializeComponent();

            BindingContext = new ViewModels.Opportunities(company, onItemSelected);
        }
    }
}
