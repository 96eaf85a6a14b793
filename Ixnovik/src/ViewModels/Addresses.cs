/*
 * Lists the addresses of one company. GetQuery fetches them for the stored Company, and
 * ItemsLoaded turns the finished result into an IndexedList and calls PostExecute. DoAdd opens the
 * add page with a new address already tied to that company.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Databases.Models;
using Ixnovik.Localization;
using Xamarin.Forms;

namespace Ixnovik.ViewModels
{
    public class Addresses : BaseList
    {
        #region Properties

        public Databases.Models.Company Company { get; private set; }

        #endregion

        public Addresses(Databases.Models.Company company, Events.OnItemSelected onItemSelected = null) : base(onItemSelected)
        {
            this.Company = company;
            CanAdd = true;
        }

        protected override async void DoAdd()
        {
            await NavigateTo(new Pages.AddressAdd(new Address { Company = Company }));
        }

        protected override async Task<IEnumerable> GetQuery()
        {
            return await Databases.Models.Address.GetAddressesFor(Company);
        }
    
        protected override async void ItemsLoaded(Task<IEnumerable> task)
        {
            // Reads Result directly, so the task must already have completed; a faulted task
            // rethrows here.
            var query = task.Result.Cast<Address>();
            Items = new Collections.IndexedList(query);

            PostExecute();
        }
    }
}
