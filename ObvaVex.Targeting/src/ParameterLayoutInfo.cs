using System.ComponentModel;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Position of a parameter in the device memory (element P inside a layout L).
    /// </summary>
    public class ParameterLayoutInfo
    {
        /// <summary>Parameter name (joins with <see cref="ParameterInfo.Name"/>).</summary>
        [XmlAttribute("N")]
        public string Name { get; set; }

        /// <summary>Description of the parameter.</summary>
        [XmlAttribute("D")]
        public string Description { get; set; }

        /// <summary>Memory segment the offset is relative to.</summary>
        [XmlAttribute("S"), DefaultValue(SegmentKind.Global)]
        public SegmentKind Segment { get; set; } = SegmentKind.Global;

        /// <summary>Offset (address) inside the segment.</summary>
        [XmlAttribute("O"), DefaultValue(typeof(uint), "0")]
        public uint Offset { get; set; }

        /// <summary>Bit position inside the addressed item.</summary>
        [XmlAttribute("B"), DefaultValue(typeof(uint), "0")]
        public uint Bit { get; set; }

        /// <summary>Kind of the addressed item (see <see cref="ParameterKind"/>).</summary>
        [XmlAttribute("K"), DefaultValue(0)]
        public int Kind { get; set; }

        /// <summary>Number of items the value takes (capacity).</summary>
        [XmlAttribute("DM"), DefaultValue(1)]
        public int Dimension { get; set; } = 1;

        /// <summary>Factor applied to the raw value.</summary>
        [XmlAttribute("F"), DefaultValue(1f)]
        public float Factor { get; set; } = 1f;

        /// <summary>Increment added to the raw value.</summary>
        [XmlAttribute("I"), DefaultValue(0)]
        public int Increment { get; set; }

        /// <summary>Byte order of the value.</summary>
        [XmlAttribute("E"), DefaultValue(Endianness.BigEndian)]
        public Endianness Endianness { get; set; } = Endianness.BigEndian;

        public override string ToString()
        {
            return Name;
        }
    }
}
