/*
 * Internal contract that exposes an element's read-only PhotoStatus.
 */
using Dravoto.Models.PhotoLogModels;

namespace Dravoto.SelteNor.Lib
{
    interface IPhotoLogElement
    {
        PhotoStatus PhotoStatus { get; }
    }
}
