using System.ComponentModel;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Describes a parameter of the application (element P inside PS of the commissioning info).
    /// </summary>
    public class ParameterInfo
    {
        /// <summary>Parameter name.</summary>
        [XmlAttribute("N")]
        public string Name { get; set; }

        /// <summary>Parameter description.</summary>
        [XmlAttribute("D")]
        public string Description { get; set; }

        /// <summary>Data kind of the value.</summary>
        [XmlAttribute("K")]
        public DataKind DataKind { get; set; }

        /// <summary>Name of the data type as the source declares it.</summary>
        [XmlAttribute("TN")]
        public string TypeName { get; set; }

        /// <summary>Data type text (e.g. as shown to web clients).</summary>
        [XmlAttribute("DT")]
        public string DataType { get; set; }

        /// <summary>Comma separated list of tags (categories) of the parameter.</summary>
        [XmlAttribute("T")]
        public string TagsString { get; set; }

        /// <summary>Category name.</summary>
        [XmlAttribute("CA")]
        public string Category { get; set; }

        /// <summary>Attribute flags (the ParameterAttributes bits).</summary>
        [XmlAttribute("A"), DefaultValue(typeof(ulong), "0")]
        public ulong Attributes { get; set; }

        /// <summary>Indicates whether the parameter can only be read.</summary>
        [XmlAttribute("R"), DefaultValue(false)]
        public bool ReadOnly { get; set; }

        /// <summary>Indicates whether the parameter is an alarm.</summary>
        [XmlAttribute("AL"), DefaultValue(false)]
        public bool Alarm { get; set; }

        /// <summary>Access mask of the parameter.</summary>
        [XmlAttribute("AM"), DefaultValue(typeof(uint), "0")]
        public uint AccessMask { get; set; }

        /// <summary>Default value: a constant or the name of another parameter.</summary>
        [XmlAttribute("DV")]
        public string DefaultValue { get; set; }

        /// <summary>Minimum value: a constant or the name of another parameter.</summary>
        [XmlAttribute("MN")]
        public string Min { get; set; }

        /// <summary>Maximum value: a constant or the name of another parameter.</summary>
        [XmlAttribute("MX")]
        public string Max { get; set; }

        /// <summary>Minimum value as the device metadata gives it.</summary>
        [XmlAttribute("MNV")]
        public string MinValue { get; set; }

        /// <summary>Maximum value as the device metadata gives it.</summary>
        [XmlAttribute("MXV")]
        public string MaxValue { get; set; }

        /// <summary>Name of the constant that gives the minimum.</summary>
        [XmlAttribute("MNC")]
        public string MinConstant { get; set; }

        /// <summary>Name of the constant that gives the maximum.</summary>
        [XmlAttribute("MXC")]
        public string MaxConstant { get; set; }

        /// <summary>Scale applied to the raw value.</summary>
        [XmlAttribute("SC"), DefaultValue(0d)]
        public double Scale { get; set; }

        /// <summary>Number of decimal digits.</summary>
        [XmlAttribute("PR"), DefaultValue(0)]
        public int Precision { get; set; }

        /// <summary>Unit of measure identifier (see <see cref="Targeting.UnitOfMeasure.Parse"/>).</summary>
        [XmlAttribute("U")]
        public string UoM { get; set; }

        /// <summary>Unit of measure symbol shown to the user.</summary>
        [XmlAttribute("US")]
        public string UomSymbol { get; set; }

        /// <summary>Unit of measure as the device metadata gives it.</summary>
        [XmlAttribute("UM")]
        public string UnitOfMeasure { get; set; }

        /// <summary>ISAI unit of measure code.</summary>
        [XmlAttribute("IU"), DefaultValue(0)]
        public int ISAI_UoM { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
