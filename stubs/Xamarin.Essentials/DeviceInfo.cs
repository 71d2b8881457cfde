// Stand-in for Xamarin.Essentials DeviceInfo: this machine as an Android phone; the name is the setting DRAVOTO_DEVICE_NAME (default the machine name).
using System;
using System.Runtime.InteropServices;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;

        DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => _name == other._name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public override string ToString() => _name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    /// <summary>
    /// Here DeviceIdiom is an enum; Xamarin.Essentials has it as a struct like DevicePlatform.
    /// </summary>
    public enum DeviceIdiom
    {
        Phone,
        Tablet
    }

    public enum DeviceType
    {
        Physical,
        Virtual
    }

    public static class DeviceInfo
    {
        public static string Name => DeviceSettings.Text("DRAVOTO_DEVICE_NAME", Environment.MachineName);

        public static string Manufacturer => "Stand-in";

        public static string Model => RuntimeInformation.OSDescription;

        public static string VersionString => Environment.OSVersion.Version.ToString();

        /// <summary>
        /// Always Android, whatever machine this runs on, so the app takes its Android paths.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static DeviceType DeviceType => DeviceType.Virtual;
    }
}
