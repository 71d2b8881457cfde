/*
 * Tracks the device's position and compass heading, and raises events only when either moves past
 * a small threshold. Start subscribes to the compass and starts a five-second timer that queues
 * Refresh on a background task. Refresh asks for a location on the main thread, compares it with
 * LastKnownLocation and, when it has moved, stores it and raises LocationChanged. Compass readings
 * pass through Compass_ReadingChanged, which stores and reports only headings that differ enough.
 * Stop clears IsRunning, which ends the timer, and detaches the compass.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dravoto.SelteNor.Lib
{
    /// <summary>
    /// Carries a new position to LocationChanged handlers; the parameterless constructor leaves
    /// Location null.
    /// </summary>
    public class LocationChangedEventArgs : EventArgs
    {
        public LocationChangedEventArgs()
        {
        }

        public LocationChangedEventArgs(Location location)
        {
            Location = location;
        }

        public LocationChangedEventArgs(double latitude, double longitude)
        {
            Location = new Location(latitude, longitude);
        }

        public Location Location
        {
            get;
            private set;
        }
    }

    public static class Geolocator
    {
        /// <summary>
        /// Minimum straight-line change, in degrees of latitude and longitude combined, before a
        /// new fix counts as movement in Refresh.
        /// </summary>
        static double MovementThreshold = 0.000001;

        /// <summary>
        /// Minimum heading change, in degrees, before a compass reading is stored and reported.
        /// </summary>
        static double CompassThreshold = 1.0;

        /// <summary>
        /// Refresh reads a latitude of exactly zero here as having no fix yet, and a failed request
        /// resets this to (0, 0).
        /// </summary>
        public static Location LastKnownLocation { get; private set; } = new Location(0, 0);

        public static CompassData LastCompassReading { get; private set; } = new CompassData(0);

        public static event LocationChangedEventHandler LocationChanged = null;

        public static event CompassChangedEventHandler CompassChanged = null;

        public static bool IsRunning { get; private set; } = false;

        public static void Start()
        {
            IsRunning = true;

            try
            {
                if (!Compass.IsMonitoring)
                {
                    Compass.ReadingChanged += Compass_ReadingChanged;
                    Compass.Start(SensorSpeed.UI);
                }
            }
            catch (FeatureNotSupportedException)
            {
                // Feature not supported on device
            }

            // The callback returns IsRunning, so the timer repeats every five seconds until Stop
            // clears it; the first tick after Stop still queues one Refresh before the timer ends.
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                Task.Run(async () =>
                {
                    await Refresh();
                });

                return IsRunning;
            });
        }

        public static void Stop()
        {
            IsRunning = false;

            try
            {
                if (Compass.IsMonitoring)
                {
                    Compass.Stop();
                    Compass.ReadingChanged -= Compass_ReadingChanged;
                }
            }
            catch (FeatureNotSupportedException)
            {
                // Feature not supported on device
            }
        }

        private static void Compass_ReadingChanged (object sender, CompassChangedEventArgs e)
        {
            // Example: with a stored heading of 10.0, a reading of 10.8 is ignored and 11.5 is
            // stored and reported. The stored heading starts at 0, so the first reading above 1
            // degree is reported.
            if (CompassThreshold < Math.Abs(e.Reading.HeadingMagneticNorth - LastCompassReading.HeadingMagneticNorth))
            {
                LastCompassReading = e.Reading;
                NotifyCompassChanged(e.Reading);
            }
        }

        static bool _refreshPending = false;
        public static async Task Refresh()
        {
            // BeginInvokeOnMainThread only queues the lambda and returns, so the finally clears
            // _refreshPending once the work is queued, not when the location request ends.
            if (!_refreshPending)
            {
                _refreshPending = true;
                try
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        bool hasChanged = false;
                        Location newLocation;
                        // A denied permission or a device without location gives no fix, as
                        // below, rather than an exception on the main thread.
                        try
                        {
                            newLocation = await Geolocation.GetLocationAsync();
                        }
                        catch (Exception)
                        {
                            LastKnownLocation = new Location(0, 0);
                            return;
                        }
                        // With no stored fix, any non-null location counts as a change. Otherwise
                        // the Euclidean distance in degrees must exceed MovementThreshold: a
                        // latitude shift of 0.000002 with the same longitude gives 0.000002 and is
                        // reported. A null result changes nothing.
                        if (LastKnownLocation.Latitude == 0)
                        {
                            if (newLocation != null)
                            {
                                hasChanged = true;
                            }
                        }
                        else if (newLocation != null)
                        {
                            double distance = Math.Sqrt(Math.Pow(newLocation.Latitude - LastKnownLocation.Latitude, 2) + Math.Pow(newLocation.Longitude - LastKnownLocation.Longitude, 2));
                            if (distance > MovementThreshold)
                            {
                                hasChanged = true;
                            }
                        }

                        if (hasChanged)
                        {
                            LastKnownLocation = newLocation;
                            NotifyLocationChanged(newLocation);
                        }
                    });
                }
                catch (Exception ex)
                {
                    LastKnownLocation = new Location(0, 0);
                }
                finally
                {
                    _refreshPending = false;
                }
            }
        }

        /// <summary>
        /// Handlers receive only the event args, with no sender.
        /// </summary>
        public static void NotifyLocationChanged(Location location)
        {
            if (LocationChanged != null)
            {
                LocationChanged(new LocationChangedEventArgs(location));
            }
        }

        public static void NotifyCompassChanged(CompassData reading)
        {
            if (CompassChanged != null)
            {
                CompassChanged(new CompassChangedEventArgs(reading));
            }
        }
    }
}
