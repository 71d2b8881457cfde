namespace Dravoto.SelteNor.Droid
{
    /// <summary>
    /// The file and content URI of the pending system-camera capture, kept between
    /// StartActivityForResult and OnActivityResult.
    /// </summary>
    public static class AndroidApp
    {
        public static Java.IO.File _file;
        public static Android.Net.Uri _uri;
    }
}
