/*
 * Lists the opportunities of one company that are returned for the current user, and opens the
 * detail page of a selected one with the company attached. ItemsLoaded lets the base class handle
 * the finished query first, then replaces Items with an IndexedList built from the results.
 */
using System.Collections;
using Ixnovik.Cells;
using Ixnovik.Collections;
using Ixnovik.Databases.Models;
using Ixnovik.Events;
using Ixnovik.Extensions;
using Xamarin.Forms;

using System.Threading.Tasks;
using System.Linq;	

namespace Ixnovik.ViewModels
{
    public class Opportunities : BaseList
    {
        public Ixnovik.Databases.Models.Company Company { get; private set; }

        public Opportunities(Ixnovik.Databases.Models.Company company, OnItemSelected onItemSelected = null) : base(onItemSelected)
        {
            CanAdd = true;
            Company = company;
        }

        protected async override Task DoItemSelected(object sender, ItemSelectedArgs args)
        {
            await base.DoItemSelected(sender, args);
            var item = args.ItemSelected as Ixnovik.Databases.Models.Opportunity;
            item.Company = Company;
            var page = new Pages.Opportunity(item);
            await NavigateTo(page);
        }

        protected async override void DoAdd()
        {
        }

        protected override Task<IEnumerable> GetQuery()
        {
            var user = AppConfig.User;
            // Filtered by both the company and the logged-in user, read from AppConfig when the
            // query is built.
            return Ixnovik.Databases.Models.Opportunity.GetOpportunitiesFor(Company, user);
        }

		protected override void ItemsLoaded(Task<IEnumerable> task)
		{
            // Base handling runs before Items is replaced with the indexed list.
            base.ItemsLoaded(task);
            var items = task.Result.Cast<Ixnovik.Databases.Models.Opportunity>();
			Items = new IndexedList(items);
		}
    }
}
