/*
 * Loads the form page's XAML and binds it to a view model built from the company and the capture
 * flag.
 */
using Ixnovik.Databases.Models;
using Ixnovik.ViewModels;

using Xamarin.Forms;

namespace Ixnovik.Pages
{
    public partial class CompanyForm : BaseContentPage
    {
        new public Ixnovik.ViewModels.CompanyForm BindingContext
        {
            get => base.BindingContext as Ixnovik.ViewModels.CompanyForm;
            set => base.BindingContext = value;
        }

        /// <summary>
        /// canCaptureNewCompany defaults to false and is only passed through to the view model.
        /// </summary>
        public CompanyForm(Databases.Models.Company company, bool canCaptureNewCompany = false)
        {
            InitializeComponent();

            BindingContext = new Ixnovik.ViewModels.CompanyForm(company, canCaptureNewCompany);
        }
    }
}
