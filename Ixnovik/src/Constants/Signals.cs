/*
 * Dotted signal names for the app resuming and models being saved.
 */
namespace Ixnovik.Constants
{
    public static class Signals
    {
        public const string APP_RESUMED = "App.Resumed";
        public const string MODELS_SAVED = "Models.Saved";
    }
}
