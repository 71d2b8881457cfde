/*
 * Hides or shows the status bar by setting or clearing the Fullscreen flag on
 * MainActivity.Instance's window.
 */
using Android.Views;
using Dravoto.SelteNor.Droid.Platform;
using Dravoto.SelteNor.Lib;

[assembly: Xamarin.Forms.Dependency(typeof(StatusBarImplementation))]
namespace Dravoto.SelteNor.Droid.Platform
{
    public class StatusBarImplementation : IStatusBar
    {
        public void HideStatusBar()
        {
            MainActivity.Instance.Window.AddFlags(WindowManagerFlags.Fullscreen);
        }

        public void ShowStatusBar()
        {
            MainActivity.Instance.Window.ClearFlags(WindowManagerFlags.Fullscreen);
        }
    }
}
