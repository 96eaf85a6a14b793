/*
 * Drives the shared app through its pages as a user would, then checks the stored rows and their
 * sync with the server. Every test creates what it needs under a unique objective, so lookups by
 * name are not confused by rows from earlier tests. The three tests that check in first end any
 * visit left in progress. Waits are polls: Until retries a probe until it gives a non-default
 * value, Synced waits for the server's GlobalId, and Synchronized waits until the outgoing queue
 * holds nothing of the record.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using SyncQueueManager = Ixnovik.Services.SyncQueueManager;
using Phone = PhoneStandIn.Phone;
using Appointment = Ixnovik.Databases.Models.Appointment;

namespace Ixnovik.Tests
{
    /// <summary>Appointments, check-in, the visit report and breaks, from Home through the app's pages.</summary>
    [Collection("App")]
    public class AppointmentTests
    {
        /// <summary>
        /// The fixture is shared by the whole collection, so the screen and data carry over from
        /// test to test.
        /// </summary>
        readonly AppFixture app;
        public AppointmentTests(AppFixture app) => this.app = app;

        /// <summary>
        /// Appends six hex characters of a new GUID, e.g. "Visit 3fa91c".
        /// </summary>
        static string Unique(string text) => text + " " + Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>
        /// The failure text renders the screen when Shows is called, not when the wait times out.
        /// </summary>
        Task Shows(string text) => AppFixture.Until(() => app.Screen.Render().Contains(text), text + " on the screen:\n" + app.Screen.Render());

        /// <summary>The stored row that matches, or null.</summary>
        static async Task<T> Find<T>(System.Linq.Expressions.Expression<Func<T, bool>> match) where T : IDbModel, new()
        {
            // Db.Get throws InvalidOperationException when no row matches. Returning default turns
            // that into a probe Until can retry.
            try { return await Db.Get(match); }
            catch (InvalidOperationException) { return default; }
        }

        /// <summary>
        /// Reads the row again on each poll and returns once the server's GlobalId has been stored.
        /// </summary>
        static Task<int?> Synced(BaseModel model) =>
            AppFixture.Until(async () => { await model.RefreshFromDb(); return model.GlobalId; }, model.GetType().Name + " synced");

        /// <summary>Waits until nothing of the record waits in the outgoing queue, then reads it back.</summary>
        static async Task Synchronized(BaseModel model)
        {
            // The record is read back only after its queue entries are gone, so later assertions
            // see the stored state.
            await AppFixture.Until(async () => !await SyncQueueManager.Instance.IsAwaiting(model), model.GetType().Name + " synced");
            await model.RefreshFromDb();
        }

        /// <summary>
        /// Home's "+": a new appointment on <paramref name="day"/> (tomorrow if null: today's appointments at the address
        /// where the phone is start by themselves, through their geofence) at the company's address, saved.
        /// </summary>
        async Task<Appointment> Create(string company, string address, bool form, DateTime? day = null, string time = null, string contact = null)
        {
            // The unique objective is the key the saved appointment is found by afterwards.
            var objective = Unique("Visit");
            await app.EnsureHome();
            await app.Do("tap +");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.AppointmentEdit, "the new appointment's page");
            await app.Do("type Objective = " + objective);
            // Dates are typed as yyyy-MM-dd; with no day given, tomorrow is used.
            await app.Do($"type Date = {day ?? DateTime.Today.AddDays(1):yyyy-MM-dd}");
            if (time != null) await app.Do("type Time = " + time);
            await app.Do("tap Select a company");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Companies, "the company picker");
            await Shows(company);
            await app.Do("tap " + company);
            var edit = (ViewModels.AppointmentEdit)app.Screen.TopPage.BindingContext;
            // Choosing the company fills a first address, and the address picker is opened only
            // after that value is set.
            await AppFixture.Until(() => edit.Address, "the company's first address");
            await app.Do("tap Select an address");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Addresses, "the address picker");
            await Shows(address);
            await app.Do("tap " + address);
            if (contact != null)
            {
                await app.Do("tap Select a contact");
                await AppFixture.Until(() => app.Screen.TopPage is Pages.Contacts, "the contact picker");
                await Shows(contact);
                await app.Do("tap " + contact);
            }
            if (form)
            {
                await app.Do("tap Select a form");
                await AppFixture.Until(() => app.Screen.TopPage is Pages.CustomForms, "the form picker");
                await Shows("visit-report");
                await app.Do("tap visit-report");
            }
            await app.Do("tap Save");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Appointments, "the appointments after saving");
            // GetDetails loads the schedulings and visit that the tests then read from the
            // returned row.
            var appointment = await Db.Get<Appointment>(a => a.Name == objective);
            await appointment.GetDetails();
            return appointment;
        }

        /// <summary>Opens the appointment from the list and waits for its check-in validation.</summary>
        async Task<ViewModels.Appointment> Open(Appointment appointment)
        {
            await app.EnsureHome();
            var list = (ViewModels.Appointments)app.Screen.TopPage.BindingContext;
            await AppFixture.Until(() => !list.IsLoading, "the list loaded");
            // The filter is switched off so the appointment shows in the list whatever its status.
            await app.Do("type Pending only = off");
            await Shows(appointment.Name);
            await app.Do("tap " + appointment.Name);
            Pages.Appointment page;
            // The cast gives null until the appointment's page is on top, which Until treats as
            // not yet. A timeout is rethrown with the screen attached.
            try { page = await AppFixture.Until(() => app.Screen.TopPage as Pages.Appointment, "the appointment's page"); }
            catch (TimeoutException) { throw new TimeoutException("no appointment's page:\n" + app.Screen.Render()); }
            var model = (ViewModels.Appointment)page.BindingContext;
            // Callers read CanCheckIn and the check-in texts only after validation has finished.
            await AppFixture.Until(() => !model.IsValidating, "the check-in validation");
            return model;
        }

        /// <summary>Another test's visit in progress would block check-in: it is ended and reported.</summary>
        async Task EndVisitInProgress()
        {
            // EnsureHome runs first, so the app is signed in and showing Home before the current
            // appointment is read.
            await app.EnsureHome();
            var current = await Appointment.GetCurrentAppointment();
            if (current == null) return;
            await current.GetDetails();
            // The visit is ended first and then finished.
            await current.End();
            await current.Finish();
        }

        /// <summary>
        /// Posts the JSON as a CHANGE_ACCOUNT_SETTINGS command to the test user's devices through
        /// the server's admin route.
        /// </summary>
        static async Task ChangeAccount(string json)
        {
            using var http = new HttpClient();
            (await http.PostAsync("http://127.0.0.1:8180/admin/send/CHANGE_ACCOUNT_SETTINGS/ana", new StringContent(json))).EnsureSuccessStatusCode();
        }

        /// <summary>Add with the pickers; the appointment, its scheduling and visit get the server's ids; the list shows
        /// it under its day once "Pending only" is off.</summary>
        [Fact]
        public async Task CreatedAppointmentSyncsAndIsListedOnItsDay()
        {
            var day = DateTime.Today.AddDays(3);
            var appointment = await Create("Oficina Rapida", "Workshop", true, day, "10:30");

            var (scheduling, visit) = (appointment.BeginningScheduling, appointment.Visit);
            Assert.NotNull(await Synced(appointment));
            Assert.NotNull(await Synced(scheduling));
            Assert.NotNull(await Synced(visit));
            // Three days ahead at 10:30, so the beginning is that day plus 10.5 hours.
            Assert.Equal(day.AddHours(10.5), scheduling.Beginning);
            Assert.NotNull(visit.FormId);

            // The appointment stays hidden until "Pending only" is turned off.
            Assert.DoesNotContain(appointment.Name, app.Screen.Render());
            var list = (ViewModels.Appointments)app.Screen.TopPage.BindingContext;
            await AppFixture.Until(() => !list.IsLoading, "the list loaded");
            await app.Do("type Pending only = off");
            await Shows(appointment.Name);
            var row = app.Screen.Render().Split('\n').First(l => l.Contains(appointment.Name));
            // A row starts with the day of the month and the short weekday, e.g. "  - 14 | Thu |"
            // for a Thursday the 14th.
            Assert.StartsWith($"  - {day:dd} | {day:ddd} |", row);
            // The filter is turned back on, because the next test sees the same screen.
            await app.Do("type Pending only = on");
        }

        /// <summary>Edit on an appointment: its contact is there, and the new date and time are a new scheduling that syncs.</summary>
        [Fact]
        public async Task RescheduleAddsASchedulingThatSyncs()
        {
            var appointment = await Create("Mercado Azul", "Store", false, DateTime.Today.AddDays(2), "09:00", "Eva Santos");
            await Open(appointment);
            await app.Do("tap Edit");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.AppointmentEdit, "the edit page");
            // The edit page renders the chosen contact's name followed by "]".
            Assert.Contains(": Eva Santos]", app.Screen.Render());
            var day = DateTime.Today.AddDays(4);
            await app.Do($"type Date = {day:yyyy-MM-dd}");
            await app.Do("type Time = 14:00");
            await app.Do("tap Save");
            // The new time shows as a one-hour slot.
            await Shows("14:00 to 15:00");

            await appointment.GetDetails();
            var scheduling = appointment.BeginningScheduling;
            // Rescheduling adds a scheduling instead of changing one. That gives two in all, and
            // BeginningScheduling is the new one, four days ahead at 14:00.
            Assert.Equal((2, day.AddHours(14)), (appointment.Schedulings.Count, scheduling.Beginning));
            Assert.NotNull(await Synced(scheduling));
        }

        /// <summary>A seed appointment of tomorrow: its schedule, briefing, address pin and attachment, which downloads
        /// (the progress as a fraction) and opens in the phone's launcher, or fails with an alert.</summary>
        [Fact]
        public async Task AttachmentDownloadsAndOpens()
        {
            await app.EnsureHome();
            // A seed appointment, looked up by its server GlobalId.
            var appointment = await Db.Get<Appointment>(a => a.GlobalId == 83);
            await Open(appointment);
            foreach (var text in new[] { "09:30 to 10:30", "Introduce the catalogue.", "(pin Store at 41.148, -8.6058)" })
                Assert.Contains(text, app.Screen.Render());

            double progress = 0;
            // Each modal pushed during the tap gets a handler that keeps the highest Progress
            // seen. That maximum must stay within 0 to 1.
            void Watch(object sender, Xamarin.Forms.ModalPushedEventArgs e) =>
                ((ViewModels.ProgressBarModal)e.Modal.BindingContext).PropertyChanged += (s, a) => progress = Math.Max(progress, ((ViewModels.ProgressBarModal)s).Progress);
            app.Screen.App.ModalPushed += Watch;
            try
            {
                await app.Do("tap catalogue-mercado.txt");
                // The launcher's opens are recorded as phone notes, and the file is named after
                // the local appointment Id.
                await AppFixture.Until(() => Phone.Notes.Any(n => n.Contains($"open file") && n.Contains($"{appointment.Id}.pdf")), "the launcher");
            }
            finally
            {
                // Unhooked in finally, so modals pushed later are not watched.
                app.Screen.App.ModalPushed -= Watch;
            }
            Assert.InRange(progress, 0, 1);

            // a download that fails: an alert, and no file opened or kept for the next tap
            var cached = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, $"{appointment.Id}.pdf");
            // Deleting the cached file forces the next tap to download again.
            File.Delete(cached);
            int opened = Phone.Notes.Count(n => n.Contains("open file"));
            var visit = ((ViewModels.Appointment)app.Screen.TopPage.BindingContext).Item.Visit;
            // Pointing the attachment at a missing path makes the download fail.
            visit.Attachment = visit.Attachment.Replace("/media/", "/media/gone/");
            await app.Do("tap catalogue-mercado.txt");
            await AppFixture.Until(() => app.AlertOpen, "the download's error");
            // The failed download must leave no cached file and add no open.
            Assert.False(File.Exists(cached));
            Assert.Equal(opened, Phone.Notes.Count(n => n.Contains("open file")));
            // Closes the error alert.
            await app.Do("back");
        }

        /// <summary>
        /// Check-in is refused outside working hours when the account blocks it, away from the address until the problems
        /// popup's "Check in here" is confirmed (closing the popup keeps that), and while another visit is in progress;
        /// at the address it starts the visit and opens the form.
        /// </summary>
        [Fact]
        public async Task CheckInFollowsTheRules()
        {
            await EndVisitInProgress();
            var far = await Create("Oficina Rapida", "Workshop", false);
            var near = await Create("Padaria Central", "Main shop", true);

            var model = await Open(near);
            // The account blocks check-ins outside working hours until the finally block clears
            // the setting, even when an assertion fails.
            await ChangeAccount("{\"block_checks_outside_working_hours\": true}");
            try
            {
                await AppFixture.Until(() => AppConfig.CurrentAccount.BlockChecksOutsideWorkingHours, "the account's change");
                await app.Do("tap Check in");
                // Inside working hours no refusal is expected, so this branch is skipped and the
                // first tap may already have opened the form.
                if (!await AccountWorkingDay.IsInWorkingHour())
                {
                    await Shows("Check-in is not allowed outside working hours.");
                    await app.Do("tap OK");
                    await near.RefreshFromDb();
                    Assert.Equal("T", near.Status);
                }
            }
            finally
            {
                await ChangeAccount("{\"block_checks_outside_working_hours\": false}");
            }
            await AppFixture.Until(() => !AppConfig.CurrentAccount.BlockChecksOutsideWorkingHours, "the account's change back");
            // Taps again only if the earlier tap did not already open the form.
            if (!(app.Screen.TopPage is CustomForms.XamarinForms.FormPage)) await app.Do("tap Check in");
            await AppFixture.Until(() => app.Screen.TopPage is CustomForms.XamarinForms.FormPage, "the visit report form");
            await near.RefreshFromDb();
            // Starting the visit changes the stored status from T to P.
            Assert.Equal("P", near.Status);

            model = await Open(far);
            // Away from the address, the page does not render "(Check in)".
            Assert.DoesNotContain("(Check in)", app.Screen.Render());
            await app.Do("tap Check-in problems");
            await Shows("m away from the address.");
            await app.Do("tap Check in here");
            await Shows("You are far from the address. Check in anyway?");
            await app.Do("tap OK");
            await app.Do("tap Close");
            // Closing the popup keeps the same page and model, and the override still allows
            // check-in.
            Assert.Same(model, app.Screen.TopPage.BindingContext);
            Assert.True(model.CanCheckIn);
            await app.Do("tap Check in");
            // The near appointment's visit is still in progress, so this check-in is refused and
            // the far status stays T.
            await Shows("Another appointment is in progress.");
            await app.Do("tap OK");
            await far.RefreshFromDb();
            Assert.Equal("T", far.Status);
            // Ends the near visit, so later tests can check in.
            await EndVisitInProgress();
        }

        /// <summary>The appointment's form: answers, a photo (a camera trip that loses the app's screen) and a signature,
        /// finish and submit; the report's form data syncs (its local copy goes once paired) with the answers given before
        /// the camera, and the follow-up macro makes an appointment.</summary>
        [Fact]
        public async Task ReportWithFormIsSubmittedAndSynced()
        {
            await EndVisitInProgress();
            var appointment = await Create("Padaria Central", "Main shop", true);
            await Open(appointment);
            await app.Do("tap Check in");
            await Shows("Customer mood");
            // Five days ahead at 09:15, which is 9.25 hours after midnight.
            var followUp = DateTime.Today.AddDays(5).AddHours(9.25);
            foreach (var command in new[] { "type Outcome = Order placed", "type Summary = Oven ordered", "type Units ordered = 2",
                "type Schedule a follow-up = on", "tap Próximo", $"type When = {followUp:yyyy-MM-dd}", "type When time = 09:15", "tap Próximo" })
                await app.Do(command);
            await Shows("Shop front");
            // The camera trip with Android's "Don't keep activities": the app is made again and reopens the form where
            // it was, with its answers and the picture.
            var before = app.Screen.App;
            // With activities not kept, the camera trip destroys the screen and a new App is made.
            // The wait is for that new instance showing the picture.
            Phone.DontKeepActivities = true;
            try
            {
                await app.Do("tap Tirar foto");
                await AppFixture.Until(() => app.Screen.App != before && app.Screen.Render().Contains("[picture]"), "the form again with the picture");
            }
            finally
            {
                // Reset in finally, so later tests keep their activities.
                Phone.DontKeepActivities = false;
            }
            // Goes back two pages to check that an answer typed before the camera trip survived
            // the new App, then forward again.
            foreach (var command in new[] { "tap Anterior", "tap Anterior" }) await app.Do(command);
            await Shows("[Summary: Oven ordered]");
            foreach (var command in new[] { "tap Próximo", "tap Próximo" }) await app.Do(command);
            await Shows("[picture]");
            await app.Do("tap Sign");
            await app.Do("tap End meeting");
            // End meeting moves the stored status to R.
            await AppFixture.Until(async () => { await appointment.RefreshFromDb(); return appointment.Status == "R"; }, "the meeting's end");
            await app.Do("tap Send visit report");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Appointments, "the appointments after the report");

            // The report's form data is found by the local appointment Id and must be P before it
            // syncs.
            var report = await AppFixture.Until(() => Find<AppointmentFormData>(f => f.AppointmentId == appointment.Id), "the report's form data");
            Assert.Equal("P", report.Status);
            Assert.NotNull(await Synced(report));
            // Once the report has synced, its paired CustomFormData row is removed, so a lookup by
            // its id returns null.
            await AppFixture.Until(async () => await Db.Get<CustomFormData>(report.FormDataId) == null, "the paired form data dropped");
            await Synchronized(appointment);
            // Once the queue is empty, the appointment must be D.
            Assert.Equal("D", appointment.Status);

            // The follow-up made by the macro has the same name but another local Id.
            var next = await AppFixture.Until(() => Find<Appointment>(a => a.Name == appointment.Name && a.Id != appointment.Id), "the follow-up");
            await next.GetDetails();
            Assert.Equal(followUp, next.BeginningScheduling.Beginning);
            Assert.NotNull(await Synced(next));
        }

        /// <summary>No form: the plain report ends the visit, takes a rating and a note, and sends them.</summary>
        [Fact]
        public async Task FallbackReportEndsRatesAndNotes()
        {
            await EndVisitInProgress();
            var appointment = await Create("Padaria Central", "Main shop", false);
            await Open(appointment);
            await app.Do("tap Check in");
            // The appointment has no form, so check-in opens the plain report page.
            await AppFixture.Until(() => app.Screen.TopPage is Pages.ReportFallback, "the plain report");
            await app.Do("tap End meeting");
            await Shows("Visit ended.");
            await app.Do("type rating = 4");
            await app.Do("type Note = Delivered on time");
            await app.Do("tap Send visit report");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Appointments, "the appointments after the report");

            var visit = appointment.Visit;
            await Synchronized(appointment);
            Assert.Equal("D", appointment.Status);
            await Synchronized(visit);
            // The rating and end time are on the visit once it has synchronized.
            Assert.Equal(4, visit.Rating);
            Assert.NotNull(visit.EndTime);
            var note = await AppFixture.Until(() => Find<Note>(n => n.AppointmentId == appointment.Id), "the note");
            Assert.Equal("Delivered on time", note.Value);
            // The note is a row of its own, found by appointment Id, and it syncs on its own.
            Assert.NotNull(await Synced(note));
        }

        [Fact]
        public async Task CancelledAppointmentLeavesTheList()
        {
            // Scheduled for today, unlike the other created appointments, which default to a later
            // day.
            var appointment = await Create("Mercado Azul", "Store", false, DateTime.Today);
            await Open(appointment);
            await app.Do("tap Cancel");
            await Shows("Are you sure?");
            await app.Do("tap Yes");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Appointments, "the appointments after cancelling");
            await Synchronized(appointment);
            // Cancelling stores C, and the list then drops the appointment.
            Assert.Equal("C", appointment.Status);
            await AppFixture.Until(() => !app.Screen.Render().Contains(appointment.Name), "the list without it");
        }

        /// <summary>The break button: a 30-minute break starts, then ends early with an explanation.</summary>
        [Fact]
        public async Task BreakStartsAndEndsEarly()
        {
            await app.EnsureHome();
            await app.Do("tap Take a break");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.UserBreak.BreakStart, "the break's start");
            // The duration is typed as hh:mm:ss.
            await app.Do("type Duration = 00:30:00");
            await app.Do("tap Start break");
            await Shows("(On a break)");
            var current = await UserBreakInfo.CurrentBreak();
            // The stored end minus the start must be exactly the chosen 30 minutes.
            Assert.Equal(TimeSpan.FromMinutes(30), current.EndTime.Value - current.StartTime);

            // The button now reads "On a break", and tapping it opens the page that ends the
            // break.
            await app.Do("tap On a break");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.UserBreak.BreakStop, "the break's end");
            await app.Do("type Explanation = Customer called");
            await app.Do("tap End break");
            await Shows("(Take a break)");
            // Ending early clears the current break. The stored row keeps Interrupted and the
            // explanation once synced.
            Assert.Null(await UserBreakInfo.CurrentBreak());
            await Synchronized(current);
            Assert.NotNull(current.GlobalId);
            Assert.True(current.Interrupted);
            Assert.Equal("Customer called", current.Explanation);
        }
    }
}
