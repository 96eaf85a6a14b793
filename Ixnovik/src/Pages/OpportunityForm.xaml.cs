/*
 * Loads the form page's XAML and binds it to a view model wrapping the opportunity passed in.
 */
using Ixnovik.Databases.Models;
using Ixnovik.ViewModels;

using Xamarin.Forms;

namespace Ixnovik.Pages
{
    public partial class OpportunityForm : BaseContentPage
    {
        new public Ixnovik.ViewModels.OpportunityForm BindingContext
        {
            get => base.BindingContext as Ixnovik.ViewModels.OpportunityForm;
            set => base.BindingContext = value;
        }

        public OpportunityForm(Databases.Models.Opportunity opportunity)
        {
            // Must run first, because the binding context assigned next applies to the elements
            // this builds.
            InitializeComponent();

            BindingContext = new Ixnovik.ViewModels.OpportunityForm(opportunity);
        }
    }
}
