// Constants specific to ViewModels

namespace Dravoto.SelteNor.ViewModels.Constants
{
    /// <summary>
    /// Order matters only where the numeric value is stored or compared; Browsing is the default
    /// zero value.
    /// </summary>
    public enum PageMode { Browsing, Reviewing, Confirming, Previewing }
    public enum PageOrientation { Landscape, Portrait }
}
