/*
 * Backs the settings page: connection status and message counts from a SyncClientManager, the app
 * version, the fingerprint login toggle, and commands for reconnecting, reloading data, contacting
 * support, uploading diagnostics and signing out. The client manager is created and started on
 * each OnPageAppearing, then unsubscribed and finished on OnPageDisappearing, so
 * OnPageDisappearing depends on an earlier appearance. Status events are handled on thread-pool
 * tasks. These recompute the counts from the manager and the local incoming queue and rewrite
 * ConnectionStatus. The confirming commands ask the user first and do nothing on No.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Localization;
using Ixnovik.Pages;
using Ixnovik.Helpers;
using Ixnovik.Services;
using StriderMqtt;
using Microsoft.AppCenter.Analytics;
using Ixnovik.Sync;
using Segment.Model;
using Device = Xamarin.Forms.Device;

namespace Ixnovik.ViewModels
{
    public class Settings : Base
    {
        private string connectionStatus;

        public string ConnectionStatus
        {
            get { return connectionStatus; }
            set {
                connectionStatus = value;
                OnPropertyChanged(nameof(ConnectionStatus));
            }
        }

        /// <summary>
        /// Incoming is the manager's remote count plus the local incoming queue; both values are
        /// refreshed by status events.
        /// </summary>
        private long IncomingMessagesCount { get; set; }
        private long OutgoingMessagesCount { get; set; }

        public bool FingerprintEnabled
        {
            // No backing field: the value is read from and written to AppConfig.
            get => AppConfig.LoginWithFingerprint;
            set
            {
                AppConfig.LoginWithFingerprint = value;
                OnPropertyChanged(nameof(FingerprintEnabled));
            }
        }

        public bool ShowDebugControls
        {
            get
            {
                return false;
            }
        }

        public ICommand Reconnect { get; private set; }
        public ICommand SignOut { get; private set; }
        public ICommand ReloadData { get; private set; }
        public ICommand GetSupport { get; private set; }
        public ICommand SendDiagnostics { get; private set; }

        private SyncClientManager ClientManager;

        private string _versionInfo;
        public string VersionInfo
        {
            get => _versionInfo;
            set
            {
                _versionInfo = value;
                OnPropertyChanged(nameof(VersionInfo));
            }
        }

        public Settings() : base()
        {
            GetSupport = new Command(DoGetSupport);
            Reconnect = new Command(DoReconnect);
            ReloadData = new Command(DoReloadData);
            SendDiagnostics = new Command(DoSendDiagnostics);
            SignOut = new Command(DoSignOut);

            // Placeholder status line, shown until the first status event replaces it.
            ConnectionStatus = string.Format("{0}\n{1}", AppResources.ConnectionServer, "—");

            GetVersionInfo();
        }

        private async void GetVersionInfo()
        {
            try
            {
                // AppResources.VersionInfo is a format string that takes the version, then the
                // build. A lookup or format failure is tracked instead of escaping the
                // constructor.
                VersionInfo = string.Format(AppResources.VersionInfo, AppInfo.VersionString, AppInfo.BuildString);
            }
            catch (Exception ex)
            {
                ExceptionTracker.Track(ex);
            }
        }

        public override async Task OnPageAppearing()
        {
            await base.OnPageAppearing();

            // A new manager is made on every appearance; the previous one was finished in
            // OnPageDisappearing.
            ClientManager = new SyncClientManager();
            ClientManager.OnStatusFetch += OnStatusFetch;
            ClientManager.OnStatusChange += OnStatusChange;

            try
            {
                // Start failures are caught and ignored here, and the counts are still fetched
                // below.
                await ClientManager.Start();
            }
            catch (HttpRequestException ex)
            {
            }
            catch (Exception ex)
            {
            }

            // Called directly, so the counts and the screen report are produced even if the
            // manager raises no fetch event.
            OnStatusFetch(this, EventArgs.Empty);
        }

        public override void OnPageDisappearing()
        {
            base.OnPageDisappearing();
            ClientManager.OnStatusFetch -= OnStatusFetch;
            ClientManager.OnStatusChange -= OnStatusChange;

            // Handlers are removed before Finish, so status raised during shutdown is not handled
            // by this page.
            ClientManager.Finish();
        }

        private string FormatSendReceiveMessage()
        {
            // Negative counts are shown as 0; e.g. outgoing 2 and incoming -1 give " (Snd:2
            // Rcv:0)".
            return string.Format(" (Snd:{0} Rcv:{1})", Math.Max(0, OutgoingMessagesCount), Math.Max(0, IncomingMessagesCount));
        }

        private void DoReconnect()
        {
            try
            {
                Analytics.TrackEvent("Settings -> Reconnect");

                // Gets a sync client first if the manager has none, so ReconnectNow has a target.
                // Any failure is tracked, not shown.
                if (ClientManager.SyncClient == null)
                    ClientManager.GetSyncClient();

                ClientManager.SyncClient.ReconnectNow();
            }
            catch(Exception ex)
            {
                ExceptionTracker.Track(ex);
            }
        }

        private async void DoReloadData()
        {
            var confirmed = await Application.Current.MainPage.DisplayAlert(
                AppResources.DialogTitleWarning, AppResources.ReloadDataAlert, 
                AppResources.Yes, AppResources.No);

            if(confirmed)
            {
                Analytics.TrackEvent("reload_data");
                // true makes the load page upload a database backup before the full sync.
                var page = new Pages.LoadData(true);
                ShowPage(page);
            }
        }

        private void DoGetSupport()
        {
            Device.OpenUri(new Uri(string.Format("mailto:{0}", "support@helpdesk.example")));
        }

        private async void DoSignOut()
        {
            var confirmed = await Application.Current.MainPage.DisplayAlert(
                AppResources.DialogTitleWarning, AppResources.SignOutAlert,
                AppResources.Yes, AppResources.No);

            if (!confirmed)
                return;

            App.ResetData(false);
        }

        /// <summary>
        /// Diagnostics upload; uploadSuccessful stays null on error, which the finally
        /// block reports as failure. A cancel shows nothing.
        /// </summary>
        private async void DoSendDiagnostics()
        {
            bool? uploadSuccessful = null;
            bool confirmed = false;
            try
            {
                confirmed = await Application.Current.MainPage.DisplayAlert(
                AppResources.DialogTitleWarning, AppResources.ConfirmationAlert,
                AppResources.Yes, AppResources.No);

                // This return still runs the finally block, which skips the alert and CloseModal
                // on a cancel.
                if (!confirmed)
                    return;

                // The progress modal is shown before the upload, and OnUpload feeds it fractions
                // as bytes are written.
                var page = new Pages.ProgressBarModal(AppResources.SendingDiagnostics);
                page.BindingContext.ShowProgress = true;
                await ShowModal(page);

                SegmentHelper.TrackEvent($"Envio de Diagnóstico Iniciado");

                var client = new HTTP.Database();
                client.Uploading += (object sender, Events.UploadEventArgs args) =>
                {
                    OnUpload(sender, args, page.BindingContext);
                };

                var file = await Db.GetFile();
                var result = await client.Upload(file);

                SegmentHelper.TrackEvent($"Envio de Diagnóstico Finalizado", new Properties() { { "Sucesso", true } });

                // A null response gives null here, so it gets the failure message just as a
                // non-success status does.
                uploadSuccessful = result?.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                SegmentHelper.TrackEvent($"Envio de Diagnóstico Finalizado", new Properties() { { "Sucesso", false } });
                ExceptionTracker.Track(ex);
            }
            finally
            {
                if (confirmed)
                {
                    string alertMessage = (uploadSuccessful == true ? AppResources.DiagnosticsSent : AppResources.DiagnosticsFailed);

                    // Runs before CloseModal, so the alert is answered while the progress modal is
                    // still open.
                    await ShowAlert("", alertMessage);
                    await CloseModal();
                }
            }
        }

        #region MqttSyncClient.Status

        private void OnStatusChange(object sender, EventArgs args)
        {
            // Fire-and-forget on the thread pool: the handler returns at once, ConnectionStatus is
            // set from that task, and exceptions inside it are not observed here.
            Task.Run(async () =>
            {
                await OnStatusChange(args as SyncStatusEventArgs);
            });
        }

        /// <summary>
        /// Example: remote 3, local queue 2 and outgoing 0 give incoming 5, and ConnectedSyncing
        /// then appends " (Snd:0 Rcv:5)". A status not in the switch leaves the second line empty.
        /// </summary>
        private async Task OnStatusChange(SyncStatusEventArgs e)
        {
            OutgoingMessagesCount = ClientManager.OutgoingMessagesCount;

            var remoteIncoming = ClientManager.IncomingMessagesCount;
            var localIncoming = await IncomingQueue.Count();
            IncomingMessagesCount = localIncoming + remoteIncoming;

            string status = "";

            switch (e.Status)
            {
                case MqttSyncStatus.Stopped:
                    status = AppResources.ConnectionStatusStopped;
                    break;

                case MqttSyncStatus.Connecting:
                    status = AppResources.ConnectionStatusConnecting;
                    break;

                case MqttSyncStatus.Connected:
                    status = AppResources.ConnectionStatusConnected;
                    break;

                case MqttSyncStatus.ConnectedSyncing:
                    status = AppResources.ConnectionStatusConnectedSync;
                    // Counts are appended only in the two connected states that show sync
                    // activity, and only when either count is positive.
                    if (IncomingMessagesCount > 0 || OutgoingMessagesCount > 0)
                        status += FormatSendReceiveMessage();
                    break;

                case MqttSyncStatus.ConnectedIdle:
                    status = AppResources.ConnectionStatusConnectedIdle;
                    if (IncomingMessagesCount > 0 || OutgoingMessagesCount > 0)
                        status += FormatSendReceiveMessage();
                    break;

                case MqttSyncStatus.Disconnected:
                    status = AppResources.ConnectionStatusDisconnected;
                    break;
            }

            ConnectionStatus = string.Format("{0}\n{1}", AppResources.ConnectionServer, status);
        }

        private void OnStatusFetch(object sender, EventArgs args)
        {
            // Refreshes the counts and reports a screen view with them and ConnectionStatus. The
            // status text is whatever was last set, which may be the constructor's placeholder.
            Task.Run(async () =>
            {
                var remoteIncoming = ClientManager.IncomingMessagesCount;
                var localIncoming = await IncomingQueue.Count();

                IncomingMessagesCount = localIncoming + remoteIncoming;
                OutgoingMessagesCount = ClientManager.OutgoingMessagesCount;

                const string label = "Configurações";
                const string screenName = "Configurações";
                var properties = new Properties() 
                {
                    { "Snd", OutgoingMessagesCount },
                    { "Rcv", IncomingMessagesCount },
                    { "Rcv-local", localIncoming },
                    { "Rcv-remoto", remoteIncoming },
                    { "Status", ConnectionStatus }
                };
                await SegmentHelper.TrackScreen(label, screenName, properties);
            });
        }
        #endregion

        private void OnUpload(object sender, Events.UploadEventArgs args, ProgressBarModal modal)
        {
            // Fraction of bytes written; e.g. 512 of 2048 gives 0.25 and the modal shows 25 %. A
            // ContentLength of 0 gives infinity or NaN from double division, not an exception.
            var progress = (double)args.TotalWrite * 1.0 / (double)args.ContentLength * 1.0;
            modal.Progress = progress;
        }

        ~Settings()
        {

        }
    }
}
