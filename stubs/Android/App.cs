// Stand-in for Android.App, Android.Content, Android.Content.PM, Android.Runtime, Android.Provider, Android.Net and Android.Manifest of Mono.Android: the activity lifecycle, run on the main looper, with public entry points for the launcher and the tests.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute { }

    public static class ResourceIdManager
    {
        // Resource ids are the designer's constants here; there is no library id table to update.
        public static void UpdateIdValues() { }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, IParcelable
    {
        readonly string _scheme;
        internal Uri(string scheme, string authority, string path) { _scheme = scheme; Authority = authority; Path = path; }

        public string Authority { get; }
        public string Path { get; }

        public static Uri FromFile(Java.IO.File file) => new Uri("file", "", file.AbsolutePath);
        public override string ToString() => $"{_scheme}://{Authority}{Path}";
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string CameraService = "camera";

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public Java.IO.File GetExternalFilesDir(string type)
        {
            var path = System.IO.Path.Combine(Android.OS.Environment.FilesDirectory, type ?? "");
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        // Every permission is granted on this device.
        public Permission CheckSelfPermission(string permission) => Permission.Granted;

        /// <summary>
        /// Only the camera service name gives an object and any other name gives null. Android
        /// returns its system service for other known names, such as location or window.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) =>
            name == CameraService ? new Android.Hardware.Camera2.CameraManager() : null;
    }

    public class ContextWrapper : Context { }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, IParcelable> _extras = new Dictionary<string, IParcelable>();
        public Intent(string action) { Action = action; }
        public string Action { get; }
        /// <summary>
        /// Only parcelable extras can be stored, and a name set twice keeps the last value.
        /// Android's Intent also has overloads for strings, numbers and other types.
        /// </summary>
        public Intent PutExtra(string name, IParcelable value) { _extras[name] = value; return this; }
        internal IParcelable GetParcelableExtra(string name) => _extras.TryGetValue(name, out var value) ? value : null;
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Application : ContextWrapper
    {
        static Application s_context;
        public static Context Context => System.Threading.LazyInitializer.EnsureInitialized(ref s_context, () => new Application());
    }

    public class Activity : ContextWrapper
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();

        // The lifecycle as the system drives it: each entry point runs the callback on the main thread and waits for it.
        public void Create(Bundle savedInstanceState = null) => Looper.MainLooper.Send(() => OnCreate(savedInstanceState));
        public void Resume() => Looper.MainLooper.Send(OnResume);
        public void Pause() => Looper.MainLooper.Send(OnPause);
        public void Stop() => Looper.MainLooper.Send(OnStop);

        /// <summary>Runs the action on the main thread and waits until it (and everything posted before it) has run.</summary>
        public void InvokeOnUiThread(Action action) => Looper.MainLooper.Send(action);

        /// <summary>
        /// The action is always queued behind the looper's pending work, even when called on the
        /// main thread. Android runs it at once when already on the UI thread.
        /// </summary>
        public void RunOnUiThread(Action action) => Looper.MainLooper.Post(action);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        // The user grants every permission asked for.
        public void RequestPermissions(string[] permissions, int requestCode) =>
            RunOnUiThread(() => OnRequestPermissionsResult(requestCode, permissions, Array.ConvertAll(permissions, p => Permission.Granted)));

        /// <summary>The image-capture intent runs the device's camera app: it writes the sensor's JPEG to the EXTRA_OUTPUT file and returns Ok.</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            // Any intent other than an image capture with a Uri as its output extra starts nothing
            // and is answered with Canceled. Android would launch the matching activity, or throw
            // when none exists.
            var result = Result.Canceled;
            if (intent.Action == Android.Provider.MediaStore.ActionImageCapture && intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) is Android.Net.Uri output)
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(output.Path));
                System.IO.File.WriteAllBytes(output.Path, Android.Hardware.Camera2.CameraManager.ReadSensorJpeg());
                result = Result.Ok;
            }
            RunOnUiThread(() => OnActivityResult(requestCode, result, null));
        }
    }
}
