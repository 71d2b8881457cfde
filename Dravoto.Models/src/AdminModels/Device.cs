/*
 * Holds one device's identity, hardware, status, location and memory figures as a plain
 * data-contract record with no logic of its own. Every property is marked DataMember, so
 * DataContractSerializer writes and reads each one. The members marked EmitDefaultValue = false
 * are left out of the output when they hold null or 0.
 */
using System;
using System.Runtime.Serialization;

namespace Dravoto.Models.AdminModels
{
    [DataContract]
    public class Device
    {
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public DeviceType DeviceType { get; set; }
        [DataMember]
        public DeviceStatus DeviceStatus { get; set; }
        [DataMember]
        public string IMEINumber { get; set; }
        [DataMember]
        public string CurrentPhoneNumber { get; set; }
        [DataMember]
        public virtual string EmailAddress { get; set; }

        [DataMember]
        public string DeviceUniqueId { get; set; }
        [DataMember]
        public string Manufacturer { get; set; }
        [DataMember]
        public string Model { get; set; }
        [DataMember]
        public string ModelName { get; set; }
        [DataMember]
        public string HardwareVersion { get; set; }
        [DataMember]
        public string FirmwareVersion { get; set; }
        [DataMember]
        public int ScreenHeight { get; set; }
        [DataMember]
        public int ScreenWidth { get; set; }
        [DataMember]
        public string AvailableResolutions { get; set; }

        [DataMember]
        public string ChannelUri { get; set; }
        /// <summary>
        /// When this timestamp is null, it is left out of the serialized output instead of being
        /// written as null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTime? LastCheckinUtcTimestamp { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime? LastStatusUtcTimestamp { get; set; }

        /// <summary>
        /// Unlike the two timestamps above, this has no EmitDefaultValue = false, so a null value
        /// is still written out.
        /// </summary>
        [DataMember]
        public DateTime? DeviceTime { get; set; }
        /// <summary>
        /// These are non-nullable doubles, so an unset coordinate is 0, and that 0 is always
        /// serialized.
        /// </summary>
        [DataMember]
        public double GpsLongitude { get; set; }
        [DataMember]
        public double GpsLatitude { get; set; }
        /// <summary>
        /// A value of 0 is omitted from the output, so a reader sees the member missing instead of
        /// seeing 0.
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
