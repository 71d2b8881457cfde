// Stand-in for Xamarin.Essentials DeviceDisplay: the screen as the settings DRAVOTO_DISPLAY_WIDTH, _HEIGHT, _DENSITY and _ROTATION say (default 1920 x 1080 px, density 2, Rotation90: the app runs in landscape).
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// This enum has no Unknown member, so Rotation0 is 0 here; in Xamarin.Essentials, Unknown is 0
    /// and Rotation0 is 1.
    /// </summary>
    public enum DisplayRotation
    {
        Rotation0,
        Rotation90,
        Rotation180,
        Rotation270
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayRotation rotation)
        {
            Width = width;
            Height = height;
            Density = density;
            Rotation = rotation;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }

        public DisplayRotation Rotation { get; }
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo) => DisplayInfo = displayInfo;

        public DisplayInfo DisplayInfo { get; }
    }

    public static class DeviceDisplay
    {
        static readonly Ticker _watch = new Ticker(Poll);
        static EventHandler<DisplayInfoChangedEventArgs> _changed;
        static DisplayInfo _last;

        public static DisplayInfo MainDisplayInfo => new DisplayInfo(
            DeviceSettings.Number("DRAVOTO_DISPLAY_WIDTH", 1920),
            DeviceSettings.Number("DRAVOTO_DISPLAY_HEIGHT", 1080),
            DeviceSettings.Number("DRAVOTO_DISPLAY_DENSITY", 2),
            DeviceSettings.Choice("DRAVOTO_DISPLAY_ROTATION", DisplayRotation.Rotation90));

        /// <summary>While anyone listens, the settings are read every second and a change is raised.</summary>
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged
        {
            add
            {
                lock (_watch)
                {
                    if (_changed == null)
                    {
                        _last = MainDisplayInfo;
                        _watch.Start(1000);
                    }
                    _changed += value;
                }
            }
            remove
            {
                lock (_watch)
                {
                    _changed -= value;
                    if (_changed == null)
                        _watch.Stop();
                }
            }
        }

        /// <summary>
        /// A change is found by rereading the settings every second and comparing all four fields
        /// with the last DisplayInfo, rather than on a platform display event.
        /// </summary>
        static void Poll()
        {
            var info = MainDisplayInfo;
            if (info.Equals(_last))
                return;
            _last = info;
            _changed?.Invoke(null, new DisplayInfoChangedEventArgs(info));
        }
    }
}
