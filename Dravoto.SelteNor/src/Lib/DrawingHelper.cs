/*
 * Measures text size by asking the platform's IMeasureText implementation, fetched from
 * DependencyService on each call.
 */
using Xamarin.Forms;

namespace Dravoto.SelteNor.Lib
{
    class DrawingHelper
    {
        public static Size MeasureText(string text, double width, double fontSize, string fontName = null)
        {
            return DependencyService.Get<IMeasureText>().MeasureSize(text, width, fontSize, fontName);
        }
    }
}
