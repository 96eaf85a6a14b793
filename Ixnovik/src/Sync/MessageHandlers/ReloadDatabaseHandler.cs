/*
 * Answers a server command by showing an alert whose title and text come from the command data,
 * then replacing the app's main page with a fresh LoadData page once the alert closes. The alert
 * goes on the current page, or on the main page when there is no current page; if both are null
 * nothing happens. Any exception while reading the data or scheduling the alert is logged and
 * tracked.
 */
using System;
using Ixnovik.Exceptions;
using Ixnovik.Helpers;
using Ixnovik.Messages;
using Ixnovik.Pages;
using Ixnovik.Localization;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Ixnovik.Sync.MessageHandlers
{
    public class ReloadDatabaseHandler : IMessageHandler
    {
        internal static Lazy<ReloadDatabaseHandler> Instance = new Lazy<ReloadDatabaseHandler>(() => new ReloadDatabaseHandler());

        private ReloadDatabaseHandler() { }

        public string MessageType => "RELOAD_DATABASE";

        public void Handle(MqttSyncClient sender, CommandReceivedMessage message)
        {
            try
            {
                var page = App.CurrentPage() ?? Application.Current.MainPage;
                if (page != null)
                {
                    var title = message.Data.Value<string>("title");
                    var reloadMessage = message.Data.Value<string>("message");
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // ContinueWith runs when the alert task ends, faulted or not, on a pool
                        // thread, which is why ResetData posts back to the main thread before it
                        // sets MainPage.
                        page.DisplayAlert(title, reloadMessage, AppResources.Ok)
                            .ContinueWith(arg => ResetData());
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ReloadDatabaseHandler.Handle [ERROR] " + ex);
                ExceptionTracker.Track(ex);
            }
          
        }

        private void ResetData()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Application.Current.MainPage = new LoadData();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ReloadDatabaseHandler.Handle [ERROR] couldn't move to LoadData page: " + ex);
                    ExceptionTracker.Track(ex);
                }
            });
        }
    }
}
