/*
 * Lists active companies, opens a company's page when one is selected, and opens a form for adding
 * a company. GetQuery chooses between all active companies and only those allowed to the current
 * user; search reuses that query and filters it in memory by brand name. A saved-company signal is
 * connected in the constructor and disconnected in Dispose, and it only marks the list stale; the
 * next OnPageAppearing then reloads the list once. When built with canCaptureNewCompany, a company
 * captured in the form goes to the OnItemSelected callback after the page below the form is
 * removed from the stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Collections;
using Ixnovik.Databases.Models;
using Ixnovik.Databases.Models.Messages;
using Ixnovik.Databases.Signals;
using Ixnovik.Events;
using Ixnovik.Localization;
using Xamarin.Forms;

namespace Ixnovik.ViewModels
{
    public class Companies : BaseList
    {
        public bool CanCaptureNewCompany { get; set; }
        public bool ListIsStale { get; set; }

        public Companies(OnItemSelected onItemSelected = null, bool canCaptureNewCompany = false)
            : base(onItemSelected)
        {
            CanAdd = true;
            CanCaptureNewCompany = canCaptureNewCompany;

            PostSave.Connect<Databases.Models.Company>(this, OnCompanySaved);
        }

        protected override async Task DoItemSelected(object sender, ItemSelectedArgs args)
        {
            await base.DoItemSelected(sender, args);

            var page = new Pages.Company(args.ItemSelected as Databases.Models.Company);
            await NavigateTo(page, true);
        }

        protected override Task<IEnumerable> GetQuery()
        {
            var user = AppConfig.User;

            // Only non-manager users of accounts with company permissions get the restricted list.
            // Managers, and every user of other accounts, see all active companies.
            if (AppConfig.CurrentAccount.CompanyPermissionEnabled && !user.IsManager)
                return Databases.Models.Company.GetAllActiveAllowedToUser(user);
            else
                return Databases.Models.Company.GetAllActive();
        }

        protected override void ItemsLoaded(Task<IEnumerable> task)
        {
            Items = new IndexedList(task.Result.Cast<Databases.Models.Company>());

            PostExecute();
        }

        protected override async void DoAdd()
        {
            var page = new Pages.CompanyForm(new Databases.Models.Company(), CanCaptureNewCompany);
            // Subscribed once per form, and OnCompanyCaptured unsubscribes itself, so each form
            // delivers at most one capture.
            page.BindingContext.OnCompanyCaptured += OnCompanyCaptured;
            await NavigateTo(page);
        }

        protected override async Task<IEnumerable> SearchItems()
        {
            var query = (await GetQuery()).Cast<Databases.Models.Company>();
            return query.Where(FilterCompanies);
        }

        private bool FilterCompanies(Databases.Models.Company company)
        {
            // A null search term matches nothing. Otherwise this is a case-insensitive substring
            // test, e.g. "nor" matches "Northside".
            return SearchTerm != null &&
                  company.BrandName.IndexOf(
                      SearchTerm, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public override void Dispose(bool isDisposing)
        {
            PostSave.Disconnect<Databases.Models.Company>(this);
            base.Dispose(isDisposing);
        }

        public override async Task OnPageAppearing()
        {
            await base.OnPageAppearing();

            if (ListIsStale)
            {
                await GetItems();
                ListIsStale = false;
            }
        }

        private void OnCompanyCaptured(object sender, ItemSelectedArgs args)
        {
            // The sender must be a CompanyForm; with any other sender the cast gives null and the
            // unsubscribe throws.
            var form = sender as CompanyForm;
            form.OnCompanyCaptured -= OnCompanyCaptured;

            if (CanCaptureNewCompany)
            {
                var navigation = Navigation.Navigation;
                // Removes the second page from the top; with fewer than two pages on the stack
                // this index is out of range.
                navigation.RemovePage(navigation.NavigationStack[navigation.NavigationStack.Count - 2]);

                OnItemSelected?.Invoke(this, new ItemSelectedArgs(args.ItemSelected));
            }
        }

        private void OnCompanySaved(string database, Model model)
        {
            ListIsStale = true;
        }
    }
}
