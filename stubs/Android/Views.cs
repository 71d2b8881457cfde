// Stand-in for Android.Views, Android.Widget and Android.Util of Mono.Android: a view tree that measures and lays out, the texture view whose surface becomes available once laid out, and a text view measured with SkiaSharp.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }
}

namespace Android.Views
{
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = int.MinValue }

    public enum Keycode { Unknown = 0, Back = 4 }

    public class KeyEvent : Java.Lang.Object { }

    [Flags]
    public enum WindowManagerFlags { Fullscreen = 0x400 }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; set; }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;
    }

    public class Surface : Java.Lang.Object
    {
        /// <summary>
        /// The surface texture is ignored, and no Consumer is set, so no frames go anywhere from
        /// this surface.
        /// </summary>
        public Surface(SurfaceTexture surfaceTexture) { }
        internal Surface() { }
        internal Action<byte[]> Consumer { get; set; }
    }

    public class View : Java.Lang.Object
    {
        int _left, _top, _right, _bottom;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public int Width => _right - _left;
        public int Height => _bottom - _top;

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;
            public static int GetSize(int measureSpec) => measureSpec & 0x3fffffff;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xc0000000));
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            SetMeasuredDimension(DefaultSize(widthMeasureSpec), DefaultSize(heightMeasureSpec));

        protected static int DefaultSize(int measureSpec) =>
            MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? 0 : MeasureSpec.GetSize(measureSpec);

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        public void Layout(int l, int t, int r, int b)
        {
            bool changed = l != _left || t != _top || r != _right || b != _bottom;
            (_left, _top, _right, _bottom) = (l, t, r, b);
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;

        /// <summary>The view leaves the window (its renderer is torn down).</summary>
        public virtual void DispatchDetachedFromWindow() => OnDetachedFromWindow();

        protected virtual void OnDetachedFromWindow() { }
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => _children[index];
        /// <summary>
        /// No parent is set and no layout is requested; Android throws when the child already has a
        /// parent.
        /// </summary>
        public void AddView(View child) => _children.Add(child);

        public override void DispatchDetachedFromWindow()
        {
            foreach (var child in _children)
                child.DispatchDetachedFromWindow();
            base.DispatchDetachedFromWindow();
        }
    }

    public class TextureView : View
    {
        public interface ISurfaceTextureListener
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);
            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }

        public TextureView(Context context) : base(context) { }

        public ISurfaceTextureListener SurfaceTextureListener { get; set; }
        public SurfaceTexture SurfaceTexture { get; private set; }
        public bool IsAvailable => SurfaceTexture != null;

        // The surface exists once the view has a size on screen; later sizes are reported as changes.
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            if (Width <= 0 || Height <= 0 || !changed)
                return;
            if (SurfaceTexture == null)
            {
                SurfaceTexture = new SurfaceTexture(0);
                SurfaceTextureListener?.OnSurfaceTextureAvailable(SurfaceTexture, Width, Height);
            }
            else
                SurfaceTextureListener?.OnSurfaceTextureSizeChanged(SurfaceTexture, Width, Height);
        }

        protected override void OnDetachedFromWindow()
        {
            if (SurfaceTexture != null && (SurfaceTextureListener?.OnSurfaceTextureDestroyed(SurfaceTexture) ?? true))
                SurfaceTexture = null;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        // Each child fills the layout.
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                child.Measure(MeasureSpec.MakeMeasureSpec(right - left, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(bottom - top, MeasureSpecMode.Exactly));
                child.Layout(0, 0, child.MeasuredWidth, child.MeasuredHeight);
            }
        }
    }

    public class TextView : View
    {
        public enum BufferType { Normal, Spannable, Editable }

        string _text = "";
        float _textSizePx = 14;

        public TextView(Context context) : base(context) { }

        public Typeface Typeface { get; set; } = Typeface.Default;

        public void SetText(string text, BufferType type) => _text = text ?? "";

        /// <summary>
        /// Sp is scaled by Density alone, like Dip; Android scales Sp by the scaled density, which
        /// includes the user's font size.
        /// </summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) =>
            _textSizePx = unit == Android.Util.ComplexUnitType.Px ? size : size * (float)Xamarin.Forms.DisplayMetrics.Density;

        /// <summary>Measures the text with the typeface and size set, wrapping words at an AtMost or Exactly width.</summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            using var paint = new SkiaSharp.SKPaint { Typeface = Typeface?.SkTypeface, TextSize = _textSizePx };
            var widthMode = MeasureSpec.GetMode(widthMeasureSpec);
            float maxWidth = widthMode == MeasureSpecMode.Unspecified ? float.MaxValue : MeasureSpec.GetSize(widthMeasureSpec);
            float widest = 0;
            int lines = 0;
            // Words break only at spaces, and a word wider than maxWidth stays whole on its own
            // line; Android breaks such a word. Padding and extra line spacing are not counted.
            foreach (var paragraph in _text.Split('\n'))
            {
                string line = "";
                foreach (var word in paragraph.Split(' '))
                {
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && paint.MeasureText(candidate) > maxWidth)
                    {
                        widest = Math.Max(widest, paint.MeasureText(line));
                        lines++;
                        line = word;
                    }
                    else
                        line = candidate;
                }
                widest = Math.Max(widest, paint.MeasureText(line));
                lines++;
            }
            int width = widthMode == MeasureSpecMode.Exactly ? MeasureSpec.GetSize(widthMeasureSpec) : (int)Math.Ceiling(Math.Min(widest, maxWidth));
            int height = (int)Math.Ceiling(lines * paint.FontSpacing);
            if (MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.Exactly)
                height = MeasureSpec.GetSize(heightMeasureSpec);
            else if (MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.AtMost)
                height = Math.Min(height, MeasureSpec.GetSize(heightMeasureSpec));
            SetMeasuredDimension(width, height);
        }
    }
}
