/*
 * Contract that resizes image bytes to a given width and height.
 */
namespace Dravoto.SelteNor.Lib
{
    public interface IImageResizer
    {
        byte[] ResizeImage(byte[] imageData, double width, double height);
    }
}
