/*
 * Platform contract to read the current CultureInfo and to set a new one.
 */
using System.Globalization;

namespace Ixnovik.Localization
{
    public interface ILocale
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }
}
