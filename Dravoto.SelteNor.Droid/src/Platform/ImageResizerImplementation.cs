/*
 * Resizes encoded image bytes to an exact pixel size and re-encodes them as JPEG at quality 100.
 */
using Android.Graphics;

using System.IO;

using Dravoto.SelteNor.Droid.Platform;
using Dravoto.SelteNor.Lib;

[assembly: Xamarin.Forms.Dependency(typeof(ImageResizerImplementation))]
namespace Dravoto.SelteNor.Droid.Platform
{
    public class ImageResizerImplementation : IImageResizer
    {
        public byte[] ResizeImage(byte[] imageData, double width, double height)
        {
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            // Sizes are truncated, not rounded, and the aspect ratio is not kept, so 640.9 by
            // 480.2 gives 640 by 480. Passing filter false skips bilinear filtering.
            Bitmap resizedImage = Bitmap.CreateScaledBitmap( originalImage, (int)width, (int)height, false);

            using (MemoryStream ms = new MemoryStream())
            {
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                return ms.ToArray();
            }
        }
    }
}
