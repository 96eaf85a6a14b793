/*
 * Lists acceptable suggestions as cells and opens each one in a popup, removing its cell once the
 * popup closes with the suggestion accepted or refused. Cells are built one at a time, each
 * loading its extra data before being added, and the finished collection replaces Items in one
 * assignment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Ixnovik.Cells;
using Ixnovik.Databases.Models;
using Ixnovik.Events;
using Ixnovik.Pages;

using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;

using Localization = Ixnovik.Localization;

namespace Ixnovik.ViewModels
{
	public class Suggestions : BaseList
	{
		public new ObservableCollection<Cells.Suggestion> Items
		{
			get
			{
				// Returns null when the base list holds any other collection type.
				return base.Items as ObservableCollection<Cells.Suggestion>;
			}
			set
			{
				base.Items = value;
			}
		}
		
		public Suggestions(OnItemSelected onItemSelected = null) : base(onItemSelected)
		{
		}
		
		protected override Task<IEnumerable> GetQuery()
		{
			return Databases.Models.Suggestion.Acceptables();
        }

		protected async override void ItemsLoaded(Task<IEnumerable> task)
        {
			IEnumerable suggestions = await task;
			ObservableCollection<Cells.Suggestion> suggestionsList = new ObservableCollection<Cells.Suggestion>();

			foreach (Databases.Models.Suggestion suggestion in suggestions)
            {
				Cells.Suggestion cell = new Cells.Suggestion(suggestion);
				await cell.LoadAdditionalData();
				suggestionsList.Add(cell);
            }

			Items = suggestionsList;
			PostExecute();
		}
		
		protected async override Task DoItemSelected(object sender, ItemSelectedArgs args)
		{
			Pages.Suggestion page = new Pages.Suggestion((args.ItemSelected as Cells.Suggestion).Item);
			// The handler is attached before the popup shows and detaches itself on the first pop,
			// so each selection handles one close.
			PopupNavigation.Instance.Popping += OnSuggestionClosed;

			await ShowPopup(page);
		}
		
		void OnSuggestionClosed(object sender, PopupNavigationEventArgs e)
		{
			PopupNavigation.Instance.Popping -= OnSuggestionClosed;

			Ixnovik.Pages.Suggestion page = e.Page as Ixnovik.Pages.Suggestion;

			if (page == null)
			{
				return;
			}

			Databases.Models.Suggestion suggestion = page.BindingContext.Item;

			// A suggestion with neither an acceptance nor a refusal date was only closed, so its
			// cell stays.
			if (!suggestion.AcceptanceDate.HasValue && !suggestion.RefusalDate.HasValue)
			{
				return;
			}

			Ixnovik.Cells.Suggestion cell = Items.Where(c => c.Item.Id == suggestion.Id).FirstOrDefault();

			if (cell == null)
			{
				return;
			}

			Items.Remove(cell);
		}
    }
}
