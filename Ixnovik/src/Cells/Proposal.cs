/*
 * Read-only cell for a proposal. Its Edit command loads the proposal and its opportunity in full,
 * then opens ProposalEdit.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Ixnovik.Databases.Models;
using Ixnovik.Pages;

namespace Ixnovik.Cells
{
    public class Proposal : Model<Databases.Models.Proposal>
    {
        public ICommand Edit { get; private set; }

        public string ExternalAppCode
        {
            get => Item.ExternalAppCode;
        }

        public string Info
        {
            get => Item.Info;
        }

        public Proposal(Databases.Models.Proposal proposal) :
            base(proposal) =>
                Edit = new Command(DoEditProposal);
        
        private async void DoEditProposal()
        {
            await Item.GetDetails();
            // Opportunity is read only after the proposal's own details have finished loading.
            await Item.Opportunity.GetDetails();

            var proposalPage = new ProposalEdit(Item);
            await NavigateTo(proposalPage);
        }
    }
}
