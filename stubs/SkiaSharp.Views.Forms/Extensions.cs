// Stand-in for SkiaSharp.Views.Forms' colour conversion: a Xamarin.Forms Color as an SKColor (Color.Default, whose parts are -1, becomes transparent).
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color) =>
            new SKColor(ToByte(color.R), ToByte(color.G), ToByte(color.B), ToByte(color.A));

        static byte ToByte(double part) => (byte)Math.Round(Math.Max(0, Math.Min(1, part)) * 255);
    }
}
