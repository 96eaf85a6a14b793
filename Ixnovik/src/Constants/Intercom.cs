/*
 * Constants for the Intercom app ID and, for iOS and Android separately, the API key and identity
 * verification secret.
 */
namespace Ixnovik.Constants
{
    public static class Intercom
    {
        public const string APP_ID = "YOUR_INTERCOM_APP_ID";
        public const string IOS_API_KEY_IOS = "YOUR_INTERCOM_IOS_API_KEY";
        public const string IOS_IDENTITY_VERIFICATION_SECRET = "YOUR_INTERCOM_IOS_IDENTITY_VERIFICATION_SECRET";
        public const string ANDROID_API_KEY = "YOUR_INTERCOM_ANDROID_API_KEY";
        public const string ANDROID_IDENTITY_VERIFICATION_SECRET = "YOUR_INTERCOM_ANDROID_IDENTITY_VERIFICATION_SECRET";
    }
}
