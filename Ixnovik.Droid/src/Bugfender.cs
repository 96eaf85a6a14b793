/*
 * Connects the app's logging interface to the Bugfender SDK singleton. Initialize starts the
 * logger in a new session and logs UI events for the current application, and Identify stores an
 * email as a device string. The Debug and Info overloads pass their arguments straight through.
 */
using Bugfender.Sdk;
using Ixnovik.Helpers;


namespace Ixnovik.Droid
{
    public class Bugfender : IBugfender {

        public BugfenderBinding Instance => BugfenderBinding.Instance;

        public Bugfender() { }

        public void Initialize()
        {
            Instance.ActivateLogger("YOUR_BUGFENDER_APP_KEY", forceNewSession: true);
            Instance.EnableUIEventLogging(IxnovikApplication.Current);
        }

        public void Identify(string email)
        {
            // Null and empty input write the same empty value, so any earlier email is
            // overwritten.
            if (string.IsNullOrEmpty(email))
            {
                Instance.SetDeviceString("email", "");
                return;
            }

            Instance.SetDeviceString("email", email);
        }

        public void Debug(string message)
        {
            Instance.Debug(message);
        }

        public void Debug(string tag, string message)
        {
            Instance.Debug(tag, message);
        }

        public void Info(string message)
        {
            Instance.Info(message);
        }

        public void Info(string tag, string message)
        {
            Instance.Info(tag, message);
        }
    }
}
