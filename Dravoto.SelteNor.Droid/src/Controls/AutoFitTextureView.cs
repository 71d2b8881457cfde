using Android.Content;
using Android.Views;

namespace Dravoto.SelteNor.Droid.Controls
{
    /// <summary>
    /// The texture view that shows the camera preview.
    /// </summary>
    public class AutoFitTextureView : TextureView
    {
        public AutoFitTextureView(Context context) : base(context)
        {
        }
    }
}
