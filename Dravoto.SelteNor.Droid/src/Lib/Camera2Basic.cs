/*
 * Drives a Camera2 still camera for the live preview. The host sets CurrentActivity and
 * TextureView, then calls NewInstance, OnCreate and OnResume. OnResume starts a background handler
 * thread and, once the texture is available, opens the first listed camera. Opening the device
 * builds a session with two outputs, the texture and a JPEG ImageReader, and starts a repeating
 * preview. A still arrives in OnImageAvailable on the background thread. CloseCamera and
 * StopBackgroundThread release the device, the session, the reader and the thread.
 */
using System.Collections.Generic;
using System.IO;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Media;
using Android.OS;
using Android.Views;

using Dravoto.SelteNor.Droid.Controls;
using Dravoto.SelteNor.Lib;

using Xamarin.Forms;

namespace Dravoto.SelteNor.Droid.Lib
{
    /// <summary>
    /// The Camera2 still camera behind the live preview. It opens the first camera on the preview's
    /// texture; LockFocus takes a still, whose JPEG is written to ImageFilePath and handed to
    /// ICamera.NotifyImageAvailable.
    /// </summary>
    public class Camera2Basic : Java.Lang.Object, ImageReader.IOnImageAvailableListener
    {
        /// <summary>
        /// Holds the object made by the most recent NewInstance call, so each call replaces the one
        /// before.
        /// </summary>
        public static Camera2Basic Instance { get; private set; }
        /// <summary>
        /// Static, so it must be set before OnCreate copies it into _activity.
        /// </summary>
        public static Activity CurrentActivity { get; set; }
        /// <summary>
        /// Static and read directly by OnResume and CreateCameraPreviewSession, so it must be set
        /// before either one runs.
        /// </summary>
        public static AutoFitTextureView TextureView { get; set; }

        private Activity _activity;
        private CameraDevice _cameraDevice;
        private CameraCaptureSession _captureSession;
        private CaptureRequest.Builder _previewRequestBuilder;
        private ImageReader _imageReader;
        private HandlerThread _backgroundThread;
        private Handler _backgroundHandler;

        public string ImageFilePath { get; set; }

        public static Camera2Basic NewInstance()
        {
            Instance = new Camera2Basic();
            return Instance;
        }

        public void OnCreate(Bundle savedInstanceState)
        {
            _activity = CurrentActivity;
        }

        public void OnActivityCreated(Bundle savedInstanceState, Activity activity)
        {
            // A null activity keeps the one taken from CurrentActivity in OnCreate.
            _activity = activity ?? _activity;
        }

        public void OnResume()
        {
            StartBackgroundThread();
            // The camera is opened only when the texture is already available; otherwise this call
            // only starts the background thread.
            if (TextureView.IsAvailable)
            {
                OpenCamera(TextureView.Width, TextureView.Height);
            }
        }

        private void OpenCamera(int width, int height)
        {
            var manager = (CameraManager)_activity.GetSystemService(Context.CameraService);
            // The reader takes JPEGs at the texture's pixel size and holds at most 2 images at a
            // time, so each image must be closed after it is read.
            _imageReader = ImageReader.NewInstance(width, height, ImageFormatType.Jpeg, 2);
            _imageReader.SetOnImageAvailableListener(this, _backgroundHandler);
            // The camera at index 0 of the id list is opened; the state callbacks and the image
            // callbacks both run on the background handler.
            manager.OpenCamera(manager.GetCameraIdList()[0], new CameraStateListener(this), _backgroundHandler);
        }

        /// <summary>
        /// The preview goes to the texture view; the image reader is the second output, for stills.
        /// </summary>
        private void CreateCameraPreviewSession()
        {
            var surface = new Surface(TextureView.SurfaceTexture);
            _previewRequestBuilder = _cameraDevice.CreateCaptureRequest(CameraTemplate.Preview);
            _previewRequestBuilder.AddTarget(surface);
            // A later still request can only target the reader's surface because that surface is
            // one of the session's outputs here. With a null handler, the session callbacks run on
            // the calling thread's looper.
            _cameraDevice.CreateCaptureSession(new List<Surface> { surface, _imageReader.Surface }, new CaptureSessionListener(this), null);
        }

