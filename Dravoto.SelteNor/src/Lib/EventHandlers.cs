/*
 * Declares the delegate signatures for the app's events; each takes one event-args object, and the
 * compass delegate names the Xamarin.Essentials args type in full.
 */
using Dravoto.Models.PhotoLogModels;
using Dravoto.SelteNor.Models;

using Xamarin.Essentials;

namespace Dravoto.SelteNor.Lib
{
    public delegate void CompassChangedEventHandler(Xamarin.Essentials.CompassChangedEventArgs result);
    public delegate void FileUploadedEventHandler(FileUploadedEventArgs result);
    public delegate void ButtonClickedEventHandler(ButtonClickedEventArgs result);
    public delegate void ImageAvailableEventHandler(ImageAvailableEventArgs result);
    public delegate void LocationChangedEventHandler(LocationChangedEventArgs result);
}
