/*
 * Camera intent contract with a permission check and request, plus a target directory and file
 * name.
 */
using System;

namespace Dravoto.SelteNor.Lib
{
    public interface ICameraIntent
    {
        void Create();

        bool HasPermissions();
        void RequestPermissions();

        String Directory { get; set; }
        String FileName { get; set; }
    }
}
