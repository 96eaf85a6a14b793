/*
 * XAML markup extension that turns its Text key into a string from the app's resource file. On iOS
 * and Android the lookup uses the device culture. A missing key comes back as the key itself, and
 * a null Text gives an empty string.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Localization
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        private const string ResourceId = "Ixnovik.Localization.AppResources";

        private readonly CultureInfo ci;

        public TranslateExtension()
        {
            if (Device.OS == TargetPlatform.iOS || Device.OS == TargetPlatform.Android)
            {
                // On other platforms ci stays null, and ResourceManager then falls back to the
                // current UI culture.
                this.ci = DependencyService.Get<ILocale>().GetCurrentCultureInfo();
            }
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (this.Text == null)
                return "";

            var assemblyName = typeof(TranslateExtension).GetTypeInfo().Assembly;
            // A new ResourceManager is created for each lookup, which means one per XAML use of
            // the extension.
            var resmgr = new ResourceManager(ResourceId, assemblyName);
            var translation = resmgr.GetString(Text, this.ci);
            if (translation == null)
            {
                translation = Text; // returns the key, which gets displayed to the user
            }
            return translation;
        }
    }
}
