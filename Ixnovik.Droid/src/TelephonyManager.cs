/*
 * Turns Android call broadcasts into the app's call events. StartMonitoring registers one shared
 * receiver for outgoing-call and phone-state broadcasts and points it at this manager, and each
 * broadcast then goes to OnReceive. OnReceive raises Ringing for an outgoing call, and Incoming,
 * InCall or Hangup for phone-state changes, dropping repeats of the last state. StopMonitoring
 * unregisters the receiver, and MakeCall places a call directly.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Ixnovik.Helpers;
using Xamarin.Essentials;

using DroidTelephonyManager = Android.Telephony.TelephonyManager;


namespace Ixnovik.Droid
{
    public class TelephonyManager : ITelephonyManager
    {
        public event System.EventHandler<IncomingArgs> Incoming;
        public event System.EventHandler<RingingArgs> Ringing;
        public event System.EventHandler<InCallArgs> InCall;
        public event System.EventHandler<HangupArgs> Hangup;

        private bool isMonitoring;
        /// <summary>
        /// Last phone state seen. It starts null, so the first non-null state is never dropped as a
        /// repeat.
        /// </summary>
        private string previousState;

        public async Task<bool> IsCallPermited()
        {
            // Before API 23 there are no runtime permissions, so true is returned without asking,
            // and the short circuit skips the request.
            return Build.VERSION.SdkInt < BuildVersionCodes.M ||
                await PermissionHelper.RequestPermissionAsync(new Xamarin.Essentials.Permissions.Phone());
        }

        public void MakeCall(string phoneNumber)
        {
            var context = global::Android.App.Application.Context;

            var intent = new Intent(Intent.ActionCall);
            // The number is appended as is after tel:, and ActionCall places the call without a
            // dialer step. NewTask is needed because the start comes from the application context.
            intent.SetData(Uri.Parse("tel:" + phoneNumber));
            intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
        }

        public void OnReceive(Intent intent)
        {
            if (intent.Action == Intent.ActionNewOutgoingCall)
                Ringing?.Invoke(this, new RingingArgs());
            else if (intent.Action == DroidTelephonyManager.ActionPhoneStateChanged)
            {
                var state = intent.Extras.GetString(DroidTelephonyManager.ExtraState);
                // Example: the states Ringing, Ringing, Offhook, Idle raise Incoming, InCall and
                // Hangup. The second Ringing is dropped.
                if (state == previousState)
                    return;

                if (state == DroidTelephonyManager.ExtraStateRinging)
                    Incoming?.Invoke(this, new IncomingArgs());
                else if (state == DroidTelephonyManager.ExtraStateOffhook)
                    InCall?.Invoke(this, new InCallArgs());
                else if (state == DroidTelephonyManager.ExtraStateIdle)
                    Hangup?.Invoke(this, new HangupArgs());

                // Recorded even for a state that matched none of the cases above.
                previousState = state;
            }
        }

        public void StartMonitoring()
        {
            // Keeps this manager from registering the receiver a second time.
            if (isMonitoring)
                return;

            TelephonyBroadcastReceiver.Instance.Register();
            // Routes the shared receiver's broadcasts to this instance.
            TelephonyBroadcastReceiver.Instance.Manager = this;
            isMonitoring = true;
        }

        public void StopMonitoring()
        {
            TelephonyBroadcastReceiver.Instance.Unregister();
            isMonitoring = false;
        }
    }

    /// <summary>
    /// Process-wide singleton receiver whose broadcasts go to one Manager at a time.
    /// </summary>
    internal class TelephonyBroadcastReceiver : BroadcastReceiver
    {
        static object singletonLock = new object();
        static TelephonyBroadcastReceiver _instance;
        bool IsRegistered;

        internal static TelephonyBroadcastReceiver Instance
        {
            get
            {
                // The lock makes lazy creation happen only once across threads.
                lock (singletonLock)
                {
                    if (_instance == null)
                        _instance = new TelephonyBroadcastReceiver();

                    return _instance;
                }
            }
        }

        internal TelephonyManager Manager { get; set; }

        TelephonyBroadcastReceiver() { }

        internal void Register()
        {
            var intentFilter = new IntentFilter();
            intentFilter.AddAction(Intent.ActionNewOutgoingCall);
            intentFilter.AddAction(DroidTelephonyManager.ActionPhoneStateChanged);

            Application.Context.RegisterReceiver(this, intentFilter);
            IsRegistered = true;
        }

        internal void Unregister()
        {
            // Android throws when unregistering a receiver that is not registered, so this flag
            // turns repeat calls into no-ops.
            if (IsRegistered)
            {
                Application.Context.UnregisterReceiver(this);
                IsRegistered = false;
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if(Manager != null)
                Manager.OnReceive(intent);
        }
    }
}
