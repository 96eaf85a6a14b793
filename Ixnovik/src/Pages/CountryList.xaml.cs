/*
 * Country picker page: the same selection callback goes to the base list page and to the
 * CountryList view model, which is created right after the XAML loads.
 */
using Ixnovik.Events;
using Ixnovik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Pages
{
    public partial class CountryList : BaseListPage
    {
        public new ViewModels.CountryList? BindingContext
        {
            get => base.BindingContext as ViewModels.CountryList;
            set => base.BindingContext = value;
        }

        public CountryList(OnItemSelected onItemSelected) : base(onItemSelected)
        {
            InitializeComponent();

            BindingContext = new ViewModels.CountryList(onItemSelected);
        }
    }
}
