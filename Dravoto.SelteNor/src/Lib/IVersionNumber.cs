/*
 * Contract that returns a version number as a string.
 */
namespace Dravoto.SelteNor.Lib
{
    public interface IVersionNumber
    {
        string GetVersion ();
    }
}
