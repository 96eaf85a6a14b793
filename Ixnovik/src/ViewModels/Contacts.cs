/*
 * Lists the contacts of one company in an indexed list and opens either a contact's detail page or
 * a new-contact form. GetQuery supplies the query for the company's contacts. ItemsLoaded casts
 * the results, wraps them in an IndexedList and then calls PostExecute. On selection, the list's
 * company is attached to the chosen contact before navigating.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Cells;
using Ixnovik.Collections;
using Ixnovik.Databases.Models;
using Ixnovik.Events;
using Ixnovik.Extensions;
using Ixnovik.Pages;
using Xamarin.Forms;

namespace Ixnovik.ViewModels
{
    public class Contacts : BaseList
    {
        public Ixnovik.Databases.Models.Company Company { get; private set; }

        public Contacts(Ixnovik.Databases.Models.Company company, OnItemSelected onItemSelected = null) : base(onItemSelected)
        {
            this.Company = company;
            CanAdd = true;
        }

        protected override Task<IEnumerable> GetQuery()
		{
			return Ixnovik.Databases.Models.Contact.GetContactsFor(Company).ToEnumerable();
        }

        protected override async void ItemsLoaded(Task<IEnumerable> task)
        {
            var items = task.Result.Cast<Ixnovik.Databases.Models.Contact>();
            Items = new IndexedList(items);
            PostExecute();
        }

        protected async override Task DoItemSelected(object sender, ItemSelectedArgs args)
        {
            await base.DoItemSelected(sender, args);
            var item = args.ItemSelected as Ixnovik.Databases.Models.Contact;
            // Attaching the company here lets the contact detail view model skip its own company
            // lookup.
            item.Company = Company;
            var page = new Pages.Contact(item);
            await NavigateTo(page);
        }

        protected async override void DoAdd()
        {
            // The form page receives the company, not a contact.
            await NavigateTo(new Pages.ContactForm(Company));
        }
    }
}
