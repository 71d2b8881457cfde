/*
 * Contract that returns the current culture as a CultureInfo.
 */
using System.Globalization;

namespace Dravoto.SelteNor.Lib
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }
}
