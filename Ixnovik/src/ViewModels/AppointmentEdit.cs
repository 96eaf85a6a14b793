/*
 * Backs the create and edit screen for an appointment. Most properties read and write straight
 * through to the wrapped Item, its Visit and its BeginningScheduling, and raise change
 * notifications so bound controls refresh. Each picker command pushes a selection page, and the
 * matching On...Selected callback assigns the chosen value and pops back. Choosing a company
 * clears the address and contact and reloads them in the background. Forms and the account's form
 * rules are reloaded each time the page appears, and those rules decide which forms are locked in
 * the form picker. DoSave validates, then saves the appointment, its scheduling and its visit in
 * that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixnovik.Databases.Models;
using Ixnovik.Events;
using Ixnovik.Localization;
using Ixnovik.Services;
using Ixnovik.Validations.Attributes;
using Required = Ixnovik.Validations.Attributes.Required;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Ixnovik.ViewModels {
    public class AppointmentEdit: BaseForm {
        /// <summary>
        /// Rules array that LoadForms reads from the account settings at "$.custom_forms.rules". It
        /// stays null until then, or when that path is missing or is not an array, and DoShowForms
        /// then treats it as empty.
        /// </summary>
        private JArray FormsRules;

        private string objective;

        public bool IsCreating {
            get {
                return this.Item.IsCreating;
            }
        }

        [Required("Objective")]
        public string Objective {
            get {
                return this.objective;
            }
            set {
                this.objective = value;
                OnPropertyChanged("Objective");
            }
        }

        private string briefing;

        public string Briefing {
            get {
                return this.briefing;
            }
            set {
                this.briefing = value;
                OnPropertyChanged("Briefing");
            }
        }

        /// <summary>
        /// Held only on the view model: the constructor sets the default duration, and DoSave turns
        /// it into the scheduling's End.
        /// </summary>
        private TimeSpan duration;

        [TimeOfDay("Duration")]
        public TimeSpan Duration {
            get {
                return this.duration;
            }
            set {
                this.duration = value;
                OnPropertyChanged("Duration");
            }
        }

        public Databases.Models.Appointment Item {
            get;
            set;
        }

        /// <summary>
        /// Read-only view of the start, so the Timestamp validation attribute can check it; Date
        /// and Time below edit the same value.
        /// </summary>
        [Timestamp("Scheduling")]
        public DateTime Scheduling {
            get {
                return this.Item.BeginningScheduling.Beginning;
            }
        }

        public DateTime Date {
            get {
                return this.Item.BeginningScheduling.Beginning.Date;
            }

            // Replaces only the calendar day and keeps the time of day, e.g. a start at 14:30
            // moved to another day still starts at 14:30.
            set {
                var time = this.Item.BeginningScheduling.Beginning.TimeOfDay;
                this.Item.BeginningScheduling.Beginning = value + time;
                OnPropertyChanged("Date");
            }
        }

        public TimeSpan Time {
            get {
                return this.Item.BeginningScheduling.Beginning.TimeOfDay;
            }

            // Replaces only the time of day on the same date, e.g. setting 09:15 on a start at
            // 14:30 gives 09:15 on that day.
            set {
                var date = this.Item.BeginningScheduling.Beginning.Date;
                this.Item.BeginningScheduling.Beginning = date + value;
                OnPropertyChanged("Time");
            }
        }

        [Required("Company")]
        public Databases.Models.Company Company {
            get {
                return this.Item.Company;
            }
            set {
                this.Item.Company = value;
                // Reads value.Id directly, so this setter expects a company. PrepareCompanyData
                // then clears and reloads the address and contact.
                this.Item.CompanyId = value.Id;
                OnPropertyChanged("Company");
                PrepareCompanyData();
            }
        }

        [Required("Address")]
        public Address Address {
            get {
                return this.Item.Visit.Address;
            }
            set {
                this.Item.Visit.Address = value;
                // The null-conditional keeps AddressId in step when the address is cleared, as
                // PrepareCompanyData does.
                this.Item.Visit.AddressId = value?.Id;
                OnPropertyChanged("Address");
            }
        }

        public Databases.Models.Contact Contact {
            get {
                return this.Item.Contact;
            }
            set {
                this.Item.Contact = value;
                this.Item.ContactId = value?.Id;
                OnPropertyChanged("Contact");
            }
        }

        [CustomFormRequired("Form")]
        public CustomForm Form {
            get {
                return this.Item.Visit.Form;
            }
            set {
                this.Item.Visit.Form = value;
                this.Item.Visit.FormId = value?.Id;
                // Derives the appointment type from the selected form's name through the current
                // account; clearing the form sets the type to an empty string.
                this.Item.AppointmentType =
                    value != null ? AppConfig.CurrentAccount.GetAppointmentType(this.Form.Name) : string.Empty;
                OnPropertyChanged("Form");
            }
        }

        public string AddressPlaceholder {
            get {
                // Chooses the hint shown when no address is picked: no company gives
                // SelectCompany, a null or empty address list gives NoAddressRegistered, and
                // anything else gives NoAddressSelected.
                if (Item.Company == null) return AppResources.SelectCompany;
                if (Item.Company.Addresses == null) return AppResources.NoAddressRegistered;
                if (Item.Company.Addresses.Count == 0) return AppResources.NoAddressRegistered;
                return AppResources.NoAddressSelected;
            }
        }

        public string ContactPlaceholder {
            get {
                // Same ladder as AddressPlaceholder, applied to the company's contacts.
                if (Item.Company == null) return AppResources.SelectCompany;
                if (Item.Company.Contacts == null) return AppResources.NoContactRegistered;
                if (Item.Company.Contacts.Count == 0) return AppResources.NoContactRegistered;
                return AppResources.NoContactSelected;
            }
        }

        public IEnumerable Durations => Databases.Models.Scheduling.GetDurations();

        private bool displayFormPicker;

        /// <summary>
        /// Set by LoadForms; it is true when at least one form exists.
        /// </summary>
        public bool DisplayFormPicker {
            get {
                return this.displayFormPicker;
            }
            private set {
                this.displayFormPicker = value;
                OnPropertyChanged("DisplayFormPicker");
            }
        }

        public List<CustomForm> Forms {
            get;
            private set;
        }

        public ICommand ShowCompanies {
            get;
            private set;
        }

        public ICommand ShowAddresses {
            get;
            private set;
        }

        public ICommand ShowContacts {
            get;
            private set;
        }

        public ICommand ShowForms {
            get;
            private set;
        }

        public ICommand Save {
            get;
            private set;
        }

        public AppointmentEdit(Databases.Models.Appointment appointment) {
            // Item is assigned before anything else because almost every property dereferences
            // Item.Visit or Item.BeginningScheduling.
            this.Item = appointment;

            // A missing Visit is created here, so Address, Form and Briefing have an object to
            // read and write.
            if (this.Item.Visit == null) {
                this.Item.Visit = new Databases.Models.Visit();
            }

            // A new appointment starts at now plus BEGINNING_OFFSET. An existing one gets a fresh
            // Scheduling appended, whose start is taken from the current beginning scheduling,
            // else from the visit's recorded start, else from now plus the offset.
            if (IsCreating) {
                this.Item.BeginningScheduling.Beginning = DateTime.Now + Databases.Models.Scheduling.BEGINNING_OFFSET;
            }
            else {
                this.Item.Schedulings.Add(new Databases.Models.Scheduling() {
                    Beginning = this.Item.BeginningScheduling?.Beginning ??
                                this.Item.Visit?.SchedulingStart ??
                                DateTime.Now + Databases.Models.Scheduling.BEGINNING_OFFSET
                });
            }

            this.Title = this.Item.Name ?? AppResources.NewAppointment;
            // Duration is not read from the appointment, so every edit starts from the default
            // duration.
            this.Duration = Databases.Models.Scheduling.GetDefaultDuration();
            this.Objective = this.Item.Name;
            this.Briefing = this.Item.Visit.Briefing;

            this.ShowCompanies = new Command(async () => await DoShowCompanies());
            this.ShowAddresses = new Command(async () => await DoShowAddreses());
            this.ShowContacts = new Command(async () => await DoShowContacts());
            this.ShowForms = new Command(async () => await DoShowForms());
            this.Save = new Command(async () => await DoSave());

            // Only an appointment that already has a company loads its addresses and contacts.
            // LoadAdditionalData is async void, so the constructor returns before they arrive, and
            // the later Address and Contact notifications refresh the bindings.
            if (this.Item.Company != null) {
                LoadAdditionalData();
            }
        }

        public AppointmentEdit(Databases.Models.Appointment appointment, Databases.Models.Company company) : this(appointment) {
            // Assigns the company on the model after the main constructor has run and bypasses the
            // Company setter. PrepareCompanyData does not run for it here, and neither does
            // LoadAdditionalData.
            this.Item.Company = company;
        }

        public override async Task OnPageAppearing() {
            // Forms and rules are reloaded every time the page appears, after the base class has
            // done its own appearing work.
            await base.OnPageAppearing();
            await LoadForms();
        }

        private async void LoadAdditionalData() {
            await this.Item.Company.GetAddresses();
            await this.Item.Company.GetContacts();
            OnPropertyChanged("Address");
            OnPropertyChanged("Contact");
        }

        private async Task LoadForms() {
            IEnumerable result = await CustomForm.GetAll();
            this.Forms = result.Cast<CustomForm>().ToList();
            DisplayFormPicker = Forms.Count() > 0;

            var settings = await AppConfig.GetCurrentAccount();
            // The account's Settings string is parsed as JSON, and only the custom_forms.rules
            // array is kept.
            var root = JsonConvert.DeserializeObject(settings.Settings) as JObject;
            this.FormsRules = root.SelectToken("$.custom_forms.rules") as JArray;
        }

        private async Task DoShowCompanies() {
            var page = new Pages.Companies(OnCompanySelected, true);
            await NavigateTo(page);
        }

        private async Task DoShowAddreses() {
            // The address and contact pickers list items from the chosen company, so these
            // commands do nothing until a company is set.
            if (Item.Company == null) return;
            var page = new Pages.Addresses(Item.Company, OnAddresSelected);
            await NavigateTo(page);
        }

        private async Task DoShowContacts() {
            if (Item.Company == null) return;
            var page = new Pages.Contacts(Item.Company, OnContactSelected);
            await NavigateTo(page);
        }

        private async Task DoShowForms() {
            if (Item.Company == null) return;
            // Loads the company's tag attributions before they are read, because the lock rules
            // match on tag values.
            await Item.Company.GetTagAttributions();

            var tags = Item.Company.TagAttributions.Select(tagAttribution => tagAttribution.Tag.Value).ToList();
            var lockedForms = new HashSet<string>();
            // Each rule whose tag the company carries adds its exclude_forms names to the locked
            // set. E.g. with tags [a], and rules {tag a, exclude_forms [X, Y]} and {tag b,
            // exclude_forms [Z]}, only X and Y are locked. The HashSet drops names repeated across
            // rules.
            foreach (JObject rule in FormsRules ?? new JArray()) {
                var ruleTag = rule.SelectToken("$.tag").ToString();
                if (!tags.Contains(ruleTag)) continue;
                var excludeForms = rule.SelectToken("$.exclude_forms") as JArray;
                lockedForms.UnionWith(excludeForms.ToObject<List<string>>());
            }

            var page = new Pages.CustomForms(OnFormSelected, lockedForms);
            await NavigateTo(page);
        }

        private async Task OnCompanySelected(object sender, ItemSelectedArgs args) {
            var company = args.ItemSelected as Databases.Models.Company;
            this.Company = company;
            // Form is cleared after every company change, so the user picks again; the set of
            // locked forms depends on the new company's tags.
            this.Form = null;
            await PopNavigation();
        }

        /// <summary>
        /// Runs as async void from the Company setter, so the setter returns at the first await.
        /// Address and Contact are cleared first. The first loaded address is then preselected, or
        /// null when there is none, while the contact is left empty for the user to choose.
        /// </summary>
        private async void PrepareCompanyData() {
            Address = null;
            Contact = null;

            await this.Company.GetAddresses();
            OnPropertyChanged("AddressPlaceholder");
            Address = this.Company.Addresses?.FirstOrDefault();

            await this.Company.GetContacts();
            OnPropertyChanged("ContactPlaceholder");
        }

        private async Task OnAddresSelected(object sender, ItemSelectedArgs args) {
            var address = args.ItemSelected as Address;
            Address = address;
            await PopNavigation();
        }

        private async Task OnContactSelected(object sender, ItemSelectedArgs args) {
            var contact = args.ItemSelected as Databases.Models.Contact;
            this.Contact = contact;
            await PopNavigation();
        }

        private async Task OnFormSelected(object sender, ItemSelectedArgs args) {
            var form = args.ItemSelected as CustomForm;
            this.Form = form;
            await PopNavigation();
        }

        private async Task DoSave() {
            // The validation attributes on the properties set HasErrors, and nothing is saved when
            // any check fails.
            Validate();

            if (HasErrors) {
                return;
            }

            Item.Person = AppConfig.User;
            Item.Name = Objective.Trim();

            if (IsCreating) {
                Item.CreatedBy = AppConfig.User;
            }

            // Tracks an analytics event whose name differs for a created appointment and a
            // rescheduled one.
            Helpers.SegmentHelper.TrackEvent(Item.IsCreating ? "Compromisso Criado" : "Compromisso Reagendado");

            // The appointment is saved first, then the scheduling and the visit, and each is
            // linked back to Item before its own save.
            await Item.Save();

            var scheduling = Item.BeginningScheduling;
            scheduling.Appointment = Item;
            // End is the start plus the chosen Duration, e.g. 10:00 with a 45-minute duration ends
            // at 10:45; the visit then copies both bounds.
            scheduling.End = scheduling.Beginning + Duration;
            scheduling.Scheduler = AppConfig.User;
            await scheduling.Save();

            Item.Visit.Appointment = Item;
            Item.Visit.Briefing = Briefing;
            Item.Visit.SchedulingStart = scheduling.Beginning;
            Item.Visit.SchedulingEnd = scheduling.End;
            await Item.Visit.Save();

            // An appointment that came from a suggestion syncs that suggestion after its own
            // saves.
            if (Item.OriginSuggestion != null) {
                await Item.OriginSuggestion.Sync();
            }

            // Geofence monitoring starts only for an appointment that has an address and whose
            // start falls on today's date.
            if (Item.Visit.Address != null) {
                bool isStartDay = scheduling.Beginning.Date == DateTime.Now.Date;
                if (isStartDay) {
                    await Geofence.Instance.StartMonitoring(Item);
                }
            }

            Helpers.Bugfender.Debug("Appointment",
                $"Appointment saved\n" +
                $"Appointment Id -> {Item.Id}\n" +
                $"Scheduling Id -> {scheduling.Id}\n" +
                $"Visit Id -> {Item.Visit?.Id}");

            // Returns to the previous page only after every save step above has completed.
            await PopNavigation();
        }

        /// <summary>
        /// Makes Form optional while Forms holds zero or one entry, in which case the check passes;
        /// otherwise the ordinary required check applies. It reads Forms as LoadForms filled it.
        /// </summary>
        private class CustomFormRequired: Required
        {
            public CustomFormRequired([System.Runtime.CompilerServices.CallerMemberName] string fieldName = "") : base(AppResources.ValidateRequired, fieldName) { }

            public override bool IsValid(object form, object value)
            {
                if (((AppointmentEdit)form).Forms.Count() <= 1)
                    return true;
                return base.IsValid(form, value);
            }
        }

        /// <summary>
        /// Carries the contact-specific message ValidateCsatContactRequired and returns the same
        /// result as the base required check.
        /// </summary>
        private class ContactRequired : Required
        {
            public ContactRequired([System.Runtime.CompilerServices.CallerMemberName] string fieldName = "") : base(AppResources.ValidateCsatContactRequired, fieldName) { }

            public override bool IsValid(object form, object value)
            {
                if (!base.IsValid(form, value))
                {
                    return false;
                }

                return true;
            }
        }
    }
}
