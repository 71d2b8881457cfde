// Stand-in helper for the device: its settings are environment variables, and a ticker runs while a sensor or a listener needs it.
using System;
using System.Globalization;
using System.Threading;

namespace Xamarin.Essentials
{
    internal static class DeviceSettings
    {
        internal static string Text(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        }

        internal static double Number(string name, double fallback) =>
            double.TryParse(Environment.GetEnvironmentVariable(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : fallback;

        internal static T Choice<T>(string name, T fallback) where T : struct =>
            Enum.TryParse(Environment.GetEnvironmentVariable(name), true, out T value) ? value : fallback;

        /// <summary>Reads "x,y,z" (invariant numbers); a missing or malformed setting gives the fallback.</summary>
        internal static double[] Numbers(string name, params double[] fallback)
        {
            var parts = Text(name, "").Split(',');
            var values = new double[fallback.Length];
            if (parts.Length != values.Length)
                return fallback;
            for (int i = 0; i < values.Length; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    return fallback;
            return values;
        }
    }

    /// <summary>Runs an action every period while started.</summary>
    internal sealed class Ticker
    {
        readonly Action _tick;
        Timer _timer;

        internal Ticker(Action tick) => _tick = tick;

        internal bool IsRunning => _timer != null;

        internal void Start(int milliseconds)
        {
            lock (this)
                _timer = _timer ?? new Timer(_ => _tick(), null, milliseconds, milliseconds);
        }

        internal void Stop()
        {
            lock (this)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
