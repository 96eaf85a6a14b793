/*
 * Android application class that, at process start, runs Shiny setup with a new Startup,
 * initializes Intercom, and then exposes itself through the static Current property.
 */
using System;

using Android.App;
using Android.Runtime;
using Sentry;
using Sentry.Xamarin;
using Shiny;

namespace Ixnovik.Droid
{
    [Application(Debuggable = false)]
    public class IxnovikApplication : Application
    {
        public static IxnovikApplication Current { get; private set; }

        /// <summary>
        /// Xamarin.Android needs this handle-and-ownership constructor to create the managed object
        /// for the Java-side application.
        /// </summary>
        public IxnovikApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            this.ShinyOnCreate(new Startup());

            Intercom.Forms.IntercomService.Initialize(this, "YOUR_INTERCOM_ANDROID_API_KEY", "YOUR_INTERCOM_APP_ID");

            // Current is set last, so it is null until Shiny and Intercom setup have finished.
            Current = this;
        }

        public override void OnTrimMemory([GeneratedEnum] Android.Content.TrimMemory level)
        {
            base.OnTrimMemory(level);
        }
    }
}
