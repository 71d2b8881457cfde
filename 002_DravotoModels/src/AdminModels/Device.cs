using System;
using System.Runtime.Serialization;

namespace Dravoto.Models.AdminModels
{
    /// <summary>
    /// With EmitDefaultValue false, the marked members are left out of serialised output when null
    /// or zero.
    /// </summary>
    [DataContract]
    public class Device
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public DeviceType DeviceType { get; set; }
        public DeviceStatus DeviceStatus { get; set; }
        public string IMEINumber { get; set; }
        public string CurrentPhoneNumber { get; set; }
        public virtual string EmailAddress { get; set; }

        public string DeviceUniqueId { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string ModelName { get; set; }
        public string HardwareVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public int ScreenHeight { get; set; }
        public int ScreenWidth { get; set; }
        public string AvailableResolutions { get; set; }

        public string ChannelUri { get; set; }
        /// <summary>
        /// Omitted from the output while null, so an absent value reads back as null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTime? LastCheckinUtcTimestamp { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime? LastStatusUtcTimestamp { get; set; }

        public DateTime? DeviceTime { get; set; }
        /// <summary>
        /// Plain doubles, so a device with no position reports 0,0 rather than null.
        /// </summary>
        public double GpsLongitude { get; set; }
        public double GpsLatitude { get; set; }
        /// <summary>
        /// The memory figures are omitted when zero, so a missing value and a real zero read back
        /// the same.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long DeviceTotalMemory { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long ApplicationCurrentMemoryUsage { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long ApplicationMemoryUsageLimit { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long ApplicationPeakMemoryUsage { get; set; }
    }
}
