/*
 * Code-behind for editing a proposal. It loads the XAML, then binds a ProposalEdit view model
 * wrapping the given proposal. The typed BindingContext getter returns null if anything else is
 * bound.
 */
#region usings

using Ixnovik.Databases.Models;
using Ixnovik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion usings

namespace Ixnovik.Pages
{
    public partial class ProposalEdit : BaseContentPage
    {
        public new ViewModels.ProposalEdit BindingContext
        {
            get => base.BindingContext as ViewModels.ProposalEdit;
            set => base.BindingContext = value;
        }

        public ProposalEdit(Proposal proposal)
        {
            InitializeComponent();

            BindingContext = new ViewModels.ProposalEdit(proposal);
        }
    }
}
