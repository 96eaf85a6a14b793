namespace Ixnovik.Constants
{
    public static class AppMarket
    {
        /// <summary>
        /// Store page the update screen opens.
        /// </summary>
        public const string ANDROID_LINK = "market://details?id=com.ixnovik.app";
    }
}
