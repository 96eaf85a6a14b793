/*
 * Drives the appointment list. BaseList calls GetQuery to fetch pending or all appointments, plus
 * finished ones still pending, and ItemsLoaded wraps them in cells, filters them and groups them
 * by scheduled day. While the page is visible, change messages for appointments, schedulings and
 * visits trigger a refresh through a debouncer that is created on appearing and disposed on
 * disappearing. The view model also opens the break pages, requests location permissions at
 * construction, and can reopen an appointment stored as navigation info by the custom form helper.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixnovik.Collections;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Databases.Models.Messages;
using Ixnovik.Events;
using Ixnovik.Helpers;
using Ixnovik.Localization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ixnovik.ViewModels {
    public class Appointments: BaseList {
        /// <summary>
        /// Created in OnPageAppearing and set to null in OnPageDisappearing, so the
        /// null-conditional call in AppointmentUpdated does nothing while it is absent.
        /// </summary>
        private Debouncer RefreshDebouncer;
        private readonly TimeSpan RefreshDebounceTime = TimeSpan.FromSeconds(1.5);

        private string breakButtonLabel = AppResources.TakeABreak;

        public string BreakButtonLabel {
            get {
                return this.breakButtonLabel;
            }
            set {
                this.breakButtonLabel = value;
                OnPropertyChanged("BreakButtonLabel");
            }
        }

        public ICommand GimmeBreak {
            get;
            private set;
        }

        private bool pendingOnly = true;

        public bool PendingOnly {
            get {
                return this.pendingOnly;
            }
            // Changing the filter reloads the list unless a load is already running. GetItems is
            // not awaited, so the notification is raised before the reload finishes.
            set {
                this.pendingOnly = value;

                if (!IsLoading) {
                    GetItems();
                }

                OnPropertyChanged("PendingOnly");
            }
        }

        private string _syncMessage;

        public string SyncMessage {
            get {
                return _syncMessage;
            }

            set {
                _syncMessage = value;
                OnPropertyChanged(nameof(SyncMessage));
                OnPropertyChanged(nameof(DisplaySyncMessage));
            }
        }

        /// <summary>
        /// Derived from SyncMessage being non-empty and notified by its setter; assigning it
        /// throws.
        /// </summary>
        public bool DisplaySyncMessage {
            get {
                return !string.IsNullOrEmpty(_syncMessage);
            }
            set {
                throw new InvalidOperationException();
            }
        }

        public Appointments(OnItemSelected onItemSelected = null): base(onItemSelected) {
            this.GimmeBreak = new Command(DoGimmeBreak);

            // CheckLocationPermissions is async void, so the constructor does not wait for the
            // permission prompts.
            CheckLocationPermissions();
        }

        public override async Task OnPageAppearing() {
            // A database below version 5 is marked as version 5 and has its migration flag
            // cleared. While a migration is running, the page only shows a warning and skips
            // loading and subscriptions.
            if (AppConfig.DatabaseVersion < 5)
            {
                AppConfig.DatabaseVersion = 5;
                AppConfig.IsMigrating = false;
            }

            if (AppConfig.IsMigrating)
            {
                await ShowAlert(AppResources.DialogTitleWarning, AppResources.MigrationRunning);
                return;
            }

            // Each change message calls Set on this debouncer, which wraps GetItems with the
            // 1.5-second RefreshDebounceTime, instead of reloading directly.
            RefreshDebouncer = new Debouncer(async (state) => await GetItems(), RefreshDebounceTime);

            await base.OnPageAppearing();

            var currentBreak = await UserBreakInfo.CurrentBreak();
            BreakButtonLabel = currentBreak == null ? AppResources.TakeABreak : AppResources.OnABreak;

            MessagingCenter.Subscribe<string, Model>(this, typeof(Databases.Models.Appointment).FullName, AppointmentUpdated);
            MessagingCenter.Subscribe<string, Model>(this, typeof(Databases.Models.Scheduling).FullName, AppointmentUpdated);
            MessagingCenter.Subscribe<string, Model>(this, typeof(Databases.Models.Visit).FullName, AppointmentUpdated);

            // When navigation info was stored, the appointment it refers to is reopened after the
            // list is set up.
            if (Helpers.CustomForm.HasNavigationInfo())
            {
                await RestoreAppointmentNavigation();
            }
        }

        private void AppointmentUpdated(string database, Databases.Models.Messages.Model message) {
            RefreshDebouncer?.Set();
        }

        public override void OnPageDisappearing() {
            base.OnPageDisappearing();
            MessagingCenter.Unsubscribe<string, Model>(this, typeof(Databases.Models.Appointment).FullName);
            MessagingCenter.Unsubscribe<string, Model>(this, typeof(Databases.Models.Scheduling).FullName);
            MessagingCenter.Unsubscribe<string, Model>(this, typeof(Databases.Models.Visit).FullName);
            RefreshDebouncer?.Dispose();
            RefreshDebouncer = null;
        }

        protected override async Task<IEnumerable> GetQuery() {
            try
            {
                using (var connection = IxnovikDatabase.GetAsyncConnection())
                {
                    // Combines the pending or full set, chosen by PendingOnly, with the
                    // DonePending results appended after it. Any exception is tracked and rethrown
                    // to the caller.
                    IEnumerable currentAppointments = PendingOnly
                        ? (IEnumerable)await Databases.Models.Appointment.Pending()
                        : await Databases.Models.Appointment.All();

                    var finishedPending = await Databases.Models.Appointment.DonePending();

                    return currentAppointments
                        .Cast<Databases.Models.Appointment>()
                        .Concat(finishedPending
                        .Cast<Databases.Models.Appointment>());
                }
            }
            catch (Exception e)
            {
                ExceptionTracker.Track(e);
                throw;
            }
        }

        protected override void ItemsLoaded(Task<IEnumerable> task) {
            // Each appointment becomes a cell, passes through FilterItems and is sorted by start.
            // Cells are grouped by start date, with appointments that have no start sharing a null
            // key, and the groups are ordered by date. Every group gets the list's ItemSelected
            // handler.
            var groups = task.Result.Cast<Databases.Models.Appointment>()
                .Select(item => new Cells.Appointment(item))
                .Where(FilterItems)
                .OrderBy(cell => cell.SchedulingStart)
                .GroupBy(cell => cell.Item.SchedulingStart?.Date)
                .Select(group => new AppointmentItemGroup(group.Key, group) {
                    ItemSelected = this.ItemSelected
                })
                .OrderBy(group => group.Date);

            this.Items = groups.ToList();
            this.PostExecute();
        }

        protected override async void DoAdd() {
            var page = new Pages.AppointmentEdit(new Databases.Models.Appointment());
            await NavigateTo(page);
        }

        protected override async Task DoItemSelected(object sender, ItemSelectedArgs args) {
            await base.DoItemSelected(sender, args);

            if (!(args.ItemSelected is Cells.Appointment cell)) return;

            // Appointments with status D are not opened; any other status opens the appointment
            // page.
            if (cell.Item.Status == "D") return;

            var page = new Pages.Appointment(cell.Item);
            await NavigateTo(page);
        }

        private async void CheckLocationPermissions() {
            bool isLocationGranted = await PermissionHelper.CheckPermission(new Permissions.LocationWhenInUse());
            if (!isLocationGranted) {
                isLocationGranted = await PermissionHelper.RequestPermissionAsync(new Permissions.LocationWhenInUse());
            }

            bool isBackgroundGranted = await PermissionHelper.CheckPermission(new Permissions.LocationAlways());
            // Background location is requested only when foreground location is granted, and the
            // results are not kept.
            if (isLocationGranted && !isBackgroundGranted) {
                isBackgroundGranted = await PermissionHelper.RequestPermissionAsync(new Permissions.LocationAlways());
            }
        }

        private async void DoGimmeBreak() {
            ContentPage page;

            var currentBreak = await UserBreakInfo.CurrentBreak();

            // Opens BreakStart when no break is running, and BreakStop for the current break
            // otherwise.
            if (currentBreak == null) {
                page = new Pages.UserBreak.BreakStart();
            }
            else {
                page = new Pages.UserBreak.BreakStop(currentBreak);
            }

            await NavigateTo(page);
        }

        private bool FilterItems(Cells.Appointment cell) {
            var item = cell.Item;

            // Only status T appointments can be hidden. With PendingOnly on, one is kept when it
            // has no beginning scheduling or starts today or earlier, so one starting tomorrow is
            // hidden. With PendingOnly off, and for any other status, the cell is kept.
            if (item.Status != "T") return true;

            if (this.PendingOnly) {
                return item.BeginningScheduling == null || item.BeginningScheduling.Beginning.Date <= DateTime.Now.Date;
            }

            return true;
        }

        private async Task RestoreAppointmentNavigation() {
            // Loads the appointment with its children by the stored id, then reloads its visit
            // with children before opening the appointment page.
            var appointment = await Db.GetWithChildren<Databases.Models.Appointment>(Helpers.CustomForm.GetNavigationInfoAppointmentId());
            appointment.Visit = await Db.GetWithChildren<Databases.Models.Visit>(appointment.Visit.Id);
            await NavigateTo(new Pages.Appointment(appointment), false);
        }
    }
}
