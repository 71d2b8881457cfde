// Stand-in for Android.Graphics and Android.Media of Mono.Android: bitmaps decoded, scaled and compressed with SkiaSharp, typefaces, the surface texture, the image reader that receives camera stills, and ExifInterface.
using System;
using System.Collections.Concurrent;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public enum ImageFormatType { Jpeg = 256 }

    /// <summary>
    /// The constructor body is empty, so this stub binds no texture; Android's SurfaceTexture
    /// attaches to the OpenGL texture named by texName.
    /// </summary>
    public class SurfaceTexture : Java.Lang.Object
    {
        public SurfaceTexture(int texName) { }
    }

    public class Typeface : Java.Lang.Object
    {
        Typeface(SKTypeface typeface) { SkTypeface = typeface; }
        internal SKTypeface SkTypeface { get; }

        public static Typeface Default { get; } = new Typeface(SKTypeface.Default);

        public static Typeface Create(string familyName, TypefaceStyle style) =>
            new Typeface(SKTypeface.FromFamilyName(familyName,
                (style & TypefaceStyle.Bold) != 0 ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal, SKFontStyleWidth.Normal,
                (style & TypefaceStyle.Italic) != 0 ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright) ?? SKTypeface.Default);
    }

    public class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat { Jpeg, Png, Webp }

        internal Bitmap(SKBitmap bitmap) { SkBitmap = bitmap; }
        internal SKBitmap SkBitmap { get; }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(src.SkBitmap.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? SKFilterQuality.Medium : SKFilterQuality.None));

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var skFormat = format == CompressFormat.Png ? SKEncodedImageFormat.Png : format == CompressFormat.Webp ? SKEncodedImageFormat.Webp : SKEncodedImageFormat.Jpeg;
            using var data = SkBitmap.Encode(skFormat, quality);
            if (data == null)
                return false;
            data.SaveTo(stream);
            return true;
        }
    }

    public static class BitmapFactory
    {
        // Null when the bytes are no image, as on Android.
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var bitmap = SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length));
            return bitmap == null ? null : new Bitmap(bitmap);
        }
    }
}

namespace Android.Media
{
    public class ExifInterface : Java.Lang.Object
    {
        public ExifInterface(string filename) { }

        // This device keeps no EXIF writer: the attributes set are not written into the file.
        public void SetAttribute(string tag, string value) { }
        public void SaveAttributes() { }
    }

    public class Image : Java.Lang.Object
    {
        public class Plane : Java.Lang.Object
        {
            internal Plane(byte[] bytes) { Buffer = new Java.Nio.ByteBuffer(bytes); }
            public Java.Nio.ByteBuffer Buffer { get; }
        }

        readonly Plane[] _planes;
        internal Image(byte[] jpeg) { _planes = new[] { new Plane(jpeg) }; }
        public Plane[] GetPlanes() => _planes;
        /// <summary>
        /// Close does nothing here; on Android it returns the image's buffer to its ImageReader and
        /// makes the planes unusable.
        /// </summary>
        public void Close() { }
    }

    /// <summary>Receives the frames that a camera capture sends to its surface.</summary>
    public class ImageReader : Java.Lang.Object
    {
        public interface IOnImageAvailableListener
        {
            void OnImageAvailable(ImageReader reader);
        }

        readonly ConcurrentQueue<Image> _images = new ConcurrentQueue<Image>();
        IOnImageAvailableListener _listener;
        Android.OS.Handler _handler;

        ImageReader()
        {
            Surface = new Android.Views.Surface { Consumer = OnFrame };
        }

        public Android.Views.Surface Surface { get; }

        /// <summary>
        /// The width, height, format and maxImages are ignored, so the queue is unbounded;
        /// Android's ImageReader holds at most maxImages, and acquiring more throws.
        /// </summary>
        public static ImageReader NewInstance(int width, int height, Android.Graphics.ImageFormatType format, int maxImages) => new ImageReader();

        public void SetOnImageAvailableListener(IOnImageAvailableListener listener, Android.OS.Handler handler)
        {
            _listener = listener;
            _handler = handler;
        }

        public Image AcquireNextImage() => _images.TryDequeue(out var image) ? image : null;

        /// <summary>
        /// Only the listener is cleared; queued images stay and later frames are still enqueued,
        /// unlike Android, which releases all images and the surface.
        /// </summary>
        public void Close() => _listener = null;

        void OnFrame(byte[] jpeg)
        {
            _images.Enqueue(new Image(jpeg));
            var listener = _listener;
            if (listener == null)
                return;
            // With no handler, this stub posts to the main looper; Android uses the looper of the
            // thread that called SetOnImageAvailableListener.
            if (_handler != null)
                _handler.Post(() => listener.OnImageAvailable(this));
            else
                Android.OS.Looper.MainLooper.Post(() => listener.OnImageAvailable(this));
        }
    }
}
