/*
 * Launcher activity shown with the splash theme that starts MainActivity on resume. NoHistory
 * keeps it off the back stack.
 */
using Android.App;
using Android.Content.PM;

namespace Ixnovik.Droid
{
    [Activity(Theme = "@style/Ixnovik.Splash", MainLauncher = true, NoHistory = true, LaunchMode=LaunchMode.SingleTop)]
    public class SplashActivity : Activity
    {
        protected override void OnResume()
        {
            base.OnResume();
            StartActivity(typeof(MainActivity));
        }
    }
}
