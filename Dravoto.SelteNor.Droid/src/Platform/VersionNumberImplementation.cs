using Dravoto.SelteNor.Droid.Platform;
using Dravoto.SelteNor.Lib;

[assembly: Xamarin.Forms.Dependency(typeof(VersionNumberImplementation))]
namespace Dravoto.SelteNor.Droid.Platform
{
    public class VersionNumberImplementation : IVersionNumber
    {
        // The app's version name, as in the manifest (versionName).
        public string GetVersion() => typeof(MainActivity).Assembly.GetName().Version.ToString(2);
    }
}
