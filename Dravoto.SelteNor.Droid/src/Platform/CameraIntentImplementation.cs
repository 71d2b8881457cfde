/*
 * Registers a placeholder ICameraIntent with DependencyService. The properties only hold values,
 * Create and RequestPermissions do nothing, and HasPermissions always returns false.
 */
using System;
using System.IO;

using Android;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;

using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Droid.Platform;

[assembly: Xamarin.Forms.Dependency(typeof(CameraIntentImplementation))]
namespace Dravoto.SelteNor.Droid.Platform
{
    internal class CameraIntentImplementation : ICameraIntent
    {
        #region Interface Implementation
        string ICameraIntent.Directory { get; set; }
        string ICameraIntent.FileName { get; set; }
        void ICameraIntent.Create() { }
        bool ICameraIntent.HasPermissions() => false;
        void ICameraIntent.RequestPermissions() { }
        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a JPEG path in a CameraDemo folder under the shared Pictures directory, creating
        /// the folder first, and returns null when Mkdirs fails.
        /// </summary>
        private static Java.IO.File GetOutputMediaFile()
        {
            Java.IO.File mediaStorageDir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "CameraDemo");
            if (!mediaStorageDir.Exists())
            {
                if (!mediaStorageDir.Mkdirs())
                {
                    return null;
                }
            }

            // The timestamp has one-second resolution and a two-digit year, so two calls in the
            // same second produce the same file name.
            string timeStamp = DateTime.Now.ToString("yyMMddHHmmss");
            return new Java.IO.File(mediaStorageDir.Path + Java.IO.File.Separator + "IMG_" + timeStamp + ".jpg");
        }
        #endregion
    }
}
