/*
 * Loads the page's XAML, then binds it to a view model built around the given proposal model.
 */
using Ixnovik.Databases.Models;
using Ixnovik.ViewModels;

using Xamarin.Forms;

namespace Ixnovik.Pages
{
    public partial class ProposalAdd : BaseContentPage
    {
        new public Ixnovik.ViewModels.ProposalAdd BindingContext
        {
            get => base.BindingContext as Ixnovik.ViewModels.ProposalAdd;
            // Setting this typed property stores the value in the base binding context, which the
            // page's bindings read.
            set => base.BindingContext = value;
        }

        public ProposalAdd(Databases.Models.Proposal proposal)
        {
            InitializeComponent();

            BindingContext = new Ixnovik.ViewModels.ProposalAdd(proposal);
        }
    }
}
