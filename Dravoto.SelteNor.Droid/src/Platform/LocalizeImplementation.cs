/*
 * Returns a .NET CultureInfo that matches the Android default locale by passing the locale's BCP
 * 47 language tag, which uses hyphens instead of underscores, to the CultureInfo constructor.
 */
using System.Globalization;
using Dravoto.SelteNor.Droid.Platform;
using Dravoto.SelteNor.Lib;

[assembly: Xamarin.Forms.Dependency(typeof(LocalizeImplementation))]
namespace Dravoto.SelteNor.Droid.Platform
{
    public class LocalizeImplementation : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            var androidLocale = Java.Util.Locale.Default;
            var netLanguage = androidLocale.ToLanguageTag(); // turns pt_BR into pt-BR, zh_CN_#Hans into zh-Hans-CN
            return new CultureInfo(netLanguage);
        }
    }
}
