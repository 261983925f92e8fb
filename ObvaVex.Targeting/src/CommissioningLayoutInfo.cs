using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// A memory layout of the device (element L inside LS of the commissioning info).
    /// </summary>
    public class CommissioningLayoutInfo
    {
        /// <summary>Layout name.</summary>
        [XmlAttribute("N")]
        public string Name { get; set; }

        /// <summary>Layout type.</summary>
        [XmlAttribute("T"), DefaultValue(CommissioningLayoutType.Parameters)]
        public CommissioningLayoutType Type { get; set; } = CommissioningLayoutType.Parameters;

        /// <summary>Layout identifier (for log layouts, the log ID).</summary>
        [XmlAttribute("I"), DefaultValue(typeof(uint), "0")]
        public uint Id { get; set; }

        /// <summary>Version information of the layout.</summary>
        [XmlAttribute("V")]
        public string VersionInfo { get; set; }

        /// <summary>Byte order of the multi-register values.</summary>
        [XmlAttribute("E"), DefaultValue(Endianness.BigEndian)]
        public Endianness Endianness { get; set; } = Endianness.BigEndian;

        /// <summary>Checksum of the layout geometry.</summary>
        [XmlAttribute("C"), DefaultValue(typeof(uint), "0")]
        public uint Crc { get; set; }

        /// <summary>Size of the layout in bytes.</summary>
        [XmlAttribute("S"), DefaultValue(0)]
        public int Size { get; set; }

        /// <summary>Kind of a custom layout.</summary>
        [XmlAttribute("CT"), DefaultValue(CustomLayoutType.None)]
        public CustomLayoutType CustomLayoutType { get; set; }

        /// <summary>Content codes of a <see cref="CustomLayoutType.Parameters_Code"/> layout.</summary>
        [XmlAttribute("PC"), DefaultValue(Parameters_Code.None)]
        public Parameters_Code ParametersCode { get; set; }

        /// <summary>Parameters of the layout.</summary>
        [XmlElement("P")]
        public ParameterLayoutInfo[] Parameters { get; set; } = new ParameterLayoutInfo[] { };

        public ParameterLayoutInfo GetParameter(string name)
        {
            return Parameters?.FirstOrDefault(item => item.Name == name);
        }

        /// <summary>
        /// Orders the parameters by memory position (segment, offset, bit); equal positions keep their order.
        /// </summary>
        public void MakeSortable()
        {
            if (Parameters == null)
            {
                return;
            }

            Parameters = Parameters
                .OrderBy(item => item.Segment)
                .ThenBy(item => item.Offset)
                .ThenBy(item => item.Bit)
                .ToArray();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
