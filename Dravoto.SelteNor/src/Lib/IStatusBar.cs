/*
 * Contract to hide and show the device status bar.
 */
namespace Dravoto.SelteNor.Lib
{
    public interface IStatusBar
    {
        void HideStatusBar();
        void ShowStatusBar();
    }
}
