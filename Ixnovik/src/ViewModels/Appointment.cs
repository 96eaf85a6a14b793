/*
 * Drives the detail screen for one appointment. On appearing it refreshes the record, loads its
 * color and map marker, and then either resumes a saved custom-form navigation or runs the
 * check-in validation that sets CanCheckIn. The check-in command starts an appointment whose
 * Status is "T" after several checks, then opens the custom form, seeding a company context with
 * technician details when the appointment was just started. The form's finish and
 * report-submission events close out the appointment, publish through the sync client and navigate
 * away. CustomFormHelper is shared state that is set on appearing or on check-in, and
 * ShowCustomForm depends on it.
 */
using System.Resources;
using Ixnovik.Databases.Models;
using Ixnovik.Pages;
using Ixnovik.Services;
using Ixnovik.Helpers;
using System.Windows.Input;
using Xamarin.Forms;
using System;
using Ixnovik.Sync;
using Ixnovik.Extensions;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using CustomForms.XamarinForms;
using CustomForms.Core.Extensions;
using System.Collections;
using System.Collections.Generic;
using Ixnovik.Localization;
using System.Collections.ObjectModel;
using Ixnovik.Abstractions.Maps.Markers;
using System.Net;
using System.ComponentModel;
using System.IO;
using Xamarin.Essentials;
using Generic = Ixnovik.Abstractions.Maps.Markers.Generic;
using Newtonsoft.Json;

namespace Ixnovik.ViewModels
{
    /// <summary>
    /// The model passed to the constructor goes to the base class, and every member reads it back
    /// through Item.
    /// </summary>
    public class Appointment : BaseDetail<Databases.Models.Appointment>
    {
        /// <summary>
        /// Assigned in OnPageAppearing when saved navigation info exists, and again on every
        /// check-in tap. ShowCustomForm and OnReportSubmission dereference it, so it must be set
        /// before either of them runs.
        /// </summary>
        private Helpers.CustomForm CustomFormHelper { get; set; }

        /// <summary>
        /// isChecking starts as true, so IsValidating reports a pending validation until the
        /// finally block in ValidateCheckIn clears it.
        /// </summary>
        private bool isLocationValid, isChecking = true, canCheckIn;

        /// <summary>
        /// Status "T" is the state in which DoCheckIn still calls Start, so only a not-yet-started
        /// appointment is editable.
        /// </summary>
        public bool IsEditable => Item.Status.Equals("T");

        public bool IsLocationValid
        {
            get => isLocationValid;
            set
            {
                isLocationValid = value;
                OnPropertyChanged(nameof(IsLocationValid));
            }
        }

        public bool IsValidating
        {
            get => isChecking;
            set
            {
                isChecking = value;
                OnPropertyChanged(nameof(IsValidating));
            }
        }

        public bool CanCheckIn
        {
            get => canCheckIn;
            set
            {
                canCheckIn = value;
                OnPropertyChanged(nameof(CanCheckIn));
            }
        }

        public CheckInValidator Validator { get; set; }

        /// <summary>
        /// Takes the start from the beginning scheduling first and falls back to the visit's
        /// scheduling start.
        /// </summary>
        public String SchedulingDate
        {
            get
            {
                DateTime? beginning = Item.BeginningScheduling?.Beginning ??
                                      Item.Visit?.SchedulingStart;
                // With no beginning date this returns empty text.
                return beginning?.ToString(AppResources.SchedulingLongDateFormat) ?? string.Empty;
            }
        }

        public String SchedulingTime
        {
            get
            {
                // The start and end are each looked up on their own, so they may come from
                // different sources.
                DateTime? beginning = Item.BeginningScheduling?.Beginning ??
                                      Item.Visit?.SchedulingStart;
                DateTime? end = Item.BeginningScheduling?.End ??
                                Item.Visit?.SchedulingEnd;

                // A missing start or end is passed as null, which string.Format renders as empty
                // text; for example, a 09:00 start with no end fills only the first slot.
                return string.Format(AppResources.SchedulingTimeFormat, beginning?.ToString("HH:mm"),
                    end?.ToString("HH:mm"));
            }
        }

        public string Name => Item.Name;

        public string Briefing => Item.Visit.Briefing.Coalesce("-");

