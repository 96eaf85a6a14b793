using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using CustomForms.MediaPicker;
using Ixnovik.Helpers;
using Ixnovik.Localization;
using Ixnovik.Messages;
using Xamarin.Forms;

namespace Ixnovik.Droid
{
    /// <summary>
    /// The Forms activity, started by SplashActivity. The shared code finds the head's services through
    /// DependencyService, so they are registered before the App is created (its XAML translates text at once).
    /// </summary>
    [Activity(Theme = "@style/MainTheme", LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            Xamarin.FormsMaps.Init(this, savedInstanceState);

            DependencyService.Register<ITelephonyManager, TelephonyManager>();
            DependencyService.Register<ISystemTools, SystemTools>();
            DependencyService.Register<IProcess, Process>();
            DependencyService.Register<IBugfender, Bugfender>();
            DependencyService.Register<ILocale, Locale>();
            DependencyService.Register<IMediaPicker, CustomForms.MediaPicker.Droid.MediaPicker>();

            // Needs IxnovikApplication.Current, which the application's OnCreate has set by now.
            DependencyService.Get<IBugfender>().Initialize();

            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnDestroy()
        {
            MessagingCenter.Send(MainActivityDestroyed.Instance.Value, MainActivityDestroyed.Message);
            base.OnDestroy();
        }
    }
}
