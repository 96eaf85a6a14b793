using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Ixnovik.ViewModels
{
    /// <summary>
    /// Fills a new proposal of an opportunity (reference, value, expiry and probability) and saves
    /// it with its appraisal. The proposal's details must be loaded.
    /// </summary>
    public class ProposalAdd : Base
    {
        public Cells.ProposalForm Form { get; private set; }

        public ICommand Save { get; private set; }

        public ProposalAdd(Databases.Models.Proposal proposal)
        {
            Form = new Cells.ProposalForm(proposal);
            Title = proposal.Opportunity?.Name;
            Save = new Command(async () => await DoSave());
        }

        private async Task DoSave()
        {
            Form.Validate();
            if (Form.HasErrors)
            {
                return;
            }

            await Form.Item.Save();
            await PopNavigation();
        }
    }
}
