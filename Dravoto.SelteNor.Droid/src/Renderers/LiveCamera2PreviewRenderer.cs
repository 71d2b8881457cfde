/*
 * Xamarin.Forms renderer that shows the Camera2 live preview in an AutoFitTextureView inside a
 * RelativeLayout. The constructor publishes the texture view through the static
 * Camera2Basic.TextureView and makes this renderer its surface listener. The first time the
 * surface becomes available, a Camera2Basic instance is created, started and registered with the
 * ICamera service. Until then, ICamera calls that rely on the registered camera have nothing to
 * act on.
 */
using System.IO;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using Java.Lang;

using Dravoto.SelteNor.Controls;
using Dravoto.SelteNor.Droid.Controls;
using Dravoto.SelteNor.Droid.Lib;
using Dravoto.SelteNor.Lib;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using RelativeLayout = Android.Widget.RelativeLayout;

namespace Dravoto.SelteNor.Droid.Renderers
{
    public class LiveCamera2PreviewRenderer : ViewRenderer<Dravoto.SelteNor.Controls.LiveCamera2Preview, Dravoto.SelteNor.Droid.Controls.LiveCamera2Preview>, TextureView.ISurfaceTextureListener
    {
        #region Private Properties

        private RelativeLayout mainLayout;
        private AutoFitTextureView liveView; 
        private Camera2Basic _camera2;
        /// <summary>
        /// Null when the renderer's Context is not an Activity.
        /// </summary>
        private Activity Activity
        {
            get { return this.Context as Activity; }
        }
        #endregion

        #region Constructors
        public LiveCamera2PreviewRenderer(Context context)
            : base(context)
        {
            SetupUserInterface();
            SetupEventHandlers();
        }
        #endregion

        #region User Interface
        private void SetupUserInterface()
        {
            mainLayout = new RelativeLayout(this.Context);

            liveView = new Controls.AutoFitTextureView(this.Context);
            Lib.Camera2Basic.TextureView = liveView;

            mainLayout.AddView(liveView);
            this.AddView(mainLayout);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            if (changed)
            {
                // Child coordinates are relative to this view, so the layout is measured to
                // exactly the renderer's own width and height and placed at 0,0.
                var msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
                var msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

                mainLayout.Measure(msw, msh);
                mainLayout.Layout(0, 0, r - l, b - t);

                DependencyService.Get<ICamera>().RegisterPreviewControl(liveView);
            }
        }
        #endregion

        #region Events and Event Handlers
        public void SetupEventHandlers()
        {
            liveView.SurfaceTextureListener = this;
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Returning true consumes every key press, so none reaches the default key handling.
            return true;
        }
        #endregion

        #region Helper Methods
        private void StopCamera()
        {
            DependencyService.Get<ICamera>().StopPreview();
            // Detaching the listener stops further surface callbacks, including the one that would
            // create a camera.
            liveView.SurfaceTextureListener = null;
        }

        private void StartCamera()
        {
            liveView.SurfaceTextureListener = this;
            DependencyService.Get<ICamera>().StartPreview();
        }

        #endregion

        #region ISurfaceTextureListener

        public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
        {
            // The null check makes camera setup run only once per renderer, even if the surface
            // becomes available again.
            if (_camera2 == null)
            {
                // CurrentActivity is set before NewInstance is called. The lifecycle calls then
                // run in the order OnCreate, OnActivityCreated, OnResume, and registration with
                // ICamera comes last.
                Camera2Basic.CurrentActivity = Activity;
                _camera2 = Camera2Basic.NewInstance();
                _camera2.OnCreate(null);
                // The image path is a single fixed file name in the app-specific external files
                // directory.
                _camera2.ImageFilePath = System.IO.Path.Combine(this.Activity.GetExternalFilesDir(null).Path, "PendingCapture123.jpg");
                _camera2.OnActivityCreated(null, Activity);

                _camera2.OnResume();
                DependencyService.Get<ICamera>().RegisterLiveCamera(_camera2);
            }
        }

        /// <summary>
        /// Returning true tells the TextureView to release the SurfaceTexture itself after this
        /// call.
        /// </summary>
        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface) => true;

        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
        {
        }

        public void OnSurfaceTextureUpdated(SurfaceTexture surface) { }
        #endregion
    }
}
