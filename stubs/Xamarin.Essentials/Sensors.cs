// Stand-in for Xamarin.Essentials Accelerometer and Compass: while started they raise the readings of the settings DRAVOTO_ACCELERATION ("x,y,z" in g, default "0,1,0": held upright) and DRAVOTO_COMPASS_HEADING (degrees, default 0).
using System;
using System.Numerics;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only Default and UI; Xamarin.Essentials also has Game and Fastest.
    /// </summary>
    public enum SensorSpeed
    {
        Default,
        UI
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public readonly struct AccelerometerData
    {
        public AccelerometerData(double x, double y, double z) => Acceleration = new Vector3((float)x, (float)y, (float)z);

        public Vector3 Acceleration { get; }
    }

    public class AccelerometerChangedEventArgs : EventArgs
    {
        public AccelerometerChangedEventArgs(AccelerometerData reading) => Reading = reading;

        public AccelerometerData Reading { get; }
    }

    public readonly struct CompassData
    {
        public CompassData(double headingMagneticNorth) => HeadingMagneticNorth = headingMagneticNorth;

        public double HeadingMagneticNorth { get; }
    }

    public class CompassChangedEventArgs : EventArgs
    {
        public CompassChangedEventArgs(CompassData reading) => Reading = reading;

        public CompassData Reading { get; }
    }

    public static class Accelerometer
    {
        /// <summary>
        /// A reading is raised every period even when the setting is unchanged.
        /// </summary>
        static readonly Ticker _ticker = new Ticker(() =>
        {
            var a = DeviceSettings.Numbers("DRAVOTO_ACCELERATION", 0, 1, 0);
            ReadingChanged?.Invoke(null, new AccelerometerChangedEventArgs(new AccelerometerData(a[0], a[1], a[2])));
        });

        public static event EventHandler<AccelerometerChangedEventArgs> ReadingChanged;

        public static bool IsMonitoring => _ticker.IsRunning;

        /// <summary>
        /// Starting while already running keeps the first period and throws nothing, whereas
        /// Xamarin.Essentials throws InvalidOperationException when already monitoring.
        /// </summary>
        public static void Start(SensorSpeed sensorSpeed) => _ticker.Start(Sensors.Period(sensorSpeed));

        public static void Stop() => _ticker.Stop();
    }

    public static class Compass
    {
        static readonly Ticker _ticker = new Ticker(() =>
            ReadingChanged?.Invoke(null, new CompassChangedEventArgs(new CompassData(DeviceSettings.Number("DRAVOTO_COMPASS_HEADING", 0)))));

        public static event EventHandler<CompassChangedEventArgs> ReadingChanged;

        public static bool IsMonitoring => _ticker.IsRunning;

        public static void Start(SensorSpeed sensorSpeed) => _ticker.Start(Sensors.Period(sensorSpeed));

        public static void Stop() => _ticker.Stop();
    }

    static class Sensors
    {
        /// <summary>Milliseconds between readings.</summary>
        internal static int Period(SensorSpeed speed) => speed == SensorSpeed.UI ? 60 : 200;
    }
}
