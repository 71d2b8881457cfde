/*
 * Adapts a Camera2Basic object to ICamera and registers it with the Xamarin.Forms
 * DependencyService. The preview renderer hands the camera in through RegisterLiveCamera. Before
 * that call, reading or setting ImageFilePath throws NullReferenceException, and StartPreview and
 * StopPreview do nothing. AutoFocus and TakePicture go through the static Camera2Basic.Instance
 * instead of the registered field.
 */
using Dravoto.SelteNor.Droid.Lib;
using Dravoto.SelteNor.Droid.Platform;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Models;

[assembly: Xamarin.Forms.Dependency(typeof(Camera2Implementation))]
namespace Dravoto.SelteNor.Droid.Platform
{
    public class Camera2Implementation : ICamera
    {
        private Camera2Basic _camera2;
        private FlashState _flashState;

        public string ImageFilePath 
        { 
            get => _camera2.ImageFilePath; 
            set => _camera2.ImageFilePath = value; 
        }

        public event ImageAvailableEventHandler ImageAvailable;
        public void NotifyImageAvailable(byte[] imageBytes = null, string filePath = "")
        {
            // The image size is sent as -1 by -1, so only the bytes and the file path carry data.
            ImageAvailable(new ImageAvailableEventArgs(imageBytes, filePath, -1, -1));
        }

        // Don't allow the linker to remove the parameterless constructor
        [Android.Runtime.Preserve]
        public Camera2Implementation() { }

        public void RegisterLiveCamera(object camera)
        {
            // An argument that is not a Camera2Basic throws InvalidCastException, and a later call
            // replaces the earlier camera.
            _camera2 = (Camera2Basic)camera;
        }

        public void RegisterPreviewControl(object preview)
        {
        }

        public void StartPreview()
        {
            _camera2?.StartBackgroundThread();
        }

        public void StopPreview()
        {
            if (_camera2 != null)
            {
                _camera2.StopBackgroundThread();
                _camera2.CloseCamera();
            }
        }

        public void AutoFocus()
        {
            Camera2Basic.Instance.LockFocus();
        }

        public bool IsFocused { get; set; }

        public FlashState FlashState 
        {
            get => _flashState;
            // The value is only stored here, and nothing in this class passes it on to the camera.
            set
            {
                if (_flashState != value)
                {
                    _flashState = value;
                }
            }
        }

        public void TakePicture()
        {
            // Taking a picture makes the same LockFocus call as AutoFocus.
            Camera2Basic.Instance.LockFocus();
        }

    }
}