        public void StartBackgroundThread()
        {
            // Calling it again while a thread exists does nothing, so a repeated OnResume does not
            // start a second thread.
            if (_backgroundThread != null)
                return;
            _backgroundThread = new HandlerThread("CameraBackground");
            _backgroundThread.Start();
            _backgroundHandler = new Handler(_backgroundThread.Looper);
        }

        public void StopBackgroundThread()
        {
            // QuitSafely lets queued messages finish, and Join waits for the thread to end before
            // the references are dropped.
            _backgroundThread?.QuitSafely();
            _backgroundThread?.Join();
            _backgroundThread = null;
            _backgroundHandler = null;
        }

        public void CloseCamera()
        {
            // The session is closed before the device that owns it, and the reader last, after
            // nothing can write to it.
            _captureSession?.Close();
            _captureSession = null;
            _cameraDevice?.Close();
            _cameraDevice = null;
            _imageReader?.Close();
            _imageReader = null;
        }

        /// <summary>
        /// The capture starts here; the still request itself focuses, so the still is taken at once
        /// and the preview goes on afterwards.
        /// </summary>
        public void LockFocus()
        {
            var stillRequestBuilder = _cameraDevice.CreateCaptureRequest(CameraTemplate.StillCapture);
            stillRequestBuilder.AddTarget(_imageReader.Surface);
            // The preview is paused, the single still capture is queued to the reader, and then
            // the same preview request repeats again.
            _captureSession.StopRepeating();
            _captureSession.Capture(stillRequestBuilder.Build(), null, _backgroundHandler);
            _captureSession.SetRepeatingRequest(_previewRequestBuilder.Build(), null, _backgroundHandler);
        }

        public void OnImageAvailable(ImageReader reader)
        {
            // For a JPEG image, plane 0 holds the whole compressed file, so its remaining bytes
            // are exactly the JPEG.
            var image = reader.AcquireNextImage();
            var buffer = image.GetPlanes()[0].Buffer;
            var bytes = new byte[buffer.Remaining()];
            buffer.Get(bytes);
            // Closing the image frees one of the reader's 2 slots before the file write.
            image.Close();

            // Any file already at ImageFilePath is overwritten. The notification is sent from the
            // background thread with a null sender.
            File.WriteAllBytes(ImageFilePath, bytes);
            DependencyService.Get<ICamera>().NotifyImageAvailable(null, ImageFilePath);
        }

        private class CameraStateListener : CameraDevice.StateCallback
        {
            private readonly Camera2Basic _owner;
            public CameraStateListener(Camera2Basic owner) { _owner = owner; }

            public override void OnOpened(CameraDevice camera)
            {
                // The device is stored before the session is built, because
                // CreateCameraPreviewSession reads _cameraDevice.
                _owner._cameraDevice = camera;
                _owner.CreateCameraPreviewSession();
            }

            public override void OnDisconnected(CameraDevice camera)
            {
                // A disconnect or an error clears _cameraDevice, which makes a pending
                // OnConfigured return without starting the preview.
                camera.Close();
                _owner._cameraDevice = null;
            }

            public override void OnError(CameraDevice camera, CameraError error)
            {
                camera.Close();
                _owner._cameraDevice = null;
            }
        }

        private class CaptureSessionListener : CameraCaptureSession.StateCallback
        {
            private readonly Camera2Basic _owner;
            public CaptureSessionListener(Camera2Basic owner) { _owner = owner; }

            public override void OnConfigured(CameraCaptureSession session)
            {
                // The camera may have been closed while the session was being configured.
                if (_owner._cameraDevice == null)
                    return;
                _owner._captureSession = session;
                // Only a configured session is stored, so _captureSession stays null until this
                // point.
                session.SetRepeatingRequest(_owner._previewRequestBuilder.Build(), null, _owner._backgroundHandler);
            }

            public override void OnConfigureFailed(CameraCaptureSession session)
            {
            }
        }
    }
}
