/*
 * Backs the PIN lock screen. Digits entered through FillPin build up a four-digit entry, shown as
 * bullets, which is checked against the user's PIN and the app-wide PIN. Fingerprint
 * authentication is tried when the page appears and on each App.Resumed message, provided hardware
 * is available and the user opted in. Both paths apply the same working-hours block and, on
 * success, raise PinValidated on the main thread. RecoverPin opens the login page in recovery
 * mode.
 */
using Ixnovik.Databases.Models;
using Ixnovik.Pages;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixnovik.Localization;
using Xamarin.Forms;
using Ixnovik.Helpers;
using Device = Xamarin.Forms.Device;

namespace Ixnovik.ViewModels
{
    public class PinInput : Base
    {
        public event EventHandler PinValidated;

        public string UserName => AppConfig.User.FullName;

        private string pinNumber = string.Empty;

        private string message = AppResources.TypeYourPin;
        public string Message
        {
            get => message;
            set
            {
                message = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// One bullet per digit, so "12" shows "••". An empty entry shows a single space rather
        /// than an empty string.
        /// </summary>
        public string Bullets => pinNumber.Length > 0 ? new string('•', pinNumber.Length) : " ";
        public ICommand FillPin { get; private set; }
        public ICommand DeletePin { get; private set; }
        public ICommand RecoverPin { get; private set; }

        public PinInput()
        {
            FillPin = new Command<string>(DoFillPin);
            DeletePin = new Command(DoDeletePin);
            RecoverPin = new Command(DoRecoverPin);

            // Each App.Resumed message sent by App starts the fingerprint prompt again.
            MessagingCenter.Subscribe<App>(this, "App.Resumed", (App sender) =>
            {
                FingerPrintEventAsync();
            });
        }

        public override async Task OnPageAppearing()
        {
            await base.OnPageAppearing();

            FingerPrintEventAsync();
        }

        private void DoFillPin(string number)
        {
            // Once four digits are entered, further taps are ignored until the entry is checked or
            // cleared.
            if (pinNumber.Length == 4)
                return;

            Message = AppResources.TypeYourPin;

            pinNumber += number;
            OnPropertyChanged(nameof(Bullets));

            // The check runs in a continuation after 0.1 s rather than inline, so it may run off
            // the main thread. That is why success is posted with BeginInvokeOnMainThread.
            Task.Delay(TimeSpan.FromSeconds(0.1))
                .ContinueWith((arg) => ValidatePin());
        }

        private void DoDeletePin()
        {
            if (pinNumber.Length == 0)
                return;

            pinNumber = pinNumber.Substring(0, pinNumber.Length - 1);
            OnPropertyChanged(nameof(Bullets));
        }

        private async void ValidatePin()
        {
            // Entries shorter than four digits wait for more input. For example, after "123"
            // nothing happens.
            if (pinNumber.Length < 4)
                return;

            var user = AppConfig.User;

            // Either PIN unlocks: the one stored on the user or the one stored in AppConfig.
            if (pinNumber.Equals(user.PinCode) || pinNumber.Equals(AppConfig.PinCode))
            {
                var account = AppConfig.CurrentAccount;

                // Blocked only when today is not a working day and the account blocks use outside
                // working hours. The entry is cleared, so the user must retype the PIN.
                if (await account.IsWorkingDay(DateTime.Now) == false && account.BlockAppOutsideWorkingHours)
                {
                    await ShowAlert(AppResources.Alert, AppResources.NotInWorkingHours);
                    pinNumber = string.Empty;
                    OnPropertyChanged(nameof(Bullets));
                    return;
                }

                Device.BeginInvokeOnMainThread(OnPinValidated);
            }
            else
            {
                // A wrong PIN discards all four digits, so the user starts over.
                Message = AppResources.PinIncorrect;
                pinNumber = string.Empty;
                OnPropertyChanged(nameof(Bullets));
            }
        }

        private void DoRecoverPin()
        {
            var target = new Pages.Login(true);
            ShowModal(target);
        }

        #region PIN Validated

        private void OnPinValidated()
        {
            PinValidated?.Invoke(this, EventArgs.Empty);
        }

        #endregion
        #region FingerPrint - Login with fingerprint
        /// <summary>
        /// Both the hardware check and the user's opt-in setting must be true for fingerprint login
        /// to be offered.
        /// </summary>
        private async Task<bool> IsFingerPrintVisible()
        {
            var hasHardware = await CrossFingerprint.Current.IsAvailableAsync();

            var userOptIn = AppConfig.LoginWithFingerprint;

            var isVisible = hasHardware && userOptIn;

            return isVisible;
        }

        private async void FingerPrintEventAsync()
        {
            if (await IsFingerPrintVisible() == false)
                return;

            Message = String.Format(AppResources.LoginWithBiometry, Environment.NewLine);

            var cancelSource = new CancellationTokenSource();
            var config = new AuthenticationRequestConfiguration(AppResources.BiometricAuthenticationTitle, AppResources.DialogFingerprintRequest);

            try
            {
                var result = await CrossFingerprint.Current.AuthenticateAsync(config, cancelSource.Token);

                // A failed or cancelled scan only changes the message; PIN entry stays usable.
                if (result.Authenticated == false)
                {
                    Message = String.Format(AppResources.FingerprintIncorrect, Environment.NewLine);
                    return;
                }

                var account = AppConfig.CurrentAccount;

                // Same working-hours rule as the PIN path. There is no entry to clear here.
                if (await account.IsWorkingDay(DateTime.Now) == false && account.BlockAppOutsideWorkingHours)
                {
                    await ShowAlert(AppResources.Alert, AppResources.NotInWorkingHours);
                    return;
                }

                Device.BeginInvokeOnMainThread(OnPinValidated);

            }
            catch (Exception ex)
            {
                // Errors from the fingerprint plugin or the working-day check are tracked and not
                // rethrown, since this async void method has no caller to receive them.
                ExceptionTracker.Track(ex);
            }
        }
        #endregion
    }
}
