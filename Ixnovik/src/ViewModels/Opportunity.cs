/*
 * Shows one opportunity with its company, opener, creation time, proposals and related salesmen,
 * and offers a command to start a new proposal. Nothing loads in the constructor. LoadData runs
 * each time the page appears: it refreshes the opportunity's details, then starts the proposal and
 * salesmen loads, which are async void and finish independently. Each load replaces its collection
 * and raises the matching property change.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixnovik.Cells;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Extensions;
using Ixnovik.Helpers;
using Ixnovik.Localization;
using Ixnovik.Pages;
using Ixnovik.Sync;
using Ixnovik.Validations.Attributes;
using Newtonsoft.Json;
using SQLiteNetExtensionsAsync.Extensions;
using Xamarin.Forms;
using Ixnovik.Events;

namespace Ixnovik.ViewModels
{
    public class Opportunity : BaseDetail<Ixnovik.Databases.Models.Opportunity>
    {
        private ObservableCollection<Cells.Proposal> proposals;
        private ObservableCollection<Databases.Models.Note> notes;

        public ICommand AddProposal { get; private set; }

        new public Ixnovik.Databases.Models.Opportunity Item
        {
            get
            {
                return base.Item;
            }
            set
            {
                base.Item = value;
                // Replacing Item raises its own change notification here, unlike the company and
                // contact detail view models.
                OnPropertyChanged("Item");
            }
        }

        public string CompanyName
        {
            get
            {
                // Assumes Item.Company is set; unlike OpenBy, there is no null fallback.
                return Item.Company.BrandName;
            }
        }

        public string Name
        {
            get
            {
                return Item.Name;
            }
        }

        public string OpenBy
        {
            get
            {
                var user = Item.OpenBy;
                // Null when no opener is set; otherwise the opener's full name, or "-" when that
                // name is empty.
                return user?.FullName.Coalesce("-");
            }
        }

        public System.DateTime CreatedAt
        {
            get
            {
                return Item.CreatedAt;
            }
        }

        public ObservableCollection<Cells.Proposal> Proposals
        {
            get
            {
                return proposals;
            }
            set
            {
                proposals = value;
                OnPropertyChanged("Proposals");
            }
        }

        public ObservableCollection<Databases.Models.Note> Notes
        {
            get
            {
                return notes;
            }
            set
            {
                notes = value;
                OnPropertyChanged("Notes");
            }
        }

        public IEnumerable RelatedSalesmen { get; private set; }

        public Opportunity (Ixnovik.Databases.Models.Opportunity item) : base(item)
        {
            AddProposal = new Command(DoAddProposal);
        }

		public async override System.Threading.Tasks.Task OnPageAppearing()
		{
			await base.OnPageAppearing();

			// Reloads on every appearance, so returning from a proposal page shows current data.
			await LoadData();
		}

        private async void DoAddProposal()
        {
            // The new proposal is opened by the current user and tied to this opportunity by both
            // reference and Id; its details are fetched before the page is shown.
            var newProposal = new Databases.Models.Proposal() { OpenById = AppConfig.User.Id, Opportunity = Item, OpportunityId = Item.Id };
            await newProposal.GetDetails();
            var page = new Pages.ProposalAdd(newProposal);
            await NavigateTo(page);
        }

        public async Task LoadData()
        {
            if (AppConfig.IsMigrating)
            {
                await ShowAlert(AppResources.DialogTitleWarning, AppResources.MigrationRunning);
                return;
            }
			
			// Details are awaited before the child loads start, because proposals are looked up by
			// Item and salesmen come from Item.OpportunityInvites.
			await Item.GetDetails();
            OnPropertyChanged("Name");
            
            LoadProposals();
            LoadRelatedSalesmen();
        }

		private async void LoadProposals()
        {
            var proposals = await Ixnovik.Databases.Models.Proposal.GetFor(Item);
            // A fresh collection replaces the old one instead of being cleared, so old cells never
            // mix with new ones.
            Proposals = new ObservableCollection<Cells.Proposal>();
            foreach (var proposal in proposals)
            {
                Proposals.Add(new Cells.Proposal(proposal));
            }
            OnPropertyChanged("Proposals");
        }
        
		private async void LoadRelatedSalesmen()
		{
			// Loads the Invites child of every opportunity invite concurrently; Task.WhenAll
			// returns the invites in the same order as OpportunityInvites once all loads have
			// finished.
			var salesmen = await Task.WhenAll(Item.OpportunityInvites.Select(async (item) =>
			{
				await Db.GetChild<OpportunityInvite>(item, "Invites");
				return item;
			}));
            RelatedSalesmen = salesmen;
            OnPropertyChanged("RelatedSalesmen");
        }

    }
}
