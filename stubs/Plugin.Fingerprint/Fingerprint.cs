// Stand-in for Plugin.Fingerprint (the phone's fingerprint sensor): this device has no sensor, so it is never
// available and no authentication succeeds.
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync();
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config, CancellationToken cancelToken = default);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new NoSensor();

        private class NoSensor : IFingerprint
        {
            public Task<bool> IsAvailableAsync() => Task.FromResult(false);

            /// <summary>
            /// Returns at once without prompting and ignores the configuration and the token; the
            /// plugin's result also carries Status and ErrorMessage, which this one lacks.
            /// </summary>
            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config, CancellationToken cancelToken = default) =>
                Task.FromResult(new FingerprintAuthenticationResult { Authenticated = false });
        }
    }
}
