/*
 * Hands out a logger; when omitted, callerFilePath is filled with the calling source file's path.
 */
using System.Runtime.CompilerServices;

namespace Dravoto.SelteNor.Lib
{
    public interface ILogManager
    {
        INLogLogger GetLog([CallerFilePath] string callerFilePath = "");
    }
}
