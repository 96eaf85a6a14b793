/*
 * Holds one deployment name constant for use across the app.
 */
namespace Ixnovik.Constants
{
    public static class General
    {
        public const string DEPLOYMENT_NAME = "FL-SALES-PROD";
    }
}
