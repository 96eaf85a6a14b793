/*
 * Builds a tabbed page for one company, with a detail tab followed by a contacts tab.
 */
using Ixnovik.Databases.Models;

using Xamarin.Forms;

namespace Ixnovik.Pages
{
    public partial class Company : TabbedPage
    {
        public Company(Databases.Models.Company company)
        {
            InitializeComponent();

            var companyDetail = new CompanyDetail(company);
            Children.Add(companyDetail);

            // Shares the detail tab's view model so the tabbed page's own bindings read the same
            // object.
            BindingContext = companyDetail.BindingContext;

            var contacts = new Contacts(company);
            Children.Add(contacts);
        }
    }
}
