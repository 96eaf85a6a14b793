using Ixnovik.Localization;
using System.Globalization;
using System.Threading;


namespace Ixnovik.Droid
{
    /// <summary>
    /// Resolves the device language into a CultureInfo and applies a chosen culture to the current
    /// thread.
    /// </summary>
    public class Locale : ILocale
    {
        public void SetLocale(CultureInfo ci)
        {
            // Both cultures are set so that formatting (dates, numbers) and resource lookup follow
            // the same language.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            string androidLocale = "en";
            var netLanguage = androidLocale;
            // Java.Util.Locale.Default gives names like "pt_BR" while .NET expects "pt-BR", so
            // underscores become hyphens before the mapping.
            netLanguage = AndroidToDotnetLanguage(Java.Util.Locale.Default.ToString().Replace("_", "-"));    //Due to difference naming convension in Android and .Net
            CultureInfo ci = null;
            // Tries the full tag, then the language part alone, then "en", so the method always
            // returns a culture and never throws CultureNotFoundException.
            try
            {
                ci = new CultureInfo(netLanguage);
            }
            catch (CultureNotFoundException)
            {
                // fallback to first characters, in case of specific cultures that are not found(unlikely on Android)
                try
                {
                    ci = new CultureInfo(ToDotnetFallbackLanguage(new PlatformCulture(netLanguage)));
                }
                catch (CultureNotFoundException)
                {
                    ci = new CultureInfo("en");    //when everything fails...	
                }
            }
            return ci;
        }

        /// <summary>
        /// Maps Android tags that .NET does not accept to the nearest supported culture; any other
        /// tag passes through unchanged.
        /// </summary>
        string AndroidToDotnetLanguage(string androidLanguage)
        {
            var netLanguage = androidLanguage;
            //certain languages need to be converted to CultureInfo equivalent
            switch (androidLanguage)
            {
                case "ms-BN":   // "Malaysian (Brunei)" not supported .NET culture
                case "ms-MY":   // "Malaysian (Malaysia)" not supported .NET culture
                case "ms-SG":   // "Malaysian (Singapore)" not supported .NET culture
                    netLanguage = "ms"; // closest supported
                    break;
                case "in-ID":  // "Indonesian (Indonesia)" has different code in  .NET
                    netLanguage = "id-ID"; // get the new code while the old Android code is still supported
                    break;
                case "gsw-CH":  // "Schwiizertüütsch (Swiss German)" not supported .NET culture
                    netLanguage = "de-CH";  // closest supported
                    break;
            }

            return netLanguage;
        }

        /// <summary>
        /// Used only after the full tag failed; it keeps only the language code, except "gsw",
        /// which maps to "de-CH".
        /// </summary>
        string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            var netLanguage = platCulture.LanguageCode; // use the first part of the identifier (two chars, usually);
            switch (platCulture.LanguageCode)
            {
                case "gsw":
                    netLanguage = "de-CH";  // equivalent to German (Switzerland) for this app
                    break;
            }
            return netLanguage;
        }
    }
}
