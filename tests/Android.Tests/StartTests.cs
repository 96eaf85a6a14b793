using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Pages;
using PhoneStandIn;

namespace Ixnovik.Droid.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The launcher's start on a phone with no one signed in: the app's Application, the splash, MainActivity
        /// and App, whose first page is the sign-in page; its button reaches the view model's validation.
        /// </summary>
        [Fact]
        public async Task StartsOnTheSignInPageWhenNoOneIsSignedIn()
        {
            Environment.SetEnvironmentVariable("IXNOVIK_DATA_DIR", Directory.CreateTempSubdirectory("ixnovik-phone").FullName);

            var screen = await Phone.Start(typeof(IxnovikApplication).Assembly);

            Assert.NotNull(IxnovikApplication.Current);
            Assert.Equal(new[] { typeof(SplashActivity), typeof(MainActivity) }, Phone.StartedIntents.Select(i => i.Component));
            Assert.IsType<MainActivity>(Assert.Single(Phone.Activities));
            Assert.IsType<App>(screen.App);
            Assert.IsType<Login>(screen.TopPage);

            await screen.Execute("tap Sign in");
            Assert.True(await screen.WaitFor("This field is required", TimeSpan.FromSeconds(10)), screen.Render());
            Assert.Empty(Phone.Errors);
        }
    }
}
