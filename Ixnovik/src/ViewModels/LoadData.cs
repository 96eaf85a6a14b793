/*
 * Runs the first full data sync when its page appears, then sends the user on. StartSync shows a
 * location notice and, when built with reloadRequest, uploads the local database as a backup. It
 * then runs an Initial sync whose status events drive Progress and Message for the UI. Handlers
 * are attached before Sync and detached in finally, whether the sync succeeds or throws. When the
 * sync finishes, OnFinished starts appointment geofencing and identifies the user to the crash and
 * analytics services; GoNextPage checks working hours and shows either the PIN page or Home.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixnovik.Pages;
using Ixnovik.Databases;
using Ixnovik.HTTP;
using Ixnovik.Services;
using Ixnovik.Sync;
using Ixnovik.Events;
using Ixnovik.Helpers;
using Ixnovik.Databases.Models;
using Xamarin.Forms;
using Ixnovik.Localization;
using Microsoft.AppCenter;

namespace Ixnovik.ViewModels
{
    public class LoadData : Base
    {
        /// <summary>
        /// Set only by the second constructor; true adds the database backup upload before the
        /// sync.
        /// </summary>
        private bool reloadRequest = false;

        private double progress;
        /// <summary>
        /// Progress value from 0 to 1
        /// </summary>
        /// <value>The progress.</value>
        public double Progress
        {
            get { return progress; }
            private set
            {
                progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }

        private string message;

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        private bool isSyncing = false;

        public bool IsSyncing
        {
            get { return isSyncing; }
            set
            {
                isSyncing = value;
                OnPropertyChanged(nameof(IsSyncing));
            }
        }

        public ICommand GoNextPage { get; private set; }

        public LoadData() : base()
        {
            GoNextPage = new Command(DoNextPage);
        }

        public LoadData(bool reloadRequest) : this()
        {
            this.reloadRequest = reloadRequest;
        }

        public async void DoNextPage()
        {
            var account = AppConfig.CurrentAccount;

            // The user is stopped only when the day is not a working day and the account also
            // blocks the app outside working hours; failing just one of these checks still lets
            // them through.
            if (!await account.IsWorkingDay(DateTime.Now) && account.BlockAppOutsideWorkingHours)
            {
                await ShowAlert(AppResources.Alert, AppResources.NotInWorkingHours);
                return;
            }

            Page page;

            if (account.RequirePin)
            {
                page = new Pages.ShowPin(fetchNavPage: false);
            }
            else
            {
                page = new Pages.Home();
            }

            ShowPage(page);
        }

        public async void StartSync()
        {
            Initial initialSync = null;

            try
            {
                // Awaited, so the sync starts only after the user dismisses this notice.
                await ShowAlert(AppResources.LocationAccessWarning, AppResources.LocationPermissionDisclaimer, AppResources.Ok);

                IsSyncing = true;

                initialSync = new Initial();
                initialSync.OnStatus += OnStatusChanged;
                initialSync.Finished += OnFinished;

                if (reloadRequest)
                {
                    Message = AppResources.BackupDatabase;

                    var client = new HTTP.Database();
                    // The backup upload runs before Sync, so the uploaded file is the database as
                    // it was before this sync runs.
                    var file = await Db.GetFile();
                    await client.Upload(file);

                    Message = AppResources.BackupDatabaseComplete;
                }

                await initialSync.Sync();
            }
            catch(Exception e)
            {
                // Errors from the notice, the backup or the sync are written to the console and
                // tracked, not rethrown.
                Console.WriteLine("LoadData.StartSync [ERROR] " + e?.ToString());

                ExceptionTracker.Track(e);
            }
            finally
            {
                if (initialSync != null)
                {
                    initialSync.OnStatus -= OnStatusChanged;
                    initialSync.Finished -= OnFinished;
                }
            }
        }

        private void OnStatusChanged(object sender, ProgressEventArgs args)
        {
            Progress = args.Progress;
            Message = args.Message;
        }

        private async void OnFinished(object sender, StatusEventArgs args)
        {
            IsSyncing = false;
            Message = args.Message;
            Progress = 1; // Completed sync!

            // These steps run after the UI shows completion; AppConfig.User must be set for the
            // Email lookups.
            await Geofence.Instance.MonitorAppointments();

            AppCenter.SetUserId(AppConfig.User.Email);
            DependencyService.Get<IBugfender>().Identify(AppConfig.User.Email);
        }

        protected string Credentials
        {
            get => $"username={AppConfig.ApiUsername}&api_key={AppConfig.ApiKey}";
        }

        public override async Task OnPageAppearing()
        {
            await base.OnPageAppearing();
            // Not awaited: StartSync is async void, so the page finishes appearing while the sync
            // runs, and each appearance starts a new sync.
            StartSync();
        }
    }
}
