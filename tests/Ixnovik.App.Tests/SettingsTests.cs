/*
 * Exercises settings, the sync queue, support, server-sent commands, background work driven by
 * time and position, and achievements, using the running app and a local server. Commands reach
 * the device through Admin, which posts JSON to the server's admin route. Send addresses a command
 * to one user's devices, and SaveElsewhere uses MODEL_SAVE to create a server record and returns
 * its pk. Effects are then read from the screen, AppConfig and RemoteConfig, the local database
 * and its outgoing queue, the phone's notes and its logcat file. Tests that change shared state
 * (the sync client, DependencyService, the position variable, the server clock, account settings)
 * restore it in finally blocks, because the App collection shares one fixture.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Helpers;
using Ixnovik.Services;
using Ixnovik.Sync;
using Newtonsoft.Json.Linq;
using Phone = PhoneStandIn.Phone;
using Xamarin.Forms;

namespace Ixnovik.Tests
{
    /// <summary>Settings, the sync queue, support, the server's commands, background work and achievements.</summary>
    [Collection("App")]
    public class SettingsTests
    {
        /// <summary>
        /// The shared app fixture, handed to this class by the App collection.
        /// </summary>
        readonly AppFixture app;
        public SettingsTests(AppFixture app) => this.app = app;

        /// <summary>
        /// Eight hex digits of a new GUID keep names from clashing with records of earlier runs on
        /// the same server.
        /// </summary>
        static string Unique(string what) => what + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>The server stand-in's admin route (README "The servers"): a command to ana's devices, or another admin path.</summary>
        static async Task<JObject> Admin(string path, object body = null)
        {
            using var http = new HttpClient();
            // A null body still posts {}, so the route always receives a JSON object. Otherwise
            // the anonymous object is serialized with its property names as written, e.g. new {
            // keepalive_long_period = 61 } becomes {"keepalive_long_period": 61}.
            var response = await http.PostAsync("http://127.0.0.1:8180/admin/" + path, new StringContent(body == null ? "{}" : JObject.FromObject(body).ToString()));
            // A non-success status throws here, so the test fails at the command instead of at a
            // later timeout.
            response.EnsureSuccessStatusCode();
            var text = await response.Content.ReadAsStringAsync();
            // A reply that is not a JSON object yields null, so SaveElsewhere, which indexes the
            // result, needs a route that answers with one.
            return text.StartsWith("{") ? JObject.Parse(text) : null;
        }

        /// <summary>
        /// Builds the admin path send/&lt;command&gt;/ followed by the fixed user segment.
        /// </summary>
        static Task<JObject> Send(string command, object body = null) => Admin($"send/{command}/ana", body);

        /// <summary>A record saved elsewhere (the back office): the server stores it and sends it to the account's devices.</summary>
        static async Task<int> SaveElsewhere(string model, object fields) =>
            (int)(await Send("MODEL_SAVE", new { model, fields }))["payload"]["pk"];

        static string Logcat()
        {
            // FileShare.ReadWrite lets the file be read while the app keeps appending to it; every
            // call reads the whole log again.
            using var reader = new StreamReader(new FileStream(Path.Combine(Phone.DataDir, "logcat.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Queue rows are matched by the type's class name and the local id, the same pair the app
        /// stores for an outgoing message.
        /// </summary>
        static async Task<OutgoingQueue[]> Queued<T>(int id) =>
            (await OutgoingQueue.All()).Cast<OutgoingQueue>().Where(q => q.ObjectClassName == typeof(T).Name && q.ObjectId == id).ToArray();

        static async Task<Company> LocalCompany()
        {
            var name = Unique("Local");
            var company = new Company { BrandName = name, OfficialName = name + " Lda", CreatedBy = AppConfig.User };
            // sync: false keeps the company on the device only, so each command test decides how
            // the server comes to hear of it.
            await company.Save(sync: false);
            return company;
        }

        /// <summary>Settings: the connection, the fingerprint opt-in, reconnect, e-mail support and the diagnostics upload (or not).</summary>
        [Fact]
        public async Task SettingsShowTheConnectionAndRunTheirTools()
        {
            await app.EnsureHome();
            await app.Menu("Settings");
            // A section's label and its value render on consecutive lines, with the value indented
            // by two spaces.
            await AppFixture.Until(() => app.Screen.Render().Contains("Server connection\n  Connected"), "the connection status");

            await app.Do("type Sign in with fingerprint = on");
            Assert.True(AppConfig.LoginWithFingerprint);
            // Switched off again so later tests start with the opt-in off.
            await app.Do("type Sign in with fingerprint = off");
            await app.Do("tap Reconnect");
            // Counting the matching notes before the tap lets the assertion demand exactly one new
            // one, whatever earlier tests left.
            int mails = Phone.Notes.Count(n => n.Contains("mailto:support@helpdesk.example"));
            await app.Do("tap E-mail support");
            Assert.Equal(mails + 1, Phone.Notes.Count(n => n.Contains("mailto:support@helpdesk.example")));

            // declined: nothing is sent and nothing is reported
            await app.Do("tap Send diagnostics");
            // Declining must close the question and leave Settings in front, with no alert.
            await app.Do("tap No");
            Assert.False(app.AlertOpen);
            Assert.True(app.Screen.TopPage is Pages.Settings);

            await app.Do("tap Send diagnostics");
            await app.Do("tap Yes");
            await AppFixture.Until(() => app.Screen.Render().Contains("Diagnostics sent"), "the upload's answer");
            // The progress line stays on screen at 100 % next to the answer.
            Assert.Contains("Sending diagnostics - 100 %", app.Screen.Render());
            await app.Do("tap OK");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Settings, "Settings after the upload");
        }

        /// <summary>Reload data backs the database up to the server, then downloads everything again.</summary>
        [Fact]
        public async Task ReloadDataBacksUpThenDownloadsAgain()
        {
            await app.EnsureHome();
            await app.Menu("Settings");
            await app.Do("tap Reload data");
            await app.Do("tap Yes");
            var model = (ViewModels.LoadData)(await AppFixture.Until(() => app.Screen.TopPage as Pages.LoadData, "the download page")).BindingContext;
            bool backedUp = false;
            // The flag is OR-ed on every property change, so once the backup message has been
            // seen, later messages cannot clear it.
            model.PropertyChanged += (_, e) => backedUp |= model.Message == "Backup complete.";
            // The location notice has to be dismissed before the end of the download can be
            // awaited.
            await AppFixture.Until(() => app.Screen.Render().Contains("Location access"), "the location notice");
            await app.Do("tap OK");

            await AppFixture.Until(() => model.Progress >= 1 && !model.IsSyncing, "the end of the download");
            Assert.True(backedUp);
            // Returns to Home so the next test starts there.
            await app.EnsureHome();
        }

        /// <summary>Sign out asks first, then wipes the device and shows the sign-in page.</summary>
        [Fact]
        public async Task SignOutFromSettings()
        {
            await app.EnsureHome();
            await app.Menu("Settings");
            await app.Do("tap Sign out");
            await app.Do("tap Yes");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Login && !AppConfig.IsLoggedIn, "the sign-in page");
        }

        /// <summary>
        /// Offline, a saved record waits in the sync queue and the server keeps a message for the device: the page counts
        /// both, and deleting the queued message drops it.
        /// </summary>
        [Fact]
        public async Task SyncQueueCountsAndDeletesAQueuedMessage()
        {
            await app.EnsureHome();
            // The sync client is stopped so the saved company stays queued. The finally block
            // restarts it in the background even if an assertion fails, because the fixture is
            // shared.
            MqttSyncClient.Instance.Stop();
            try
            {
                await AppFixture.Until(() => !MqttSyncClient.Instance.IsRunning, "the sync to stop");
                var company = new Company { BrandName = Unique("Queued"), OfficialName = "Queued Lda", CreatedBy = AppConfig.User };
                await company.Save();
                // SAVE_ERROR gives the server a message to hold for this offline device, which the
                // page counts as incoming.
                await Send("SAVE_ERROR");

                await app.Menu("Sync queue");
                // The view model is taken right away; its counts fill in afterwards, hence the
                // wait.
                var model = (ViewModels.SyncQueue)app.Screen.TopPage.BindingContext;
                await AppFixture.Until(() => model.IncomingMessagesCount > 0, "the server's count");
                // Single throws if the company has no row or more than one.
                var cell = model.Items.Single(c => c.Item.ObjectClassName == nameof(Company) && c.Item.ObjectId == company.Id);
                Assert.Contains($"Pending outgoing messages\n  {model.Count}\n  Pending incoming messages\n  {model.IncomingMessagesCount}", app.Screen.Render());

                // The delete runs through the row's command, just as its button would run it.
                cell.Delete.Execute(null);
                await AppFixture.Until(async () => (await Queued<Company>(company.Id)).Length == 0, "the message to go");
                // Both the database row and the visible row must be gone.
                await AppFixture.Until(() => !model.Items.Contains(cell), "the row to go");
            }
            finally
            {
                MqttSyncClient.Instance.RunOnBackground();
            }
        }

        /// <summary>Support in the menu opens the support chat for the signed-in user.</summary>
        [Fact]
        public async Task SupportOpensTheMessenger()
        {
            await app.EnsureHome();
            // Earlier openings are counted first, so only a new one ends the wait. Matching ":"
            // plus the id stops an id such as 112 from matching 12.
            int opened = Phone.Notes.Count(n => n.Contains("[intercom] messenger opened for user") && n.EndsWith(":" + AppConfig.GlobalUserId));
            await app.Menu("Support");
            await AppFixture.Until(() => Phone.Notes.Count(n => n.Contains("[intercom] messenger opened for user") && n.EndsWith(":" + AppConfig.GlobalUserId)) > opened, "the messenger");
        }

        /// <summary>CHANGE_SETTINGS and CHANGE_ACCOUNT_SETTINGS change what the app reads.</summary>
        [Fact]
        public async Task ServerChangesTheSettings()
        {
            await app.EnsureHome();
            await Send("CHANGE_SETTINGS", new { keepalive_long_period = 61 });
            await AppFixture.Until(() => RemoteConfig.KeepAliveLongPeriod == 61, "the remote setting");
            // Puts the setting back to 60 right away; the other clients of the shared fixture read
            // it too.
            await Send("CHANGE_SETTINGS", new { keepalive_long_period = 60 });

            var name = Unique("Acme");
            await Send("CHANGE_ACCOUNT_SETTINGS", new { account_name = name });
            await AppFixture.Until(() => AppConfig.CurrentAccount.AccountName == name, "the account's new name");
            await Send("CHANGE_ACCOUNT_SETTINGS", new { account_name = "Acme Field Sales" });
            // Waits for the restored name, so later tests see the account as before.
            await AppFixture.Until(() => AppConfig.CurrentAccount.AccountName == "Acme Field Sales", "the account's name back");
        }

        /// <summary>
        /// The server's commands on records and the queue: COUPLE_DPK pairs a local record, MODEL_RESYNC sends it again,
        /// OUTGOING_MESSAGE_EDIT edits and unqueues a queued message; REQUEST_DEVICE_INFO, REQUEST_DATABASE and SAVE_ERROR.
        /// </summary>
        [Fact]
        public async Task ServerCommandsOnRecordsAndTheQueue()
        {
            await app.EnsureHome();
            var paired = await LocalCompany();
            // Next(90000) gives 0 to 89999, so ids fall between 900000 and 989999 and runs rarely
            // pair two records to one server id.
            var globalId = 900000 + new Random().Next(90000);
            // COUPLE_DPK names the server model, the server id and the device's local id; the wait
            // expects that id to become the company's GlobalId.
            await Send("COUPLE_DPK", new { model = "crm.company", global_id = globalId, internal_id = paired.Id });
            await AppFixture.Until(async () => (await Db.Get<Company>(paired.Id)).GlobalId == globalId, "the paired id");

            var resent = await LocalCompany();
            // MODEL_RESYNC names the local pk; the company only counts as resent once it holds a
            // server id.
            await Send("MODEL_RESYNC", new { model = "crm.company", pk = resent.Id });
            await AppFixture.Until(async () => (await Db.Get<Company>(resent.Id)).GlobalId > 0, "the resent company's server id");

            // An update of a record the server has not paired yet waits in the queue.
            var held = await LocalCompany();
            await held.Sync();
            // Sync must leave exactly one outgoing row for the unpaired company.
            var row = Assert.Single(await Queued<Company>(held.Id));
            // The edit finds the row by its transaction uuid and replaces the object state. The
            // wait compares the stored JSON text exactly, so key order and spacing matter.
            await Send("OUTGOING_MESSAGE_EDIT", new { action = "edit", transaction_uuid = row.TransactionUuid, object_state = new { brand_name = "Edited" } });
            await AppFixture.Until(async () => (await Queued<Company>(held.Id)).FirstOrDefault()?.ObjectState == "{\"brand_name\":\"Edited\"}", "the edited message");
            // The unqueue finds the row by its local queue id instead.
            await Send("OUTGOING_MESSAGE_EDIT", new { action = "unqueue", internal_id = row.Id });
            await AppFixture.Until(async () => (await Queued<Company>(held.Id)).Length == 0, "the unqueued message");

            // Cleared first, so the wait sees only the sending caused by this command.
            AppConfig.DeviceInfoUpdated = false;
            await Send("REQUEST_DEVICE_INFO");
            await AppFixture.Until(() => AppConfig.DeviceInfoUpdated, "the device info to be sent again");

            var error = Unique("Error");
            // Splitting gives one piece more than the number of occurrences. For example, 3 pieces
            // before and 4 after means one new upload.
            int uploads = Logcat().Split("upload complete").Length;
            await Send("SAVE_ERROR", new { error });
            // Both commands are sent before either wait, and each effect is then looked for in the
            // log on its own.
            await Send("REQUEST_DATABASE");
            await AppFixture.Until(() => Logcat().Contains("Error reported by server: " + error), "the server's error");
            await AppFixture.Until(() => Logcat().Split("upload complete").Length > uploads, "the database upload");
        }

        /// <summary>Downstream order: common records come first, also on this device's topic; the rest after.</summary>
        [Fact]
        public void CommonRecordsOnTheDeviceTopicComeFirst()
        {
            // Runs without the app: the prioritizer is given only a topic and a message body.
            var prioritizer = new ReceivingMessagesPrioritizer();
            // The topic has the device form, so the checks below show that the device topic keeps
            // common records ahead: common.account ranks 1 and crm.company ranks 9.
            int Priority(string message) => prioritizer.Prioritize(new StriderMqtt.PublishReceivedEventArgs("5/control/devices/d1", null, false), message);
            Assert.Equal(1, Priority("{\"model\": \"common.account\"}"));
            Assert.Equal(9, Priority("{\"model\": \"crm.company\"}"));
        }

        /// <summary>RELOAD_DATABASE tells the user, then downloads again; REMOTE_LOGOUT signs the device out.</summary>
        [Fact]
        public async Task ServerReloadsAndSignsOut()
        {
            await app.EnsureHome();
            await Send("RELOAD_DATABASE", new { title = "Reload test" });
            // The title sent with the command renders as the alert's header.
            await AppFixture.Until(() => app.Screen.Render().Contains("+-- Reload test"), "the reload alert");
            await app.Do("tap OK");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.LoadData, "the download page");
            // Waits out the download and returns to Home, so the logout starts from there.
            await app.EnsureHome();

            await Send("REMOTE_LOGOUT");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Login && !AppConfig.IsLoggedIn, "the sign-in page");
        }

        /// <summary>A company saved elsewhere arrives and shows in the company picker; so do its opportunity and proposal.</summary>
        [Fact]
        public async Task RecordSavedElsewhereArrivesAndShows()
        {
            await app.EnsureHome();
            var name = Unique("Back office");
            // The fields follow the server model's columns; created_at uses the sortable "s"
            // format, e.g. 2020-01-02T03:04:05.
            await SaveElsewhere("crm.company", new { account = 5, brand_name = name, official_name = name + " Lda", description = "", website = "",
                created_at = DateTime.Now.ToString("s"), created_by = 4, is_active = true });

            // The record has to reach the device before the picker can list it.
            await AppFixture.Until(async () => (await Company.GetAllActive()).Cast<Company>().Any(c => c.BrandName == name), "the company");
            // The + button opens the new-appointment form, whose company picker must show the new
            // company.
            await app.Do("tap +");
            await app.Do("tap Select a company");
            await AppFixture.Until(() => app.Screen.Render().Contains("- " + name), "the company in the picker");
            await app.EnsureHome();

            // an opportunity ana opened, with no invites, counts its open proposal for her
            var company = (await Company.GetAllActive()).Cast<Company>().Single(c => c.BrandName == name);
            // The opportunity needs the company's server id, known only once the company has
            // arrived. The proposal links to the opportunity by the pk that SaveElsewhere
            // returned.
            var opportunity = await SaveElsewhere("crm.opportunity", new { account = 5, name = "Shelves", description = "", company = company.GlobalId,
                open_by = 3, status = "O", is_active = true, created_at = DateTime.Now.ToString("s") });
            await SaveElsewhere("crm.proposal", new { account = 5, opportunity, open_by = 3, status = "O", value = 100, created_at = DateTime.Now.ToString("s") });
            await AppFixture.Until(async () => await company.OpenProposalsCount(AppConfig.User) == 1, "the open proposal");
        }

        /// <summary>The periodic job (started by the app through Shiny) sends the keepalive with the device's data.</summary>
        [Fact]
        public async Task PeriodicJobSendsTheKeepAlive()
        {
            await app.EnsureHome();
            // One connection serves the whole test; the first count is the baseline that a new
            // keepalive row must exceed.
            using var conn = IxnovikDatabase.GetAsyncConnection();
            int before = await conn.Table<KeepAliveInfo>().CountAsync();

            await PeriodicJob.ScheduleJob();

            await AppFixture.Until(async () => await conn.Table<KeepAliveInfo>().CountAsync() > before, "a keepalive");
            // The last row read is taken as the new keepalive.
            var info = (await conn.Table<KeepAliveInfo>().ToListAsync()).Last();
            // Battery, position and user must all be filled in.
            Assert.True(info.BatteryLevel > 0 && info.Latitude != null && info.GlobalUserId == AppConfig.GlobalUserId);
            // No queue row left for the keepalive means it was sent.
            await AppFixture.Until(async () => (await Queued<KeepAliveInfo>(info.Id)).Length == 0, "the keepalive to be sent");
        }

        /// <summary>
        /// Registered as IProcess so that a quit increments a static count instead of ending the
        /// test process.
        /// </summary>
        class QuitRecorder : IProcess
        {
            public static int Quits;
            public void Terminate() => Quits++;
        }

        /// <summary>With the server's clock half an hour off, the app says the device clock is wrong and quits.</summary>
        [Fact]
        public async Task WrongClockAlertsAndQuits()
        {
            await app.EnsureHome();
            // Registered before the clock changes, so the Quit tap reaches it. The finally puts
            // back the platform's process type and sets the server clock offset to zero.
            DependencyService.Register<IProcess, QuitRecorder>();
            try
            {
                // The clock/30 route shifts the server's clock; pause and resume then lead to the
                // clock check the alert depends on.
                await Admin("clock/30");
                await app.Do("pause");
                await app.Do("resume");
                await AppFixture.Until(() => app.Screen.Render().Contains("The device clock is wrong"), "the clock alert");
                await app.Do("tap Quit");
                await AppFixture.Until(() => QuitRecorder.Quits > 0, "the app to quit");
            }
            finally
            {
                await Admin("clock/0");
                DependencyService.Register<IProcess, Droid.Process>();
            }
        }

        /// <summary>Arriving near the address of an appointment made for now starts its visit (the geofence).</summary>
        [Fact]
        public async Task ArrivingNearTodaysAppointmentStartsTheVisit()
        {
            await app.EnsureHome();
            // The position variable is saved, so the finally block can put it back for later
            // tests.
            var home = Environment.GetEnvironmentVariable("IXNOVIK_POSITION");
            var name = Unique("Geofence");
            // One minute from now, so the appointment counts as made for the present.
            var when = DateTime.Now.AddMinutes(1);
            Appointment made = null;
            try
            {
                // Starts away from the store, so arriving there only happens on the later move.
                Environment.SetEnvironmentVariable("IXNOVIK_POSITION", "40.0,-8.0");
                await app.Do("tap +");
                await app.Do("type Objective = " + name);
                await app.Do("type Date = " + when.ToString("yyyy-MM-dd"));
                await app.Do("type Time = " + when.ToString("HH:mm"));
                await app.Do("tap Select a company");
                await app.Do("tap Mercado Azul");
                await app.Do("tap Select a form");
                await app.Do("tap visit-report");
                await app.Do("tap Save");
                made = await AppFixture.Until(async () => (await Appointment.Pending()).Cast<Appointment>().FirstOrDefault(a => a.Name == name), "the appointment");
                // The new appointment is pending with status T; the visit starting turns it to P.
                Assert.Equal("T", made.Status);

                Environment.SetEnvironmentVariable("IXNOVIK_POSITION", "41.1481,-8.6058");   // Mercado Azul's store
                await AppFixture.Until(async () => (await Db.Get<Appointment>(made.Id)).Status == "P", "the visit to start");
                await AppFixture.Until(() => Phone.Notes.Any(n => n.StartsWith("Notification:") && n.Contains(name)), "the notification");
            }
            finally
            {
                // The cleanup reloads the appointment, loads its details and cancels it, so it
                // leaves the pending list that the map test reads.
                Environment.SetEnvironmentVariable("IXNOVIK_POSITION", home);
                if (made != null)
                {
                    made = await Db.Get<Appointment>(made.Id);
                    await made.GetDetails();
                    await made.Cancel();
                }
            }
        }

        /// <summary>Coming near an account address (an office) starts a user-in-office event; leaving ends and sends it.</summary>
        [Fact]
        public async Task OfficeArrivalAndLeaveAreRecorded()
        {
            await app.EnsureHome();
            var home = Environment.GetEnvironmentVariable("IXNOVIK_POSITION");
            var name = Unique("Office");
            // NextDouble returns a value in [0, 1), so the latitude lies in [39, 40).
            double lat = 39 + new Random().NextDouble();   // away from the offices of earlier runs
            // Invariant formatting keeps a dot as decimal separator in any culture; lat 39.5 with
            // dlat 0.0001 gives about "39.5001,-8.4250".
            string At(double dlat) => FormattableString.Invariant($"{lat + dlat},-8.4250");
            int address = await SaveElsewhere("crm.address", new { account = 5, company = (int?)null, name, street_name = "Rua Larga", number = "1",
                city = "Coimbra", state = "Coimbra", country = "PT", zip_code = "3000-001", complement = "", vat_identification = "" });
            // The WKT point puts longitude first and latitude second.
            await SaveElsewhere("geolocation.location", new { address, point = FormattableString.Invariant($"SRID=4326;POINT (-8.4250 {lat})") });
            var office = await AppFixture.Until(async () => (await Address.GetAccountAddresses()).Cast<Address>().FirstOrDefault(a => a.Name == name), "the office");
            // Waits for the location separately; the address can arrive before its location does.
            await AppFixture.Until(async () => (await Db.GetWithChildren<Address>(office.Id)).MainLocation != null, "the office's location");
            try
            {
                // 0.0001 degrees of latitude lies next to the office; 0.01 degrees, about 1.1 km,
                // is away from it.
                Environment.SetEnvironmentVariable("IXNOVIK_POSITION", At(0.0001));
                // RunOnce runs one keepalive pass, which reads the new position.
                KeepAlive.Instance.RunOnce();
                // GetLastEvent throws InvalidOperationException while no event exists yet; that
                // case maps to null so the wait goes on.
                var visit = await AppFixture.Until(async () => { try { return await UserInOfficeEvent.GetLastEvent(); } catch (InvalidOperationException) { return null; } }, "the office event");
                Assert.Equal(office.Id, visit.AddressId);

                Environment.SetEnvironmentVariable("IXNOVIK_POSITION", At(0.01));
                KeepAlive.Instance.RunOnce();
                await AppFixture.Until(async () => (await Db.Get<UserInOfficeEvent>(visit.Id)).EndTime != null, "the event's end");
                await AppFixture.Until(async () => (await Queued<UserInOfficeEvent>(visit.Id)).Length == 0, "the event to be sent");
            }
            finally
            {
                Environment.SetEnvironmentVariable("IXNOVIK_POSITION", home);
            }
        }

        /// <summary>
        /// With achievements on, the loader (after the download) follows the user's work: creating a company unlocks an
        /// achievement whose rule now holds, which is saved, sent to the server and notified.
        /// </summary>
        [Fact]
        public async Task CreatingACompanyUnlocksAnAchievement()
        {
            await app.EnsureHome();
            var title = Unique("Achievement");
            // The predicate ["gte", "@value", 1] holds once the company creation count reaches 1.
            await SaveElsewhere("gamification.achievement", new { account = 5, aggregation_code = "company_creation_count", title,
                message = "A company created", badge = "", predicate = "[\"gte\", \"@value\", 1]", points = 1 });
            await Send("CHANGE_ACCOUNT_SETTINGS", new { achievements_enabled = true });
            try
            {
                await AppFixture.Until(() => AppConfig.CurrentAccount.AchievementsEnabled, "achievements on");
                await app.Menu("Settings");
                // A reload makes the download run again with achievements on, so the loader starts
                // after it.
                await app.Do("tap Reload data");
                await app.Do("tap Yes");
                await AppFixture.Until(() => app.Screen.TopPage is Pages.LoadData, "the download page");
                await app.EnsureHome();

                // Single throws unless exactly one locked achievement has this title.
                var achievement = (await Achievement.GetLocked(AppConfig.User)).Cast<Achievement>().Single(a => a.Title == title);
                var name = Unique("Achiever");
                await new Company { BrandName = name, OfficialName = name + " Lda", CreatedBy = AppConfig.User }.Save();

                using var conn = IxnovikDatabase.GetAsyncConnection();
                // A GlobalId above 0 means the server has acknowledged the unlocked achievement.
                await AppFixture.Until(async () => (await conn.Table<UnlockedAchievement>().Where(u => u.AchievementId == achievement.Id).FirstOrDefaultAsync())?.GlobalId > 0,
                    "the unlocked achievement's server id");
                await AppFixture.Until(() => Phone.Notes.Any(n => n.StartsWith("Notification:") && n.Contains(title)), "the notification");
            }
            finally
            {
                // Achievements are switched off even on failure, so other tests run without them.
                await Send("CHANGE_ACCOUNT_SETTINGS", new { achievements_enabled = false });
            }
        }
    }
}
