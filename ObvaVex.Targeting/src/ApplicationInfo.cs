/*
 * Holds one application's identity for XML serialization under short attribute names: name, GUID,
 * two CRCs, version strings and a workspace-update flag. Under XmlSerializer, the DefaultValue
 * markers let a zero commissioning CRC and a false flag be left out.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
{
    public class ApplicationInfo
    {
        [XmlAttribute("N")]
        public string Name;

        [XmlAttribute("G")]
        public Guid Guid;

        [XmlAttribute("C")]
        public uint Crc;

        [XmlAttribute("CC"), DefaultValue(0)]
        public uint CommissioningCrc;

        [XmlAttribute("V")]
        public string Version;

        [XmlAttribute("FW")]
        public string FirmwareVersion;

        [XmlAttribute("BT")]
        public string BootloaderVersion;

        [XmlAttribute("UW"), DefaultValue(false)]
        public bool CanUpdateWorkspace;
    }
}
