/*
 * Numbers three IFD groups: IFD0 at 0, EXIF at 1 and GPS at 2.
 */
namespace Dravoto.Models.Lib
{
    public enum IFD
    {
        IFD0 = 0,
        EXIF = 1,
        GPS = 2
    }
}
