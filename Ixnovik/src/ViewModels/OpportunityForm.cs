/*
 * Edits a given Opportunity through two bound fields. The constructor copies its name and
 * description in, and Save validates, writes them back, saves the item and closes the page.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Ixnovik.Validations.Attributes;
using Xamarin.Forms;

namespace Ixnovik.ViewModels
{
    /// <summary>
    /// Creates or edits an opportunity's name and description.
    /// </summary>
    public class OpportunityForm : BaseForm
    {
        private string name, description;

        public Databases.Models.Opportunity Item { get; private set; }

        /// <summary>
        /// With one string argument the one-parameter Required constructor wins, so "Name" is the
        /// field name and the message is AppResources.ValidateRequired.
        /// </summary>
        [Required("Name")]
        public string Name
        {
            get => name;
            set { name = value; OnPropertyChanged(nameof(Name)); }
        }

        public string Description
        {
            get => description;
            set { description = value; OnPropertyChanged(nameof(Description)); }
        }

        public ICommand Save { get; private set; }

        public OpportunityForm(Databases.Models.Opportunity opportunity)
        {
            Item = opportunity;
            // Set once from the stored name. Editing Name does not change the title.
            Title = opportunity.Name;
            Name = opportunity.Name;
            Description = opportunity.Description;
            Save = new Command(async () => await DoSave());
        }

        private async Task DoSave()
        {
            // When validation reports errors, nothing is written and the page stays open.
            Validate();
            if (HasErrors)
            {
                return;
            }

            // Required has already rejected blank names, so Trim is safe here. For example, "
            // Deal " is stored as "Deal", while the description is kept as typed.
            Item.Name = Name.Trim();
            Item.Description = Description;
            await Item.Save();
            await PopNavigation();
        }
    }
}
