using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;

namespace Ixnovik.Tests
{
    /// <summary>The first run: sign in, the initial download, the PIN gate, Home's menu, the first records.</summary>
    [Collection("App")]
    public class FirstRunTests
    {
        readonly AppFixture app;
        public FirstRunTests(AppFixture app) => this.app = app;

        async Task SignIn(string password)
        {
            await app.Do("type E-mail = " + AppFixture.Email);
            await app.Do("type Password = " + password);
            await app.Do("tap Sign in");
        }

        /// <summary>
        /// Sign-in where this user has another device (this phone's last sign-in, signed out on the device only): the
        /// single-login question, the download with its progress, the user's PIN, then Home.
        /// </summary>
        [Fact]
        public async Task SignInAndDownloadReachHome()
        {
            await app.EnsureHome();
            await app.EnsureSignedOut();

            await SignIn(AppFixture.Password);
            await AppFixture.Until(() => app.AlertOpen, "the single-login question");
            Assert.Contains("signed in on another device", app.Screen.Render());
            await app.Do("tap OK");

            var load = await AppFixture.Until(() => app.Screen.TopPage as Pages.LoadData, "the download page");
            var model = (ViewModels.LoadData)load.BindingContext;
            var progress = new List<double>();
            model.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(model.Progress)) lock (progress) progress.Add(model.Progress); };
            await AppFixture.Until(() => app.Screen.Render().Contains("Location access"), "the location notice");
            await app.Do("tap OK");
            await AppFixture.Until(() => model.Progress >= 1 && !model.IsSyncing, "the end of the download");
            lock (progress) Assert.Contains(progress, p => p > 0 && p < 1);
            Assert.True(AppConfig.InitialSyncComplete);

            await app.Do("tap Continue");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.ShowPin, "the PIN page");
            Assert.Contains(AppFixture.Pin, app.Screen.Render());
            await app.Do("tap Continue");
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Appointments, "Home");
            Assert.Contains("menu: Ana Ribeiro / Appointments", app.Screen.Render());
        }

        /// <summary>Empty fields show the form's messages and call no server; a wrong password shows the server's text.</summary>
        [Fact]
        public async Task SignInErrorsShowTheFormsAndTheServersMessages()
        {
            await app.EnsureSignedOut();

            await app.Do("tap Sign in");
            Assert.Contains("This field is required", app.Screen.Render());
            Assert.True(string.IsNullOrEmpty(AppConfig.DeviceId), "the login call ran (it sets the device id)");

            await SignIn("not-her-password");
            await AppFixture.Until(() => app.AlertOpen, "the login's answer");
            Assert.Contains("E-mail or password is incorrect.", app.Screen.Render());
            await app.Do("tap OK");
            Assert.IsType<Pages.Login>(app.Screen.TopPage);
            Assert.DoesNotContain("Sending credentials", app.Screen.Render());
            Assert.False(AppConfig.IsLoggedIn);
        }

        /// <summary>A company saved on the device is published, and the server's echo gives it its server id and clears its queue row.</summary>
        [Fact]
        public async Task NewCompanyGetsItsServerId()
        {
            await app.EnsureHome();
            var name = "First run " + Guid.NewGuid().ToString("N").Substring(0, 8);

            var company = new Company { BrandName = name, OfficialName = name + " Lda", CreatedBy = AppConfig.User };
            await company.Save();

            var serverId = await AppFixture.Until(async () => (await Db.Get<Company>(company.Id))?.GlobalId, "the company's server id");
            Assert.True(serverId > 0);
            await AppFixture.Until(async () => !(await OutgoingQueue.All()).Cast<OutgoingQueue>()
                .Any(q => q.ObjectClassName == nameof(Company) && q.ObjectId == company.Id), "the company's queue row to go");
            var stored = (await Company.GetAllActive()).Cast<Company>().Where(c => c.BrandName == name);
            Assert.Equal(serverId, Assert.Single(stored).GlobalId);
        }

        /// <summary>Back from the home button the PIN lock shows: a wrong PIN is refused, the right one unlocks.</summary>
        [Fact]
        public async Task PinLockOnResume()
        {
            await app.EnsureHome();

            await app.Do("pause");
            await app.Do("resume");
            Assert.IsType<Pages.PinInput>(app.Screen.TopPage);
            foreach (var digit in "9876") await app.Do("tap " + digit);
            await AppFixture.Until(() => app.Screen.Render().Contains("Wrong PIN"), "the wrong PIN's message");
            Assert.IsType<Pages.PinInput>(app.Screen.TopPage);

            foreach (var digit in AppFixture.Pin) await app.Do("tap " + digit);
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Appointments, "Home after the PIN");
        }

        /// <summary>A forgotten PIN: signing in again from the PIN lock shows the PIN, then the lock takes it.</summary>
        [Fact]
        public async Task ForgottenPinIsShownAfterSigningInAgain()
        {
            await app.EnsureHome();
            await app.Do("pause");
            await app.Do("resume");

            await app.Do("tap Recover PIN");
            Assert.IsType<Pages.Login>(app.Screen.TopPage);
            await SignIn(AppFixture.Password);
            await AppFixture.Until(() => app.Screen.TopPage is Pages.ShowPin, "the PIN");
            Assert.Contains(AppFixture.Pin, app.Screen.Render());
            await app.Do("tap Continue");
            Assert.IsType<Pages.PinInput>(app.Screen.TopPage);

            foreach (var digit in AppFixture.Pin) await app.Do("tap " + digit);
            await AppFixture.Until(() => app.Screen.TopPage is Pages.Appointments, "Home after the PIN");
        }

        /// <summary>Home's menu opens its sections and shows the pending appointments' count on its badge.</summary>
        [Fact]
        public async Task MenuOpensSectionsWithBadges()
        {
            await app.EnsureHome();
            var pending = (await Appointment.Pending()).Cast<Appointment>().Count();

            await app.Menu("Settings");
            Assert.IsType<Pages.Settings>(app.Screen.TopPage);
            await AppFixture.Until(() => app.Screen.Render().Contains($"Appointments | {pending} /"), "the appointments' badge");
            await app.Menu("Sync queue");
            Assert.IsType<Pages.SyncQueue>(app.Screen.TopPage);
        }

        /// <summary>The server's RESET_APP_DATA, arriving while the PIN lock is up, signs the device out.</summary>
        [Fact]
        public async Task ServerResetSignsOut()
        {
            await app.EnsureHome();
            await app.Do("pause");
            await app.Do("resume");

            await AppFixture.SendCommand("RESET_APP_DATA");

            await AppFixture.Until(() => app.Screen.TopPage is Pages.Login && !AppConfig.IsLoggedIn, "the sign-in page");
            Assert.Empty(app.Screen.App.MainPage.Navigation.ModalStack);
        }
    }
}
