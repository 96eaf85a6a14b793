/*
 * Drives the login screen in two modes. In normal mode it signs in, then registers this device and
 * opens data loading. In PIN-recovery mode it re-authenticates the stored user and shows the PIN.
 * The Authenticate command runs the form validation first, then runs the login step only if
 * validation passed. An AsyncTask runs these steps, with HandleError subscribed to its errors.
 */
using Ixnovik.HTTP;
using Ixnovik.Localization;
using Ixnovik.Pages;
using Ixnovik.Databases.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Ixnovik.Tasks;
using Ixnovik.Helpers;
using Ixnovik.Exceptions;
using Xamarin.Essentials;
using System.Runtime.CompilerServices;
using Ixnovik.Validations.Attributes;
using Microsoft.AppCenter.Distribute;

namespace Ixnovik.ViewModels
{
    public class Login : BaseForm
    {
        private string credential;
        [Email(nameof(Credential))]
        public string Credential
        {
            get => credential;
            set
            {
                credential = value; OnPropertyChanged();
            }
        }

        private string password;
        [Required(nameof(Password))]
        public string Password
        {
            get => password;
            set { password = value; OnPropertyChanged(); }
        }

        private bool isAuthenticating;
        public bool IsAuthenticating
        {
            get => isAuthenticating;
            set { isAuthenticating = value; OnPropertyChanged(); }
        }

        private string message;
        public string Message
        {
            get => message;
            set { message = value; OnPropertyChanged(); }
        }

        public bool RecoverPin { get; private set; }
        /// <summary>
        /// RecoverPin is set only by the constructor and raises no change notification, so the
        /// title is fixed for the life of the view model.
        /// </summary>
        public string Title => RecoverPin ? AppResources.PinRecoverTitle : AppResources.WelcomeMessage;
        public ICommand Authenticate { get; private set; }

        /// <summary>
        /// The call to this() runs first, so both constructors create the Authenticate command.
        /// </summary>
        public Login(bool recoverPin) : this()
        {
            RecoverPin = recoverPin;
        }

        public Login()
        {
            Authenticate = new Command(DoAuthenticate);
        }

        private async void DoAuthenticate()
        {
            // Validation and the login flow run on the main thread because they set bound
            // properties and show alerts; PostExecuteAuth clears IsAuthenticating afterwards.
            // The tasks start at once, so the login call waits for the validation's answer.
            var preExecute = MainThread.InvokeOnMainThreadAsync(PreExecuteAuth);
            var task = new AsyncTask(
                preExecute,
                MainThread.InvokeOnMainThreadAsync(async () => await preExecute && await Auth()),
                PostExecuteAuth
            );
            task.OnError += HandleError;
            task.Execute();
        }

        private async Task<bool> Auth()
        {
            if (RecoverPin)
                return await AuthRecoverPin();
            else
                return await AuthAndRegister();
        }

        private async Task<bool> PreExecuteAuth()
        {
            Validate();

            if (HasErrors)
                return false;

            IsAuthenticating = true;
            Message = AppResources.SendingCredentials;

            return true;
        }


        /// <summary>
        /// Authenticates with the device token and stores the user's global id. If the account
        /// already has devices, it asks for confirmation before registering this device and saving
        /// the initial settings.
        /// </summary>
        private async Task<bool> AuthAndRegister()
        {
            using (var client = new LoginClient())
            {
                await client.Authenticate(Credential, Password, AppConfig.ApnDeviceToken);
                // A null GlobalId is stored as 0 by GetValueOrDefault.
                AppConfig.GlobalUserId = client.User.GlobalId.GetValueOrDefault();

                Message = AppResources.LoginAuthorized;

                if (client.User.HasDevices)
                {
                    // Choosing Cancel returns false before RegisterDevice and SaveInitialSettings
                    // run, so the app stays on the login page.
                    if (! await ShowAlert(AppResources.DialogTitleWarning, AppResources.ConfirmSingleDeviceLogin, AppResources.Ok, AppResources.Cancel))
                        return false;
                }

                await client.RegisterDevice();

                // Runs inside the using block, while client.User from this login is still
                // reachable.
                AppConfig.SaveInitialSettings(client.User);
            }

            var target = new Pages.LoadData();

            ShowPage(target);

            // The Segment identify and "Login" track calls happen only after navigation to
            // LoadData has been requested.
            AsyncHelper.RunSync(() => SegmentHelper.Identify());
            AsyncHelper.RunSync(() => SegmentHelper.TrackEvent("Login"));


            return true;
        }

        private async Task<bool> AuthRecoverPin()
        {
            if (AppConfig.User.Email != Credential)
            {
                await ShowAlert(AppResources.DialogTitleWarning, AppResources.DifferentUserLogged);
                return false;
            }

            using (var client = new LoginClient())
            {
                // No device token is sent and no device is registered here. Recovery only
                // re-checks the credentials.
                await client.Authenticate(Credential, Password);
            }

            // Closes this login modal first, then opens ShowPin in recovery mode; that page closes
            // its own modal on GoHome.
            await CloseModal();

            var target = new Pages.ShowPin(true);
            await ShowModal(target);

            return true;
        }

        /// <summary>
        /// Only the two known exception types show an alert. Every exception is written to the
        /// console, and the method returns true in all cases.
        /// </summary>
        private bool HandleError(Exception ex)
        {
            if (ex is LoginUnauthorizedException)
            {
                var authEx = ex as LoginUnauthorizedException;
                // An empty message from the server falls back to the generic LoginInvalid text.
                var message = string.IsNullOrEmpty(authEx.Message) ? AppResources.LoginInvalid : authEx.Message;
                ShowAlert(AppResources.DialogTitleWarning, message);
            }

            if (ex is HttpInternalServerError)
            {
                ShowAlert(AppResources.DialogTitleWarning, AppResources.LoginError);
            }


            Console.WriteLine(ex);

            return true;
        }

        private void PostExecuteAuth()
        {
            IsAuthenticating = false;
        }
    }
}
