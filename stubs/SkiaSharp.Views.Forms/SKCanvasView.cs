// Stand-in for SkiaSharp.Views.Forms' SKCanvasView: InvalidateSurface paints at once on a SkiaSharp raster surface of the view's size (at least 1 x 1).
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public void InvalidateSurface()
        {
            var handler = PaintSurface;
            if (handler == null)
                return;
            var info = new SKImageInfo(Math.Max(1, (int)Math.Ceiling(Width)), Math.Max(1, (int)Math.Ceiling(Height)));
            using (var surface = SKSurface.Create(info))
                handler(this, new SKPaintSurfaceEventArgs(surface, info));
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}
