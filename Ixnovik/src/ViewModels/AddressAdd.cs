/*
 * Edits one address model on a page. The constructor wraps the model in a single Address cell,
 * puts that cell in AddressContainer for list binding, and wires Save. Save validates the cell
 * and, only when it has no errors, persists the model and pops the page.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

using Ixnovik.Annotations;
using Ixnovik.Cells;
using Ixnovik.Helpers;
using Ixnovik.Localization;


using Xamarin.Forms;

namespace Ixnovik.ViewModels
{
    public class AddressAdd : Base
    {
        private Address addressCell;

        public Address AddressCell
        {
            get => addressCell;
            set
            {
                addressCell = value;
                OnPropertyChanged(nameof(AddressCell));
            }
        }

        [NotNull]
        public ObservableCollection<Address> AddressContainer { get; private set; } = new ObservableCollection<Address>();

        /// <summary>
        /// Null when the address has no company. AddressCell and its Item must be set, which the
        /// constructor does.
        /// </summary>
        public override string Title => AddressCell.Item.Company?.BrandName;
        public ICommand Save { get; private set; }


        public AddressAdd(Databases.Models.Address item) : base()
        {
            AddressCell = new Address(item);
            AddressContainer.Add(AddressCell);

            Save = new Command(async () => await DoSave());
        }

        private async Task DoSave()
        {
            AddressCell.Validate();

            if(!AddressCell.HasErrors)
            {
                await AddressCell.Item.Save(true, false);
                await PopNavigation(true);
            }
        }
    }
}