        public string AddressInfo => Item.Visit.Address?.CanonicalAddress ?? string.Empty;

        public string Description => Item.Company.BrandName;

        public string CompanyDetail
        {
            get
            {
                // The async proposal count is run synchronously on every read of this getter. A
                // count above zero selects the format that shows the number; otherwise the
                // no-proposals text is returned.
                int openProposalCount = AsyncHelper.RunSync(() => Item.Company.OpenProposalsCount(Item.Person));

                if (openProposalCount > 0)
                {
                    return string.Format(AppResources.CompanyWithProposals, openProposalCount);
                }
                else
                {
                    return AppResources.CompanyNoProposals;
                }
            }
        }

        /// <summary>
        /// GetFileName takes the last path segment and UnescapeDataString decodes it, so an
        /// attachment ending in "my%20file.pdf" is shown as "my file.pdf". The no-attachment text
        /// is also passed through the unescape.
        /// </summary>
        public string AttachmentName => Uri.UnescapeDataString(HasAttachment
            ? Path.GetFileName(Item.Visit?.Attachment)
            : AppResources.NoAttachment);

        public bool HasAttachment => !string.IsNullOrEmpty(Item.Visit?.Attachment);

        private Color color;
        public Color Color
        {
            get => color;
            set
            {
                color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        /// <summary>
        /// A status of "T" means check-in is still pending; any other status offers report filling
        /// instead.
        /// </summary>
        public string ButtonTitle => Item.Status == "T" ? AppResources.DoCheckIn : AppResources.FillReport;

        /// <summary>
        /// Set only by LoadAddressMarker when the address has a main location; otherwise it keeps
        /// its previous value, which is null at first.
        /// </summary>
        public IEnumerable Positions { get; private set; }

        public ICommand Edit { get; private set; }
        public ICommand CheckIn { get; private set; }
        public ICommand Cancel { get; private set; }
        public ICommand ShowCompany { get; private set; }
        public ICommand ShowInconsistenciesModal { get; private set; }  
        public ICommand OpenAttachment { get; private set; }

        /// <summary>
        /// The validator is built from Item.Visit.Address, so Visit must be non-null at
        /// construction, although the address may be null.
        /// </summary>
        public Appointment(Databases.Models.Appointment appointment) : base(appointment)
        {
            Validator = new CheckInValidator(Item.Visit.Address);
            CheckIn = new Command(() =>
                DoCheckIn());

            Edit = new Command(() =>
                DoEdit());

            ShowCompany = new Command(() =>
                DoShowCompany());

            Cancel = new Command(() =>
                DoCancel());

            ShowInconsistenciesModal = new Command(() =>
                DoShowInconsistenciesModal());

            OpenAttachment = new Command(() => DoOpenAttachment());
        }

        /// <summary>
        /// While a migration is running, only a warning is shown; no data is loaded and no
        /// validation runs. If saved navigation state loads, the form is reopened and check-in
        /// validation is skipped.
        /// </summary>
        public override async Task OnPageAppearing()
        {
            await base.OnPageAppearing();

            if (AppConfig.IsMigrating)
            {
                await ShowAlert(AppResources.DialogTitleWarning, AppResources.MigrationRunning);
                return;
            }

            await LoadData();

            HomePage.IsGestureEnabled = true;

            if (Helpers.CustomForm.HasNavigationInfo())
            {
                CustomFormHelper = new Helpers.CustomForm(Item);
                if (await CustomFormHelper.LoadCustomFormState())
                {
                    await ShowCustomForm();
                    await CustomFormHelper.NavigateToLastState();
                    return;
                }
            }
            
            await ValidateCheckIn();
        }

        /// <summary>
        /// The record is refreshed from the database before its details are fetched.
        /// AllPropertiesChanged comes last so that bindings reread every computed property against
        /// the loaded data.
        /// </summary>
        async Task LoadData()
        {
            await Item.RefreshFromDb();
            await Item.GetDetails();

            Color = await Item.GetColor();

            await LoadAddressMarker();

            AllPropertiesChanged();
        }

        /// <summary>
        /// IsLocationValid is reset to false first, so a missing visit, address or main location
        /// leaves it false and leaves Positions untouched. A missing latitude or longitude becomes
        /// 0 through GetValueOrDefault.
        /// </summary>
        public async Task LoadAddressMarker()
        {
            var customMarkers = new ObservableCollection<Xamarin.Forms.Maps.Pin>();
            IsLocationValid = false;

            if (Item.Visit == null || Item.Visit.Address == null)
            {
                return;
            }

            var address = Item.Visit.Address;

            if (address.MainLocation == null)
            {
                return;
            }

            IsLocationValid = true;

            var customMarker = new Generic
            {
                Label = address.Name,
                Position = new Xamarin.Forms.Maps.Position(address.MainLocation.Latitude.GetValueOrDefault(), address.MainLocation.Longitude.GetValueOrDefault())
            };

            customMarkers.Add(customMarker);

            Positions = customMarkers;
            OnPropertyChanged(nameof(Positions));
        }

        private async void DoEdit()
        {
            var page = new Pages.AppointmentEdit(Item);
            
            await NavigateTo(page, true);
        }

        /// <summary>
        /// For status "T", check-in is refused when another appointment is in progress, refused
        /// outside working hours when the account blocks that, and needs confirmation when
        /// validation failed. Any other status goes straight to the form without a context.
        /// </summary>
        private async void DoCheckIn()
        {
            var loadCompanyContext = false;
            var someAppointmentInProgress = await Databases.Models.Appointment.HasInProgress();

            if (Item.Status == "T" && someAppointmentInProgress)
            {
                await  Application.Current.MainPage.DisplayAlert(AppResources.DialogTitleWarning,
                    AppResources.AppointmentInProgressErrorMessage, AppResources.Ok);
                    
                return;
            }

            if (Item.Status == "T")
            {
                var isInWorkingHour = await AccountWorkingDay.IsInWorkingHour();

                if (AppConfig.CurrentAccount.BlockChecksOutsideWorkingHours && ! isInWorkingHour)
                {
                    await  Application.Current.MainPage.DisplayAlert(AppResources.DialogTitleWarning,
                        AppResources.AppointmentOutOfWorkingHours, AppResources.Ok);
                        
                    return;
                }
               
                if ( ! CanCheckIn) 
                {
                    var proceed = await ShowAlert(AppResources.DialogTitleWarning, AppResources.CheckInConfirmation,
                        AppResources.Ok, AppResources.Cancel);

                    if (! proceed)
                    {
                        return;
                    }
                }
                    
                // Start runs before location tracking. The change notifications afterwards make
                // bindings reread the status-derived title and editability.
                await Item.Start();
                Services.Visit.StartLocation(Item.Visit);
                loadCompanyContext = true;
                OnPropertyChanged(nameof(ButtonTitle));
                OnPropertyChanged(nameof(IsEditable));
                
                SegmentHelper.TrackEvent("Compromisso Iniciado");
            }
            
            // A new helper is created on every tap and replaces any helper made on appearing.
            CustomFormHelper = new Helpers.CustomForm(Item);

            await ShowCustomForm(loadCompanyContext);
        }

        /// <summary>
        /// When seeding is requested, the saved company context is read, or an empty object is used
        /// when none exists. The account's custom_forms.technician_info_fields entry for the form
        /// name is then looked up. If the helper cannot show the form, the ReportFallback page
        /// opens and no form events are attached.
        /// </summary>
        private async Task ShowCustomForm(bool loadCompanyContext = false)
        {            
            // The company context belongs to the visit's form; a visit without one has none.
            if (loadCompanyContext && Item.Visit.Form != null)
            {
                var context = await CompanyContext.GetContext(Item.Company, Item.Visit.Form);
                var contextObj = context != null ? JsonConvert.DeserializeObject(context.Context) as JObject : new JObject();
                var accountSettings = JsonConvert.DeserializeObject(
                    (await AppConfig.GetCurrentAccount()).Settings
                ) as JObject;

                var technicianInfoFields=
                    accountSettings.SelectToken($"$.custom_forms.technician_info_fields.{Item.Visit.Form.Name}") as
                        JObject;

                if (technicianInfoFields != null)
                {
                    // The field names come from settings. For example, info_page "p1" with
                    // technician_name_field "n" writes the user's full name to
                    // contextObj["p1"]["n"]; a missing page starts as an empty object.
                    var infoPage =
                        contextObj.SelectToken($"$.{technicianInfoFields["info_page"]}") as JObject ?? new JObject();

                    // Phones are loaded before the first one is read; with no phones, the phone
                    // field is set to null.
                    await AppConfig.User.GetPhones();

                    infoPage[technicianInfoFields.GetValue("technician_name_field").ToString()] = AppConfig.User.FullName;
                    infoPage[technicianInfoFields.GetValue("technician_phone_field").ToString()] = AppConfig.User.Phones.FirstOrDefault()?.PhoneNumber;
                    infoPage[technicianInfoFields.GetValue("technician_email_field").ToString()] = AppConfig.User.Email;

                    contextObj[technicianInfoFields.GetValue("info_page").ToString()] = infoPage;
                }

                CustomFormHelper.Context = JsonConvert.SerializeObject(contextObj);
            }

            if (!await CustomFormHelper.ShowCustomForm())
            {
                var page = new Pages.ReportFallback(Item);

                await NavigateTo(page, true);
                return;
            }

            // Handlers are attached each time a form is shown, and form completion and report
            // submission drive Finish and SubmitReport.
            CustomFormHelper.CurrentForm.OnFinish += OnWorkFlowFinish;
            CustomFormHelper.CurrentForm.OnReportSubmission += OnReportSubmission;

            // The macros let the form create follow-up appointments with this appointment's name
            // and ids.
            var triggerMacros = GetOnCompleteTriggerMacros();
            CustomFormHelper.CurrentForm.AddTriggerMacros(triggerMacros);

            NavigateToCustomForm(CustomFormHelper);
        }

        /// <summary>
        /// The appointment is cancelled only after the user answers Yes; after that the event is
        /// tracked and the page is popped.
        /// </summary>
        private async void DoCancel()
        {
            if (!await ShowAlert(AppResources.DialogTitleWarning, AppResources.ConfirmationAlert,
                AppResources.Yes,
                AppResources.No))
            {
                return;
            }

            await Item.Cancel();
            SegmentHelper.TrackEvent("Compromisso Cancelado");

            await PopNavigation(true);
        }

        private async void DoShowCompany()
        {
            var page = new Pages.Company(Item.Company);

            await NavigateTo(page, true);
        }

        private async void OnWorkFlowFinish(object sender, EventArgs e)
        {
            await Finish();
        }

        /// <summary>
        /// The report is submitted first, then the form's result data is saved as context, then the
        /// list page opens. Saved navigation info is cleared last, so a later appearing does not
        /// resume this form.
        /// </summary>
        private async void OnReportSubmission(object sender, EventArgs e)
        {
            var customForm = sender as global::CustomForms.XamarinForms.CustomForm;

            await SubmitReport();

            await CustomFormHelper.SaveContextData(customForm.GetResultData());
            await NavigateBackFromCustomForm(new Pages.Appointments());

            HomePage.IsGestureEnabled = true;

            if (Helpers.CustomForm.HasNavigationInfo())
            {
                Helpers.CustomForm.ClearNavigationInfo();
            }
        }

        /// <summary>
        /// End is called with two nulls and true. The sync client publishes at once, and location
        /// tracking for the visit stops.
        /// </summary>
        private async Task Finish()
        {
            await Item.End(null, null, true);
            SegmentHelper.TrackEvent("Compromisso Encerrado");

            MqttSyncClient.Instance.PublishNow();
            Services.Visit.EndLocation(Item.Visit);
        }

        /// <summary>
        /// Finishes the appointment and stops geofence monitoring for it before popping to the root
        /// and publishing the sync.
        /// </summary>
        private async Task SubmitReport()
        {
            await Item.Finish();
            await Geofence.Instance.StopMonitoring(Item);

            PopToRoot();

            SegmentHelper.TrackEvent("Relatório Enviado");
            MqttSyncClient.Instance.PublishNow();
        }

        /// <summary>
        /// With no address, or with a status other than "T", CanCheckIn becomes true without
        /// validation. Otherwise the validator's result is used. An exception is tracked and leaves
        /// CanCheckIn unchanged. The finally block clears IsValidating on every path, including the
        /// early return taken before IsValidating is set.
        /// </summary>
        private async Task ValidateCheckIn()
        {
            try
            {
                if (Item.Visit?.Address == null)
                {
                    CanCheckIn = true;
                    return;
                }
                
                IsValidating = true;
                
                if (Item.Status != "T")
                {
                    IsValidating = false;
                    CanCheckIn = true;
                    return;
                }

                await Validator.Validate();

                CanCheckIn = Validator.CanCheckIn;
                OnPropertyChanged(nameof(CanCheckIn));
            }
            catch (Exception e)
            {
                ExceptionTracker.Track(e);
            }
            finally
            {
                IsValidating = false;
            }
        }

        /// <summary>
        /// The modal receives this view model, so it can read the validator's state.
        /// </summary>
        private async void DoShowInconsistenciesModal()
        {
            var page = new Pages.CheckInInconsistenciesModal(this);

            await ShowPopup(page);
        }

        /// <summary>
        /// The cache file is named after the appointment Id; for example, Id 42 gives "42.pdf" in
        /// the cache directory. An existing file is reused without a new download, and a failed
        /// download shows an alert and opens nothing.
        /// </summary>
        private async void DoOpenAttachment()
        {
            var fileName = Path.Combine(FileSystem.CacheDirectory, $"{Item.Id}.pdf");

            if (!File.Exists(fileName))
            {
                try
                {
                    await DownloadAttachment(fileName);
                }
                catch (Exception)
                {
                    await ShowAlert(AppResources.Alert, AppResources.DownloadAttachmentError);
                    return;
                }
            }

            await Launcher.OpenAsync(new OpenFileRequest(AppResources.OpenAttachment,
                new ReadOnlyFile(fileName)));
        }

        /// <summary>
        /// A progress modal is shown while WebClient downloads the file. The TaskCompletionSource
        /// turns WebClient's completion event into an awaitable result.
        /// </summary>
        private async Task DownloadAttachment(string fileName)
        {
            var page = new Pages.ProgressBarModal(AppResources.DownloadingAttachment);

            page.BindingContext.ShowProgress = true;

            var completed = new TaskCompletionSource<bool>();

            using (var webClient = new WebClient())
            {
                webClient.DownloadProgressChanged += (sender, e) =>
                {
                    // ProgressPercentage runs from 0 to 100 and is scaled to 0..1 for the bar, so
                    // 45 becomes 0.45.
                    page.BindingContext.Progress = e.ProgressPercentage / 100.0;
                };

                webClient.DownloadFileCompleted += async (sender, e) =>
                {
                    await CloseModal();

                    // A failed or cancelled download leaves no file behind, so the next tap tries
                    // again.
                    if (e.Error != null || e.Cancelled)
                    {
                        File.Delete(fileName);
                        completed.SetException(e.Error ?? new OperationCanceledException());
                    }
                    else
                    {
                        completed.SetResult(true);
                    }
                };

                // The download starts before the modal is shown, so the completion handler's
                // CloseModal can run only after both exist.
                webClient.DownloadFileAsync(new Uri(Item.Visit.Attachment), fileName);

                await ShowModal(page);

                // Awaiting the completion keeps the client alive until the download ends, and
                // raises its error here.
                await completed.Task;
            }
        }

        /// <summary>
        /// Both macros use ids read with GetValueOrDefault, so a missing id becomes 0.
        /// Dictionary.Add throws if the two CustomFormKey values are equal.
        /// </summary>
        private Dictionary<string, IMacroCallHandler> GetOnCompleteTriggerMacros()
        {
            var macros = new Dictionary<string, IMacroCallHandler>();
            
            var createAppointmentMacroTrigger = new Helpers.CustomFormMacros.CreateAppointment(Name, Item.PersonId.GetValueOrDefault(), Item.CompanyId.GetValueOrDefault(), Item.Visit.AddressId.GetValueOrDefault(), Item.ContactId.GetValueOrDefault()); 
            var customFormMacroTrigger = new Helpers.CustomFormMacros.CreateCustomFormAppointment(Name, Item.PersonId.GetValueOrDefault(), Item.CompanyId.GetValueOrDefault(), Item.Visit.AddressId.GetValueOrDefault(), Item.ContactId.GetValueOrDefault());
            macros.Add(createAppointmentMacroTrigger.CustomFormKey, createAppointmentMacroTrigger);
            macros.Add(customFormMacroTrigger.CustomFormKey, customFormMacroTrigger);

            return macros;
        }
    }
}
