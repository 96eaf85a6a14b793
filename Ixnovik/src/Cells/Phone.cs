/*
 * Cell for a stored phone number whose MakeCall command dials it and turns the finished call into
 * records. Dialling checks permission, starts telephony monitoring, subscribes the call handlers
 * and suppresses the app's PIN prompt. The first InCall event records a start time. The first
 * Hangup event stops monitoring, saves an Appointment and a PhoneCall linked to it, re-enables the
 * PIN prompt and opens the call report.
 */
using Ixnovik.Databases.Models;
using Ixnovik.Extensions;
using Ixnovik.Helpers;
using Microsoft.AppCenter.Crashes;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Ixnovik.Validations.Attributes;

namespace Ixnovik.Cells
{
    public class Phone : Model<Databases.Models.Phone>
    {
        private PhoneCall call { get; set; }

        public ICommand MakeCall { get; set; }

        public string PhoneNumber
        {
            // DoMakeCall tests Item.PhoneNumber, not this getter, so the "-" passed to Coalesce is
            // never dialled.
            get => Item.PhoneNumber.Coalesce("-");
            set
            {
                Item.PhoneNumber = value;
                OnPropertyChanged(nameof(PhoneNumber));
            }
        }

        private ITelephonyManager TelephonyManager { get; set; }

        public Phone(Databases.Models.Phone phone) : base(phone)
        {
            MakeCall = new Command(DoMakeCall);
            TelephonyManager = DependencyService.Get<ITelephonyManager>();
        }

        private async void DoMakeCall()
        {
            if (string.IsNullOrEmpty(Item.PhoneNumber))
                return;

            // Every exception is reported to ExceptionTracker and swallowed, because an async void
            // method has no caller to receive it.
            try
            {
                var isCallPermited = await TelephonyManager.IsCallPermited();
                if (isCallPermited)
                {
                    StartTrackingCall();
                    App.PreventPinRequest = true;
                    TelephonyManager.MakeCall(Item.PhoneNumber);
                }


            }
            catch (ArgumentNullException ex)
            {
                ExceptionTracker.Track(ex);
            }
            catch (FeatureNotSupportedException ex)
            {
                ExceptionTracker.Track(ex);
            }
            catch (Exception ex)
            {
                ExceptionTracker.Track(ex);
            }
        }

        /// <summary>
        /// Unsubscribes itself, so only the first InCall after StartTrackingCall creates the
        /// PhoneCall.
        /// </summary>
        private void HandleCallStarted(object sender, InCallArgs args)
        {
            (sender as ITelephonyManager).InCall -= HandleCallStarted;
            call = new PhoneCall()
            {
                StartTime = args.When
            };
            SegmentHelper.TrackEvent("Telefonema Iniciado");
        }

        private async void HandleCallEnded(object sender, HangupArgs args)
        {
            var sm = (sender as ITelephonyManager);
            sm.Hangup -= HandleCallEnded;

            sm.StopMonitoring();

            // If no InCall event arrived or Duration is zero, nothing is saved. The PIN prompt is
            // re-enabled and no report opens.
            if (call == null || call.Duration == TimeSpan.Zero)
            {
                App.PreventPinRequest = false;
                return;
            }

            var appointment = new Databases.Models.Appointment
            {
                Name = string.Empty,
                CreatedById = AppConfig.User.Id,
                PersonId = AppConfig.User.Id,
                Status = "D"
            };

            // The company comes from the phone's own CompanyId first, then from its Address, then
            // from its Contact. Only the address path sets AddressId on the call, and only the
            // contact path sets ContactId.
            if (Item.CompanyId.HasValue)
            {
                appointment.CompanyId = Item.CompanyId;
            }
            // From Address; gets the CompanyId
            else if (Item.AddressId.HasValue)
            {
                appointment.CompanyId = Item.Address.CompanyId;
                call.AddressId = Item.AddressId;
            }
            // From Contact
            else if (Item.ContactId.HasValue)
            {
                appointment.CompanyId = Item.Contact.CompanyId;
                appointment.ContactId = Item.ContactId;
            }

            //Save the Appointment
            await appointment.Save(true);

            // The appointment is saved before its Id is copied, so the PhoneCall points at the
            // stored record.
            call.Appointment = appointment;
            call.AppointmentId = appointment.Id;
            call.EndTime = args.When;

            //Save the PhoneCall
            await call.Save(true);

            SegmentHelper.TrackEvent("Telefonema Encerrado");

            App.PreventPinRequest = false;

            var report = new Pages.PhoneCallReport(call);
            await NavigateTo(report);
        }
        /// <summary>
        /// Clears any earlier call before subscribing, so data from a previous call never carries
        /// over.
        /// </summary>
        private void StartTrackingCall()
        {
            call = null;
            TelephonyManager.StartMonitoring();
            TelephonyManager.InCall += HandleCallStarted;
            TelephonyManager.Hangup += HandleCallEnded;
        }
    }
}
