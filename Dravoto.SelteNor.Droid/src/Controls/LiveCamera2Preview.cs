using Android.Content;
using Android.Views;

namespace Dravoto.SelteNor.Droid.Controls
{
    /// <summary>
    /// The native view type of LiveCamera2PreviewRenderer; the renderer hosts its own layout.
    /// </summary>
    public class LiveCamera2Preview : View
    {
        public LiveCamera2Preview(Context context) : base(context)
        {
        }
    }
}
