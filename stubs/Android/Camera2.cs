// Stand-in for Android.Hardware.Camera2 of Mono.Android: one back camera whose sensor delivers the JPEG file named by DRAVOTO_CAMERA_JPEG (default: a small JPEG drawn with SkiaSharp).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using SkiaSharp;

namespace Android.Hardware.Camera2
{
    public enum CameraTemplate { Preview = 1, StillCapture = 2 }

    public enum CameraError { CameraInUse = 1, CameraDisabled = 3 }

    public class CameraManager : Java.Lang.Object
    {
        public string[] GetCameraIdList() => new[] { "0" };

        public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Handler handler)
        {
            // Any id opens, OnOpened always follows, and there is no permission check and no
            // OnError. Android throws for an id that is not in the camera list.
            var device = new CameraDevice(cameraId);
            (handler?.Looper ?? Looper.MainLooper).Post(() => callback.OnOpened(device));
        }

        /// <summary>What the sensor sees: the bytes of the DRAVOTO_CAMERA_JPEG file, or a drawn 640×480 JPEG.</summary>
        internal static byte[] ReadSensorJpeg()
        {
            var path = Android.OS.Environment.Setting("DRAVOTO_CAMERA_JPEG", null);
            if (path != null)
                return System.IO.File.ReadAllBytes(path);
            using var bitmap = new SKBitmap(640, 480);
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint())
            {
                paint.Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(640, 480), new[] { SKColors.SteelBlue, SKColors.Khaki }, SKShaderTileMode.Clamp);
                canvas.DrawRect(0, 0, 640, 480, paint);
                paint.Shader = null;
                paint.Color = SKColors.Black;
                paint.TextSize = 32;
                canvas.DrawText(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 20, 460, paint);
            }
            using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90);
            return data.ToArray();
        }
    }

    public class CameraDevice : Java.Lang.Object
    {
        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnOpened(CameraDevice camera);
            public abstract void OnDisconnected(CameraDevice camera);
            public abstract void OnError(CameraDevice camera, CameraError error);
        }

        internal CameraDevice(string id) { Id = id; }

        public string Id { get; }
        internal bool IsClosed { get; private set; }

        public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType) => new CaptureRequest.Builder(templateType);

        public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler handler)
        {
            // The session always configures, even on a device that has been closed. Android throws
            // once the device is closed.
            var session = new CameraCaptureSession(this, outputs.ToList());
            (handler?.Looper ?? Looper.MainLooper).Post(() => callback.OnConfigured(session));
        }

        public void Close() => IsClosed = true;
    }

    public class CaptureRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly CameraTemplate _template;
            readonly List<Surface> _targets = new List<Surface>();
            internal Builder(CameraTemplate template) { _template = template; }
            public void AddTarget(Surface outputTarget) => _targets.Add(outputTarget);
            public CaptureRequest Build() => new CaptureRequest(_template, _targets.ToList());
        }

        CaptureRequest(CameraTemplate template, List<Surface> targets) { Template = template; Targets = targets; }
        internal CameraTemplate Template { get; }
        internal List<Surface> Targets { get; }
    }

    public class CameraCaptureSession : Java.Lang.Object
    {
        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnConfigured(CameraCaptureSession session);
            public abstract void OnConfigureFailed(CameraCaptureSession session);
        }

        public abstract class CaptureCallback : Java.Lang.Object { }

        readonly CameraDevice _device;
        readonly List<Surface> _outputs;
        bool _closed;

        internal CameraCaptureSession(CameraDevice device, List<Surface> outputs) { _device = device; _outputs = outputs; }

        // The preview frames go to the texture view; nothing on this device reads them.
        public int SetRepeatingRequest(CaptureRequest request, CaptureCallback listener, Handler handler) => CheckOpen();

        public void StopRepeating() => CheckOpen();

        /// <summary>A still capture: the sensor's JPEG goes to each of the request's targets that the session was configured with.</summary>
        public int Capture(CaptureRequest request, CaptureCallback listener, Handler handler)
        {
            CheckOpen();
            var jpeg = CameraManager.ReadSensorJpeg();
            foreach (var target in request.Targets.Where(_outputs.Contains))
                target.Consumer?.Invoke(jpeg);
            // A fixed sequence id of 1 is returned and the listener is never called. Camera2
            // returns a new id for each request and reports through the capture callback.
            return 1;
        }

        public void Close() => _closed = true;

        int CheckOpen()
        {
            if (_closed || _device.IsClosed)
                throw new InvalidOperationException("CameraCaptureSession is closed");
            return 0;
        }
    }
}
