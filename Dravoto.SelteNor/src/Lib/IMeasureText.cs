/*
 * Contract that measures the size text needs at a given width and font size, with an optional
 * font.
 */
using Xamarin.Forms;

namespace Dravoto.SelteNor.Lib
{
    public interface IMeasureText
    {
        Size MeasureSize(string text, double width, double fontSize, string fontName = null);
    }
}
