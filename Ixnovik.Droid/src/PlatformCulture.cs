using System;

namespace Ixnovik.Droid
{
    /// <summary>
    /// A platform language tag ("pt-BR" or "pt_BR") read for its language part ("pt").
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            if (string.IsNullOrEmpty(platformCultureString))
                throw new ArgumentException("Expected a culture identifier", nameof(platformCultureString));

            LanguageCode = platformCultureString.Replace("_", "-").Split('-')[0];
        }

        public string LanguageCode { get; }
    }
}
