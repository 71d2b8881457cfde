using Xamarin.Forms;

namespace Dravoto.SelteNor.Controls
{
    /// <summary>
    /// The live camera preview; the platform renderer (LiveCamera2PreviewRenderer) draws it.
    /// </summary>
    public class LiveCamera2Preview : View
    {
    }
}
