using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Device settings of the commissioning info (element DI); omitted when equal to <see cref="Default"/>.
    /// </summary>
    public class DeviceInfo : IEquatable<DeviceInfo>
    {
        /// <summary>Settings of a device that declares nothing.</summary>
        public static DeviceInfo Default => new DeviceInfo();

        /// <summary>Indicates whether the device clock holds local time only (no UTC).</summary>
        [XmlAttribute("LT"), DefaultValue(false)]
        public bool LocalTimeOnly { get; set; }

        public bool Equals(DeviceInfo other)
        {
            return other is object && LocalTimeOnly == other.LocalTimeOnly;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceInfo);
        }

        public override int GetHashCode()
        {
            return LocalTimeOnly.GetHashCode();
        }
    }
}
