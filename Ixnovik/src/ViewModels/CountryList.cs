/*
 * Lists countries with names in the device's language, indexed by name, and filters them by search
 * term without reloading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Abstractions;
using Ixnovik.Collections;
using Ixnovik.Events;
using Ixnovik.Extensions;
using Xamarin.Forms;

namespace Ixnovik.ViewModels
{
	public class CountryList : BaseList
    {

		IEnumerable baseItems;

		public CountryList(OnItemSelected onItemSelected = null) : base(onItemSelected)
		{
		}
		
		protected async override Task<IEnumerable> GetQuery()
		{
			// Caches the fetched list so SearchItems can filter it without another fetch.
			baseItems = await Country.GetCountries(System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
			return baseItems;
        }

		protected async override Task<IEnumerable> SearchItems()
		{
			return baseItems.Cast<Country>().Where(Filter);
		}

		private bool Filter(Country c)
		{
			// Accents are stripped from the name only, then a case-insensitive substring match is
			// made, so "Bra" matches "Brasil".
			return c.Name.RemoveAccents().IndexOf(SearchTerm, StringComparison.InvariantCultureIgnoreCase) >= 0;
		}

        protected override void ItemsLoaded(Task<IEnumerable> task)
		{
			IndexedList list = new IndexedList(task.Result.Cast<Country>(), "Name");
			Items = list;
			PostExecute();
		}
    }
}
