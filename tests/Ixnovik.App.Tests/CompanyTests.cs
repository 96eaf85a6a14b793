/*
 * End-to-end tests that drive the running app through a shared AppFixture, sending text commands
 * ("tap X", "type Field = value") and polling the rendered screen with Until. They then read rows
 * with Db.Get and wait for each saved record to get its server id. Names get a random suffix so
 * that repeated runs against the same database don't match older rows. Helper flows start from
 * EnsureHome, then open a new appointment's form and pick a company, and OpenCompany builds on
 * that to reach a company's page.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;

namespace Ixnovik.Tests
{
    /// <summary>Companies, contacts, addresses and calls, from Home through the app's pages.</summary>
    [Collection("App")]
    public class CompanyTests
    {
        /// <summary>
        /// Supplied by xUnit for the "App" collection. Every test class in that collection shares
        /// this one fixture and its screen, and they do not run in parallel.
        /// </summary>
        readonly AppFixture app;
        public CompanyTests(AppFixture app) => this.app = app;

        /// <summary>
        /// Six hex characters taken from a GUID's "N" form, for example "Visit 3f9a1c".
        /// </summary>
        static string Unique(string text) => text + " " + Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>
        /// Uses as, so it gives null while the top page is bound to a different view model. This is
        /// why later waits use ?..
        /// </summary>
        T Model<T>() where T : class => app.Screen.TopPage.BindingContext as T;

        /// <summary>
        /// Polls the rendered screen until the text appears. On timeout the message includes the
        /// whole render.
        /// </summary>
        Task Shows(string text) => AppFixture.Until(() => app.Screen.Render().Contains(text), text + " on the screen:\n" + app.Screen.Render());

        /// <summary>Home's "+" and the company picker: a new appointment's form for the company.</summary>
        async Task NewAppointment(string company)
        {
            // Every flow starts from Home so that "+" opens the appointment form.
            await app.EnsureHome();
            await app.Do("tap +");
            await app.Do("tap Select a company");
            // Waits for the company to be listed before tapping it, because the picker's list may
            // still be loading.
            await Shows(company);
            await app.Do("tap " + company);
        }

        /// <summary>A new appointment for the company, saved, opened from the list, and its Show company.</summary>
        async Task OpenCompany(string company)
        {
            // A unique objective lets the later tap hit this appointment's row and not one saved
            // by an earlier run.
            var objective = Unique("Visit");
            await NewAppointment(company);
            await app.Do("type Objective = " + objective);
            await app.Do("tap Save");
            // The list has to be the top page before the new row can be searched for.
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Appointments, "the appointments after saving");
            await Shows(objective);
            await app.Do("tap " + objective);
            // Tapping the company's name on the opened appointment leads to the company page.
            await app.Do("tap " + company);
            await AppFixture.Until(() => app.Screen.TopPage is Pages.CompanyDetail, "the company page");
        }

        /// <summary>The server's id, paired into the stored row when the server echoes the record (the refresh drops the
        /// model's loaded children).</summary>
        static Task<int?> Synced(BaseModel model) =>
            AppFixture.Until(async () => { await model.RefreshFromDb(); return model.GlobalId; }, model.GetType().Name + " synced");

        [Fact]
        public async Task CompanyPageShowsDetailAndContacts()
        {
            await OpenCompany("Mercado Azul");

            // The company's category, e-mail, phone, tag and address line, each awaited in turn.
            foreach (var text in new[] { "Grocery store", "compras@mercadoazul.example", "+351 213 456 789", "VIP", "Store | Rua de Santa Catarina, 300" })
                await Shows(text);
            await app.Do("tap Contacts");
            await Shows("Eva Santos | Buyer");

            // another company saved while the page is hidden leaves it on its own company
            await (await Db.Get<Company>(c => c.BrandName == "Padaria Central")).Save(sync: false);
            // Lets the UI-thread work queued by the save finish before the page is checked.
            await PhoneStandIn.UiThread.WhenIdle();
            await app.Do("tap Mercado Azul");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.CompanyDetail, "the company's tab again");
            // The page's model must still hold the company it was opened for, not the one just
            // saved.
            Assert.Equal("Mercado Azul", Model<ViewModels.Company>().Item.BrandName);

            // and a contact's page stays on its contact when another one is saved
            await app.Do("tap Contacts");
            await app.Do("tap Eva Santos | Buyer");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Contact, "the contact page");
            await (await Db.Get<Contact>(c => c.Name == "Diogo Alves")).Save(sync: false);
            await PhoneStandIn.UiThread.WhenIdle();
            // Saving another contact leaves the open contact page bound to its own contact.
            Assert.Equal("Eva Santos", Model<ViewModels.Contact>().Item.Name);
        }

        [Fact]
        public async Task PickersSearchAndSelect()
        {
            await app.EnsureHome();
            await app.Do("tap +");
            await app.Do("tap Select a company");
            await Shows("Mercado Azul");
            await app.Do("type Search = rapi");
            // The filter is debounced, so the test waits for the non-matching company to vanish
            // before tapping.
            await AppFixture.Until(() => !app.Screen.Render().Contains("Mercado Azul"), "the search's debounced filter");
            await app.Do("tap Oficina Rapida");
            await app.Do("tap Select an address");
            await app.Do("tap Workshop");
            await app.Do("tap Select a contact");
            await app.Do("tap Diogo Alves");
            await app.Do("tap Select a form");
            await app.Do("tap visit-report");

            var edit = Model<ViewModels.AppointmentEdit>();
            // One tuple assert compares all four selections at once.
            Assert.Equal(("Oficina Rapida", "Workshop", "Diogo Alves", "visit-report"), (edit.Company.BrandName, edit.Address.Name, edit.Contact.Name, edit.Form.Name));

            await app.Do("tap Select an address");
            await app.Do("tap +");
            var address = Model<ViewModels.AddressAdd>().AddressCell;
            // Until returns the default country once it is set. Tapping its name opens the country
            // list.
            await app.Do("tap " + (await AppFixture.Until(() => address.Country, "the default country")).Name);
            await app.Do("type Search = portu");
            await AppFixture.Until(() => !app.Screen.Render().Contains("Brazil"), "the country search");
            await app.Do("tap Portugal");
            // The address stores the country as its code.
            Assert.Equal("PT", address.Item.Country);
        }

        [Fact]
        public async Task CompanyCapturedFromThePicker()
        {
            var name = Unique("Loja");
            await app.EnsureHome();
            await app.Do("tap +");
            await app.Do("tap Select a company");
            await app.Do("tap +");
            foreach (var line in new[] { "Name = " + name, "Phone = +351 210 000 111", "E-mail = loja@example.com" })
                await app.Do("type " + line);
            await app.Do("tap Add address");
            foreach (var line in new[] { "Address name = HQ", "Street = Rua do Ouro", "Number = 10", "City = Lisboa" })
                await app.Do("type " + line);
            await app.Do("tap VIP");
            await app.Do("tap Save");

            // Waits until the appointment form is on top and shows the new company.
            await AppFixture.Until(() => Model<ViewModels.AppointmentEdit>()?.Company?.BrandName == name, "the new company in the appointment");
            var company = await Db.Get<Company>(c => c.BrandName == name);
            // Loads the phone, e-mail, addresses and tag links together before they are read
            // below.
            await Task.WhenAll(company.GetPhones(), company.GetEmails(), company.GetAddresses(), company.GetTagAttributions());
            Assert.Equal(("+351 210 000 111", "loja@example.com", "Rua do Ouro", "VIP"),
                (company.Phone.PhoneNumber, company.Email.EmailAddress, company.Addresses.Single().StreetName, company.TagAttributions.Single().Tag.Value));
            // Every record created by the form, children included, must get a server id.
            foreach (BaseModel model in new BaseModel[] { company, company.Phone, company.Email, company.Addresses[0], company.TagAttributions[0] })
                await Synced(model);
        }

        [Fact]
        public async Task ContactAddedFromTheContactsList()
        {
            var name = Unique("Rui");
            await NewAppointment("Oficina Rapida");
            await app.Do("tap Select a contact");
            await app.Do("tap +");
            foreach (var line in new[] { "Name = " + name, "Job description = Mechanic", "Phone = +351 910 111 222", "E-mail = rui@example.com" })
                await app.Do("type " + line);
            await app.Do("tap Save");

            await Shows(name + " | Mechanic");
            var contact = await Db.Get<Contact>(c => c.Name == name);
            await Task.WhenAll(contact.GetPhones(), contact.GetEmails());
            Assert.Equal(("+351 910 111 222", "rui@example.com"), (contact.Phone.PhoneNumber, contact.Email.EmailAddress));
            foreach (BaseModel model in new BaseModel[] { contact, contact.Phone, contact.Email })
                await Synced(model);
        }

        [Fact]
        public async Task AddressFilledByGps()
        {
            var name = Unique("Depot");
            // Path.Combine throws if the IXNOVIK_DATA_DIR variable is unset. The file written here
            // lists two places for the location lookup.
            var places = Path.Combine(Environment.GetEnvironmentVariable("IXNOVIK_DATA_DIR"), "places.json");
            File.WriteAllText(places, @"[
                {""Location"":{""Latitude"":38.7105,""Longitude"":-9.1370},""Thoroughfare"":""Rua da Prata"",""SubThoroughfare"":""80"",""Locality"":""Lisboa"",""SubAdminArea"":""Lisboa"",""PostalCode"":""1100-420"",""CountryCode"":""PT""},
                {""Location"":{""Latitude"":38.7110,""Longitude"":-9.1380},""Thoroughfare"":""Rua dos Fanqueiros"",""SubThoroughfare"":""12"",""Locality"":""Lisboa"",""SubAdminArea"":""Lisboa"",""PostalCode"":""1100-231"",""CountryCode"":""PT""}]");
            // The finally block deletes the places file even when a step fails, so later tests
            // don't see these places.
            try
            {
                await NewAppointment("Oficina Rapida");
                await app.Do("tap Select an address");
                await app.Do("tap +");
                await app.Do("type Address name = " + name);
                await app.Do("tap Use my location");
                // Waits for the second place to show, then picks the first one.
                await Shows("Rua dos Fanqueiros, 12 - Lisboa");
                await app.Do("tap Rua da Prata, 80");
                // Saves only after the chosen place has filled in the country code.
                await AppFixture.Until(() => Model<ViewModels.AddressAdd>()?.AddressCell.Country?.Code == "PT", "the place's country");
                await app.Do("tap Save");
            }
            finally { File.Delete(places); }

            await Shows(name + " | Rua da Prata, 80 - Lisboa");
            var address = await Db.Get<Address>(a => a.Name == name);
            // Number, postal code, city and country all come from the first place in the file.
            Assert.Equal(("80", "1100-420", "Lisboa", "PT"), (address.Number, address.ZipCode, address.City, address.Country));
            await Synced(address);
        }

        [Fact]
        public async Task CallReportedAfterHangup()
        {
            var note = Unique("Call back on Monday");
            await OpenCompany("Mercado Azul");
            await Shows("+351 213 456 789");
            await app.Do("tap +351 213 456 789");
            // Ending the call opens the call's report page. Its item is captured before sending so
            // it can be checked afterwards.
            await app.Do("hangup");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.PhoneCallReport, "the call's report");
            var call = Model<ViewModels.PhoneCallReport>().Item;
            await app.Do("type Note = " + note);
            await app.Do("type rating = 4");
            await app.Do("tap Send report");

            await Shows("Pending only");
            // The rating matches the typed 4.
            Assert.Equal(("D", 13, 4), (call.Appointment.Status, call.Appointment.Company.GlobalId, call.Rating));
            var saved = await Db.Get<Note>(n => n.Value == note);
            // The note is stored under the same company as the call's appointment.
            Assert.Equal(call.Appointment.CompanyId, saved.CompanyId);
            foreach (BaseModel model in new BaseModel[] { call, call.Appointment, saved })
                await Synced(model);
        }
    }
}
