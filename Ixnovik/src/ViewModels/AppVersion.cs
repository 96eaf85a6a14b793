/*
 * Drives the update prompt for an App Center Distribute release. It shows the release's short and
 * full version through a localized format, decides whether the user may skip the update, and
 * offers commands to open the platform store or postpone. The constructor wires both commands,
 * stores the release, then runs Setup, which reads ReleaseDetails and the current account.
 */
using System;
using System.Windows.Input;

using Ixnovik.Constants;

using Microsoft.AppCenter.Distribute;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ixnovik.ViewModels
{
    public class AppVersion : Base
    {
        public ReleaseDetails ReleaseDetails { get; private set; }
        public string VersionDetails
        {
            get
            {
                return string.Format(Localization.AppResources.AppVersion, ReleaseDetails.ShortVersion, ReleaseDetails.Version);
            }
        }

        private bool isOptional;
        public bool IsOptional
        {
            get
            {
                return isOptional;
            }
            set
            {
                isOptional = value;
                OnPropertyChanged(nameof(IsOptional));
            }
        }

        public ICommand UpdateApp { get; private set; }
        public ICommand PostPoneUpdate { get; private set; }

        public AppVersion(ReleaseDetails releaseDetails = null)
        {
            UpdateApp = new Command(DoUpdateApp);
            PostPoneUpdate = new Command(DoPostPoneUpdate);

            ReleaseDetails = releaseDetails;

            Setup();
        }

        void Setup()
        {
            // The update is forced when the release is mandatory or the current account demands an
            // updated app; IsOptional is the inverse, so it is true only when neither holds.
            bool isOptional = ReleaseDetails.MandatoryUpdate;

            if (AppConfig.CurrentAccount != null)
            {
                isOptional = isOptional || AppConfig.CurrentAccount.RequireAppUpdated;
            }

            IsOptional = !isOptional;
        }

        void DoUpdateApp()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                Launcher.TryOpenAsync(new Uri("https://apps.apple.com/us/app/idYOUR_APP_STORE_ID"));
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                Launcher.TryOpenAsync(new Uri(AppMarket.ANDROID_LINK));
            }
        }

        void DoPostPoneUpdate()
        {
            // Tells Distribute the user postponed before the modal prompt is closed.
            Distribute.NotifyUpdateAction(UpdateAction.Postpone);

            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
