/*
 * Drives the dynamic visit form for one appointment and keeps enough state to rebuild it if the
 * main activity is destroyed while the camera is open. ShowCustomForm loads the definition, sets
 * the buttons from the report status, wires the page's events and keeps the started page in
 * CurrentForm. SaveContextData and UpdateContextData write the answers to the local database.
 * Before a photo, the page stack, scroll offset and appointment id go to Preferences, and they are
 * dropped when the photo returns if the activity survived. On restart LoadCustomFormState copies
 * them into fields and wipes Preferences, then NavigateToLastState, which needs CurrentForm set,
 * replays them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CustomForms.XamarinForms;
using Ixnovik.Constants;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Localization;
using Ixnovik.Messages;
using Ixnovik.Pages;
using Ixnovik.Services;
using Ixnovik.Sync;
using Sentry;
using Xamarin.Essentials;
using Xamarin.Forms;
using CustomFormPage = CustomForms.XamarinForms.CustomForm;
using KeepAlive = Ixnovik.Services.KeepAlive;
using Appointment = Ixnovik.Databases.Models.Appointment;

namespace Ixnovik.Helpers
{
    public class CustomForm
    {
        /// <summary>
        /// Preferences keys for the restore point; StoreNavigationInfo writes all three together
        /// and ClearNavigationInfo removes them together.
        /// </summary>
        private const string NavigationInfoAppointmentId = "Ixnovik.CustomForm.NavigationInfo.AppointmentId";
        private const string NavigationInfoPagesStack = "Ixnovik.CustomForm.NavigationInfo.PagesStack";
        private const string NavigationInfoLastPageScroll = "Ixnovik.CustomForm.NavigationInfo.LastPageScroll";
        private const string MainActivityDestroyedMessage = "Ixnovik.Messages.MainActivityDestroyed";
        /// <summary>
        /// Page ids are joined with this character, so an id containing it would not split back
        /// into the same list.
        /// </summary>
        private const char PagesSeparator = ';';
        /// <summary>
        /// Minimum gap since the last stored keep-alive before a destroyed activity triggers
        /// another one.
        /// </summary>
        private static readonly TimeSpan ActivityDestroyedKeepAlivePeriod = TimeSpan.FromMinutes(5);

        private Appointment Appointment { get; set; }
        public AppointmentFormData AppointmentFormData { get; set; }
        public string Context { get; set; }
        public CustomFormPage CurrentForm { get; set; }
        /// <summary>
        /// Set when the activity is reported destroyed during a photo; it keeps OnPhotoTaken from
        /// wiping the restore point, and nothing here resets it.
        /// </summary>
        private bool IsMainActivityDestroyed { get; set; }
        private double LastPageScroll { get; set; }
        /// <summary>
        /// Null until LoadCustomFormState fills it; NavigateToLastState passes it to FastForward.
        /// </summary>
        private List<string> NavigationState { get; set; }

        public CustomForm(Appointment appointment)
        {
            Appointment = appointment;
        }

        /// <summary>
        /// Returns false, leaving CurrentForm untouched, when neither the visit's FormId nor the
        /// default visit form yields a definition.
        /// </summary>
        public async Task<bool> ShowCustomForm()
        {
            var customForm = CustomFormPage.Create();

            Databases.Models.CustomForm form = null;
            if (Appointment.Visit.FormId.HasValue)
            {
                form = await Db.Get<Databases.Models.CustomForm>(Appointment.Visit.FormId);
            }
            else
            {
                form = await Databases.Models.CustomForm.GetVisitForm();
            }

            if (form == null)
            {
                return false;
            }

            // Status "R" on the appointment or on its form data activates only SubmissionButton;
            // any other status activates only FinishButton.
            var isSubmit = Appointment.Status == "R" || (AppointmentFormData != null && AppointmentFormData.Status == "R");

            customForm.BarTextColor = Color.White;
            customForm.BarBackgroundColor = Colors.IxnovikColor;

            customForm.FinishButton.Label = AppResources.EndMeeting;
            customForm.SubmissionButton.Label = AppResources.SendVisitReport;
            customForm.FinishButton.IsActive = !isSubmit;
            customForm.SubmissionButton.IsActive = isSubmit;

            customForm.OnWorkflowValidationError += OnWorkflowValidationError;
            customForm.OnTakingPhoto += OnTakingPhoto;
            customForm.OnPhotoTaken += OnPhotoTaken;
            customForm.Start(form.Definition, Appointment.Id.ToString(), Context);

            CurrentForm = customForm;

            return true;
        }

        /// <summary>
        /// Reuses the existing answer record or creates one, links it to the appointment with
        /// status "P" and publishes a sync. AppointmentFormData is assigned before the early
        /// returns, so it is non-null afterwards even when a missing form id or empty contextData
        /// saves nothing.
        /// </summary>
        public async Task SaveContextData(string contextData)
        {
            var formData = new CustomFormData();

            if (AppointmentFormData != null)
            {
                formData = AppointmentFormData.FormData;
            }
            else
            {
                AppointmentFormData = new AppointmentFormData();
            }

            int? formId = null;
            if (Appointment.Visit.FormId.HasValue)
            {
                formId = Appointment.Visit.FormId;
            }
            else
            {
                var form = await Databases.Models.CustomForm.GetVisitForm();
                formId = form?.Id;
            }

            if (!formId.HasValue)
            {
                return;
            }

            if (string.IsNullOrEmpty(contextData))
            {
                return;
            }

            using (var c = IxnovikDatabase.GetAsyncConnection())
            {
                formData.FormId = formId;
                formData.Data = contextData;

                // The answer record is saved first so that its Id exists for FormDataId below.
                await formData.Save(true);

                AppointmentFormData.AppointmentId = Appointment.Id;
                AppointmentFormData.FormDataId = formData.Id;
                AppointmentFormData.Status = "P";

                await AppointmentFormData.Save(true);
                MqttSyncClient.Instance.PublishNow();
            }
        }

        /// <summary>
        /// Needs AppointmentFormData with a loaded FormData. It marks the record reviewed with a
        /// local timestamp and, unlike SaveContextData, does not publish a sync.
        /// </summary>
        public async Task UpdateContextData(string contextData)
        {
            var formData = AppointmentFormData.FormData;
            formData.Data = contextData;

            await formData.Save(true);

            AppointmentFormData.Status = "V"; //Reviewed
            AppointmentFormData.ReviewedTime = DateTime.Now;

            await AppointmentFormData.Save(true);
        }

        /// <summary>
        /// The saved stack and scroll are copied into fields and the read is timed. The finally
        /// block removes the saved info on success and on failure, so a restore point is used at
        /// most once; on failure the overlay is hidden and false returned.
        /// </summary>
        public async Task<bool> LoadCustomFormState()
        {
            try
            {
                var customFormStateSpan = SentrySdk.StartTransaction("customform-state", "load");

                var timer = new Stopwatch();
                timer.Start();

                NavigationState = GetNavigationPages();
                LastPageScroll = GetLastPageScroll();

                timer.Stop();

                var message = $"AppointmentId: {Appointment.Id} / Duração: {timer.ElapsedMilliseconds}ms";
                EventTracker.Track("CustomForm data reload", message);

                customFormStateSpan.Finish();

                return true;
            }
            catch (System.Exception ex)
            {
                ExceptionTracker.Track(ex);

                await LoadingOverlay.Hide();

                return false;
            }
            finally
            {
                // Mesmo com problema 
                ClearNavigationInfo();
            }
        }

        /// <summary>
        /// The pages are replayed before scrolling, so the offset lands on the last page. Errors
        /// are tracked and not rethrown, and the overlay is hidden in every case.
        /// </summary>
        public async Task NavigateToLastState()
        {
            try
            {
                var customFormStateSpan = SentrySdk.StartTransaction("customform-state", "navigate");

                var timer = new Stopwatch();
                timer.Start();

                CurrentForm.FastForward(NavigationState);

                await CurrentForm.ScrollTo(LastPageScroll);

                timer.Stop();

                var message = $"ApppointmentId: {Appointment.Id} / Duração: {timer.ElapsedMilliseconds}ms";
                EventTracker.Track("CustomForm data navigation", message);

                customFormStateSpan.Finish();
            }
            catch (System.Exception ex)
            {
                ExceptionTracker.Track(ex);
            }
            finally
            {
                await LoadingOverlay.Hide();
            }
        }

        private void OnWorkflowValidationError(object sender, EventArgs e)
        {
            Alert.ShowAlert(
                AppResources.Error,
                AppResources.CustomFormValidationError
            );
        }

        /// <summary>
        /// Runs before the camera opens. It listens for the destroyed-activity message, saves a
        /// restore point and sets App.PreventPinRequest for the duration of the photo.
        /// </summary>
        private void OnTakingPhoto(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<MainActivityDestroyed>(this, MainActivityDestroyedMessage, HandleMainActivityDestroyed);

            StoreNavigationInfo(CurrentForm, Appointment.Id);

            App.PreventPinRequest = true;
        }

        /// <summary>
        /// Sizes are converted from bytes to MB by dividing by 1024 twice, so 3221225472 bytes
        /// reads 3072. GetTotalMemory(true) forces a collection before measuring.
        /// </summary>
        private void HandleMainActivityDestroyed(MainActivityDestroyed m)
        {
            IsMainActivityDestroyed = true;
            
            GenerateActivityDestroyedKeepAlive();

            var reason = SentrySdk.StartTransaction("customform-activity", "destroy");

            var availableMem = DependencyService.Get<ISystemTools>().AvailableMemory / 1024 / 1024;
            var heapSize = GC.GetTotalMemory(true) / 1024 / 1024;

            var message = $"AvailableMem: {availableMem} MB / HeapSize: {heapSize} MB";
            EventTracker.Track("Main Activity Destroyed", message);

            reason.Finish();
        }

        /// <summary>
        /// The restore point is cleared only if the activity survived; after a destruction it is
        /// kept for LoadCustomFormState. PreventPinRequest is reset in both cases.
        /// </summary>
        private void OnPhotoTaken(object sender, EventArgs e)
        {
            MessagingCenter.Unsubscribe<MainActivityDestroyed>(this, MainActivityDestroyedMessage);
            
            if (!IsMainActivityDestroyed)
            {
                ClearNavigationInfo();
            }

            App.PreventPinRequest = false;
        }

        /// <summary>
        /// Compares times in UTC: a stored keep-alive 4 minutes old skips the run, and one 5
        /// minutes old triggers it.
        /// </summary>
        private async void GenerateActivityDestroyedKeepAlive()
        {
            var lastKeepAliveInfo = await KeepAliveInfo.GetLast();
            if (DateTime.UtcNow >= lastKeepAliveInfo.Timing + ActivityDestroyedKeepAlivePeriod)
            {
                KeepAlive.Instance.RunOnce();
            }
        }

        /// <summary>
        /// Pages a, b and c are stored as "a;b;c", next to the current scroll offset and the
        /// appointment id.
        /// </summary>
        private static void StoreNavigationInfo(CustomFormPage form, int appointmentId)
        {
            var navigationState = form.GetNavigationState();
            var lastPageScroll = form.GetCurrentPageScroll();

            Preferences.Set(NavigationInfoPagesStack, string.Join(PagesSeparator.ToString(), navigationState));
            Preferences.Set(NavigationInfoLastPageScroll, lastPageScroll);

            Preferences.Set(NavigationInfoAppointmentId, appointmentId);
        }

        /// <summary>
        /// Clears the navigation information.
        /// Should only happen when user finishes the appointment
        /// </summary>
        internal static void ClearNavigationInfo()
        {
            Preferences.Remove(NavigationInfoPagesStack);
            Preferences.Remove(NavigationInfoLastPageScroll);
            Preferences.Remove(NavigationInfoAppointmentId);
        }

        internal static bool HasNavigationInfo()
        {
            // True only when a stack is saved and the stored appointment id is positive; the
            // default 0 counts as absent.
            return Preferences.ContainsKey(NavigationInfoPagesStack) && Preferences.Get(NavigationInfoAppointmentId, 0) > 0;
        }

        internal static int GetNavigationInfoAppointmentId()
        {
            return Preferences.Get(NavigationInfoAppointmentId, 0);
        }

        internal static List<string> GetNavigationPages()
        {
            var pages = Preferences.Get(NavigationInfoPagesStack, string.Empty);

            // A missing value gives an empty list, because splitting an empty string would give
            // one empty entry.
            if (string.IsNullOrEmpty(pages))
            {
                return new List<string>();
            }

            return pages.Split(PagesSeparator).ToList();
        }

        internal static double GetLastPageScroll()
        {
            return Preferences.Get(NavigationInfoLastPageScroll, 0D);
        }
    }
}
