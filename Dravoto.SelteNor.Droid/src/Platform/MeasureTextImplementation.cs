/*
 * Measures how much space text takes by laying out a throwaway Android TextView with the given
 * font and pixel size. The width is capped at the given value so long text wraps, while the height
 * is left free. The result is therefore the measured size of the wrapped block.
 */
using Android.App;
using Android.Graphics;
using Android.Widget;
using Dravoto.SelteNor.Droid.Platform;
using Dravoto.SelteNor.Lib;


[assembly: Xamarin.Forms.Dependency(typeof(MeasureTextImplementation))]
namespace Dravoto.SelteNor.Droid.Platform
{
    public class MeasureTextImplementation : IMeasureText
    {
        /// <summary>
        /// One-slot cache, filled from the first non-null fontName and returned for every later
        /// non-null name.
        /// </summary>
        static Typeface textTypeface;

        public Xamarin.Forms.Size MeasureSize(string text, double width, double fontSize, string fontName = null)
        {
            var textView = new TextView(Application.Context)
            {
                Typeface = GetTypeface(fontName)
            };
            textView.SetText(text, TextView.BufferType.Normal);
            textView.SetTextSize(Android.Util.ComplexUnitType.Px, (float)fontSize);

            var widthMeasureSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec((int)width, Android.Views.MeasureSpecMode.AtMost);
            var heightMeasureSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec(0, Android.Views.MeasureSpecMode.Unspecified);
            textView.Measure(widthMeasureSpec, heightMeasureSpec);

            return new Xamarin.Forms.Size { Width = textView.MeasuredWidth, Height = textView.MeasuredHeight };
        }

        static Typeface GetTypeface(string fontName)
        {
            // A null fontName bypasses the cache and uses the default typeface.
            if (fontName == null)
                return Typeface.Default;

            if (textTypeface == null)
                textTypeface = Typeface.Create(fontName, TypefaceStyle.Normal);

            return textTypeface;
        }
    }
}
