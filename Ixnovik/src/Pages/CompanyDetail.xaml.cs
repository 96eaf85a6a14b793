/*
 * Loads the page's XAML, then wraps the given company model in a view model that serves as the
 * binding context.
 */
using Ixnovik.Databases.Models;
using Ixnovik.ViewModels;

using Xamarin.Forms;

namespace Ixnovik.Pages
{
    public partial class CompanyDetail : BaseContentPage
    {
        /// <summary>
        /// Hides the base property with a typed one, so callers reach the view model without
        /// casting.
        /// </summary>
        new public Ixnovik.ViewModels.Company BindingContext
        {
            get => base.BindingContext as Ixnovik.ViewModels.Company;
            set => base.BindingContext = value;
        }

        public CompanyDetail(Databases.Models.Company company)
        {
            InitializeComponent();

            BindingContext = new Ixnovik.ViewModels.Company(company);
        }
    }
}
