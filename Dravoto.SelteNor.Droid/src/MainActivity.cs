/*
 * Hosts the Xamarin.Forms app on Android, asks for camera, location and storage permissions at
 * startup, and runs the camera capture that shared code requests. Raising App.NativeTakePicture
 * starts the system camera, which writes to the file held in AndroidApp._file. OnActivityResult
 * then reports that path through App.NotifyImageAvailable. The static _isRunning flag, set in
 * OnResume and cleared in OnPause, decides whether the path is reported at once or kept in
 * _pendingCapturePath until the next OnResume.
 */
using System.IO;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Content.PM;
using Android.Widget;
using Xamarin.Forms;
using Android.Support.V4.Content;
using Dravoto.SelteNor;
using Dravoto.SelteNor.Droid;
using Dravoto.Models.Lib;

namespace Dravoto.SelteNor.Droid
{
    [Activity(Label = "Photo Audit+", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Landscape)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// These codes are passed to RequestPermissions. RequestLocationId (0) is also the code the
        /// camera capture starts with, and OnActivityResult matches on it.
        /// </summary>
        private const int RequestLocationId = 0;
        private const int RequestCameraId = 1;
        private const int RequestStorageId = 2;

        /// <summary>
        /// Every permission request asks for all three entries at once; the three helper methods
        /// differ only in the request code.
        /// </summary>
        private readonly string[] AppPermissions =
        {
          Manifest.Permission.AccessFineLocation,
          Manifest.Permission.Camera,
          Manifest.Permission.WriteExternalStorage
        };

        /// <summary>
        /// Static, so the flag and the pending path outlive a single activity and are seen by a
        /// recreated one.
        /// </summary>
        private static volatile bool _isRunning = false;
        /// <summary>
        /// An empty string means no capture is waiting to be reported.
        /// </summary>
        private static string _pendingCapturePath = "";
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Instance is set before anything else so code run during LoadApplication can already
            // reach this activity. A recreated activity takes over the camera handler of the one
            // before it.
            if (Instance != null) App.NativeTakePicture -= Instance.Instance_NativeTakePicture;
            Instance = this;
            Forms.SetFlags("SwipeView_Experimental");
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            Forms.Init(this, savedInstanceState);
            FormsMaterial.Init(this, savedInstanceState);

            LoadApplication(new App());

            // The helper tasks are not awaited. RequestPermissions only opens the system prompt,
            // and the answer arrives in OnRequestPermissionsResult.
            if (CheckSelfPermission(Manifest.Permission.Camera) != Permission.Granted)
            {
                //Request Camera Permission
                GetCameraPermissionAsync();
            }

            if (CheckSelfPermission(Manifest.Permission.AccessFineLocation) != Permission.Granted)
            {
                //Request Location Permission
                GetLocationPermissionAsync();
            }

            if (CheckSelfPermission(Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                //Request Storage Permission
                GetStoragePermissionAsync();
            }

            // The unsubscribe at the top of OnCreate removes the previous Instance's handler, so
            // only the newest activity handles the event.
            App.NativeTakePicture += Instance_NativeTakePicture;
        }

        private void Instance_NativeTakePicture()
        {
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            var fileHelper = DependencyService.Get<IFileHelper>();
            // Every capture uses the same file name under the app's external files directory, so
            // each new picture overwrites the last one. The file is kept in AndroidApp._file so
            // OnActivityResult can read its path.
            AndroidApp._file = new Java.IO.File(Path.Combine(GetExternalFilesDir(null).Path, "Photos", "Quarantine", "PendingCapture123.jpg"));
            // FileProvider turns the file into a content URI under the given authority so the
            // camera app can write to it.
            AndroidApp._uri = FileProvider.GetUriForFile(this, "com.photoauditplus.PAPlusApp.provider", AndroidApp._file);
            // With ExtraOutput, the camera app writes the image to this URI instead of returning
            // it in the result intent, so OnActivityResult ignores data.
            intent.PutExtra(MediaStore.ExtraOutput, AndroidApp._uri);
            this.StartActivityForResult(intent, RequestLocationId);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Forwarded so that permission requests made through Xamarin.Essentials can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        async Task GetLocationPermissionAsync()
        {
            if (CheckSelfPermission(Manifest.Permission.AccessFineLocation) != Permission.Granted)
            {
                RequestPermissions(AppPermissions, RequestLocationId);
            }
        }
        async Task GetCameraPermissionAsync()
        {
            if (CheckSelfPermission(Manifest.Permission.Camera) != Permission.Granted)
            {
                RequestPermissions(AppPermissions, RequestCameraId);
            }
        }

        async Task GetStoragePermissionAsync()
        {
            if (CheckSelfPermission(Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                RequestPermissions(AppPermissions, RequestStorageId);
            }
        }

        protected override void OnPause()
        {
            _isRunning = false;
            base.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _isRunning = true;
            // A capture that finished while the activity was paused is delivered here once, then
            // cleared so a later resume does not report it again.
            if (!string.IsNullOrEmpty(_pendingCapturePath))
            {
                App.NotifyImageAvailable(null, _pendingCapturePath);
                _pendingCapturePath = "";
            }
        }
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            switch (requestCode)
            {
                case RequestLocationId:
                    {
                        // A cancelled or failed capture reports nothing and leaves any pending
                        // path as it is.
                        if (resultCode == Result.Ok)
                        {
                            if (_isRunning)
                            {
                                App.NotifyImageAvailable(null, AndroidApp._file.Path);
                                // Clears any older path so OnResume does not report it a second
                                // time.
                                _pendingCapturePath = "";
                            } else
                            {
                                // When the result arrives while paused, only the path is kept
                                // here; OnResume hands it on.
                                _pendingCapturePath = AndroidApp._file.Path;
                            }
                        }
                    }
                    break;

            }
        }
    }
}
