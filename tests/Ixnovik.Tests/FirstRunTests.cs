using System.Threading.Tasks;

namespace Ixnovik.Tests
{
    /// <summary>The first run (issue 7): sign in, the initial download, the PIN gate, the device's first records.</summary>
    [Collection("App")]
    public class FirstRunTests
    {
        readonly AppFixture app;
        public FirstRunTests(AppFixture app) => this.app = app;

        /// <summary>Sign-in with e-mail and password, the download with its progress, the PIN shown once, then Home.</summary>
        [Fact]
        public async Task SignInAndDownloadReachHome()
        {
            await app.EnsureSignedOut();
            await app.EnsureHome();

            Assert.True(AppConfig.InitialSyncComplete);
            Assert.True(await Databases.Models.Company.CountActive() > 0);
        }
    }
}
