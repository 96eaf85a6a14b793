/*
 * Drives the app through Home's menu sections (suggestions, refused reports, the activity feed, a
 * company's page and the map) with scripted taps and typing on the shared fixture. It then checks
 * each result either on the rendered screen or on the server. Every wait goes through
 * AppFixture.Until, whose text argument labels what is awaited. Server checks read the device's
 * download journal, a newline-separated list of JSON records, and keep the last record of a model
 * that passes a predicate. All classes in the App collection share one fixture, so a test starts
 * from whatever screen the previous one left unless it navigates first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Newtonsoft.Json.Linq;
using PhoneStandIn;
using Xamarin.Forms;

namespace Ixnovik.Tests
{
    /// <summary>Suggestions, refused reports, the activity feed and the map, from Home's menu.</summary>
    [Collection("App")]
    public class FeedTests
    {
        /// <summary>
        /// The running app under test; xUnit hands the same collection fixture to every class in
        /// the App collection.
        /// </summary>
        readonly AppFixture app;
        public FeedTests(AppFixture app) => this.app = app;

        /// <summary>
        /// The failure label is built once, when Shows is called, so it carries the screen as it
        /// was when the wait began, not when it gave up.
        /// </summary>
        Task Shows(string text) => AppFixture.Until(() => app.Screen.Render().Contains(text), text + " on the screen:\n" + app.Screen.Render());

        /// <summary>The server's record (from the device's journal: the records changed since its download) once it matches.</summary>
        static Task<JObject> OnServer(string model, Func<JObject, bool> match) => AppFixture.Until(async () =>
        {
            // A fresh client for each attempt, disposed when that attempt ends.
            using var http = new HttpClient();
            // The journal is fetched again on every attempt, so records that reach the server
            // later are still picked up; the device id names the download the journal is counted
            // from.
            var journal = await http.GetStringAsync("https://portal.worksite.example/mobile/download/journal/?username="
                + AppConfig.ApiUsername + "&key=" + AppConfig.ApiKey + "&client_id=" + AppConfig.DeviceId);
            // Blank lines are dropped before parsing. LastOrDefault takes the newest matching
            // line, so a record written twice is judged by its latest state. A null result means
            // nothing matches yet.
            return journal.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(JObject.Parse)
                .LastOrDefault(r => (string)r["model"] == model && match(r));
        }, model + " on the server");

        /// <summary>The seed's two open suggestions for Livraria Norte: one refused, the other accepted at 16:30.</summary>
        [Fact]
        public async Task SuggestionsAreRefusedAndAccepted()
        {
            await app.Menu("Suggestions");
            await Shows("Livraria Norte");
            await app.Do("tap Livraria Norte");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Suggestion, "the suggestion's popup");
            // The item is read from the popup's binding context before refusing, so the two
            // suggestions can later be told apart by their server ids.
            var refused = ((Pages.Suggestion)app.Screen.TopPage).BindingContext.Item;
            await app.Do("tap Refuse");

            await AppFixture.Until(() => app.Screen.TopPage is Pages.Suggestions, "the list again");
            // The same row label is tapped again and must now open the other suggestion; the
            // NotEqual check below confirms it is a different record.
            await app.Do("tap Livraria Norte");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Suggestion, "the other suggestion's popup");
            var accepted = ((Pages.Suggestion)app.Screen.TopPage).BindingContext.Item;
            // This time must reappear as the time of day of the scheduling's beginning on the
            // server.
            await app.Do("type Time = 16:30");
            await app.Do("tap Accept");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Suggestions, "the list again");

            Assert.NotEqual(refused.GlobalId, accepted.GlobalId);
            await OnServer("suggestions.suggestion", r => (int)r["pk"] == refused.GlobalId && r["fields"]["refusal_date"].Type == JTokenType.Date);
            await OnServer("suggestions.suggestion", r => (int)r["pk"] == accepted.GlobalId && r["fields"]["acceptance_date"].Type == JTokenType.Date);
            // The appointment is found through origin_suggestion, and its pk ties the visit and
            // scheduling checks to it. The int? casts turn a missing or null link into null, so
            // such records are skipped instead of throwing.
            var appointment = await OnServer("calendr.appointment", r => (int?)r["fields"]["origin_suggestion"] == accepted.GlobalId);
            await OnServer("calendr.visit", r => (int?)r["fields"]["appointment"] == (int)appointment["pk"] && (int?)r["fields"]["address"] == 24);
            // Only the time of day is compared, so the date the suggestion carried does not
            // matter.
            await OnServer("calendr.scheduling", r => (int?)r["fields"]["appointment"] == (int)appointment["pk"]
                && ((DateTime)r["fields"]["beginning"]).TimeOfDay == new TimeSpan(16, 30, 0));
        }

        /// <summary>The seed's report that the back office refused: opened with its answers, corrected and sent again.</summary>
        [Fact]
        public async Task RefusedReportIsCorrectedAndResent()
        {
            await app.Menu("Refused");
            await Shows("Stock check | Oficina Rapida");
            await Shows("Reason: The summary says too little");
            await app.Do("tap Stock check");
            await Shows("[Summary: ok]");
            await app.Do("type Summary = Counted the spare parts, two boxes short");
            await app.Do("tap Próximo");
            await app.Do("tap Send visit report");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Refused, "the refused reports again");
            // The page alone is not enough: the list must also drop the report once it has been
            // sent.
            await AppFixture.Until(() => !app.Screen.Render().Contains("Stock check"), "the report gone from the list");

            // A Date token means the reviewed time parsed as a date, not null or plain text.
            var report = await OnServer("calendr.appointmentformdata", r => (int)r["pk"] == 171 && (string)r["fields"]["status"] == "V");
            Assert.Equal(JTokenType.Date, report["fields"]["reviewed_time"].Type);
            await OnServer("customforms.customformdata", r => (int)r["pk"] == 161
                && (string)r["fields"]["data"]["p1"]["summary"] == "Counted the spare parts, two boxes short");
        }

        /// <summary>The feed from the menu, a page of 15 and more on scrolling to its end; a company's feed from its page.</summary>
        [Fact]
        public async Task FeedPagesAndCompanyFeed()
        {
            await app.Menu("Activities");
            var feed = await AppFixture.Until(() => app.Screen.TopPage as Pages.Feed, "the feed");
            // Only feed cells are counted. The read runs on the UI thread, where the collection is
            // bound, and .Result blocks the test until it returns.
            int Rows() => UiThread.Run(() => feed.BindingContext.Items.OfType<Cells.Feed>().Count()).Result;
            await AppFixture.Until(() => Rows() == 15, "the feed's first page");
            await app.Do("scroll");
            await AppFixture.Until(() => Rows() > 15, "the feed's next page");

            Databases.Models.Company company;
            // The company is read from the device database and its page is pushed directly, not
            // reached through a menu.
            using (var connection = IxnovikDatabase.GetAsyncConnection())
                company = await connection.Table<Databases.Models.Company>().Where(c => c.GlobalId == 11).FirstAsync();
            // Assumes Home is the main page and its Detail a NavigationPage; otherwise the casts
            // throw.
            await UiThread.Run(() => ((NavigationPage)((Pages.Home)app.Screen.App.MainPage).Detail).PushAsync(new Pages.Company(company)));
            await Shows("Bakery, two shops downtown");
            await app.Do("tap Activities");
            await Shows("Bruno Costa tagged Padaria Central as VIP");
            // A company's feed must leave out other companies' activity, checked by a name that
            // appears only there.
            Assert.DoesNotContain("Mercado Azul", app.Screen.Render());
        }

        /// <summary>The map: a pin for each pending appointment whose address is located; a pin opens the phone's maps.</summary>
        [Fact]
        public async Task MapShowsAppointmentPins()
        {
            await app.EnsureHome();
            var expected = new List<string>();
            // The expected pins come from the same data as the map. GetDetails loads each
            // appointment's location before it is read.
            foreach (Databases.Models.Appointment appointment in await Databases.Models.Appointment.Pending())
            {
                await appointment.GetDetails();
                if (appointment.Location?.Latitude != null) expected.Add(appointment.ToString());
            }
            // Keeps the pin loop from passing with nothing to check.
            Assert.NotEmpty(expected);

            await app.Menu("Map");
            // Each rendered pin reads "(pin <label> at ...", so the label must equal the
            // appointment's ToString.
            foreach (var label in expected) await Shows("(pin " + label + " at ");
            // Only notes added after this count are searched, so an earlier maps note cannot
            // satisfy the check.
            var notes = Phone.Notes.Count;
            await app.Do("tap " + expected[0]);
            Assert.Contains(Phone.Notes.Skip(notes), n => n.Contains("[maps] open") && n.Contains(expected[0]));
        }
    }
}
