/*
 * Checks whether an app-version command fits the running platform and tracks an AppUpdateException
 * when it does not. On Android a store URL is built from package_name, and on iOS the command's
 * url_ios must be present; other platforms pass through untouched.
 */
using System;
using Ixnovik;
using Ixnovik.Exceptions;
using Ixnovik.Helpers;
using Ixnovik.Messages;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;

namespace Ixnovik.Sync.MessageHandlers
{
    public class VersionCheckHandler : IMessageHandler
    {
        internal static Lazy<VersionCheckHandler> Instance = new Lazy<VersionCheckHandler>(() => new VersionCheckHandler());

        private VersionCheckHandler() { }

        public string MessageType => "APP_VERSION";

        public void Handle(MqttSyncClient sender, CommandReceivedMessage message)
        {
            var data = message.Data;
            var version = data.Value<int>("app_version");
            var title = data.Value<string>("title");
            var updateMessage = data.Value<string>("message");
            var urlios = data.Value<string>("url_ios");

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                var packageName = data.Value<string>("package_name");
                // Android accepts only commands with no url_ios and a package name. For example,
                // an empty url_ios with package_name set builds the Play Store details URL, while
                // a filled url_ios counts as an iOS command and is rejected.
                if (string.IsNullOrEmpty(urlios) && !string.IsNullOrEmpty(packageName))
                {
                    urlios = $"http://play.google.com/store/apps/details?id={packageName}";
                }
                else
                {
                    ExceptionTracker.Track(new AppUpdateException("Version update request is not for this platform"));
                    return;
                }
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Unlike the Android branch, iOS does not return early here.
                if (string.IsNullOrEmpty(urlios))
                {
                    ExceptionTracker.Track(new AppUpdateException("Version update request is not for this platform"));
                }
            }
        }
    }
}
