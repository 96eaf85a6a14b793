// Stand-in for Sentry.Xamarin: the app's Android head imports its namespace (005 IxnovikApplication.cs) but calls
// nothing of it, and the shared code uses the served Sentry package itself; so this holds the namespace only.
namespace Sentry.Xamarin
{
    internal static class SentryXamarin
    {
    }
}
