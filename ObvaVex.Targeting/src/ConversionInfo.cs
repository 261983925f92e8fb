using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;
using ObvaVex.Utils;

namespace ObvaVex.Targeting
{
    /// <summary>The units of measure that parameters name, each with the unit its quantity is measured in by reference.</summary>
    [XmlRoot("ConversionInfo")]
    public class ConversionInfo
    {
        private static ConversionInfo @default;

        /// <summary>The units shipped with the application (ConversionInfo.xml, embedded).</summary>
        public static ConversionInfo Default
        {
            get
            {
                if (@default == null)
                {
                    XDocument document = AssemblyUtils.GetEmbeddedXml(Assembly.GetExecutingAssembly(), "ConversionInfo.xml");
                    @default = document != null ? XmlUtils.FromXml<ConversionInfo>(document.Root) : new ConversionInfo();
                }
                return @default;
            }
        }

        [XmlArray("Units")]
        [XmlArrayItem("Unit")]
        public List<ConversionUnit> Units { get; set; } = new List<ConversionUnit>();

        /// <summary>The conversion zones: for each, the unit that a value is shown in.</summary>
        [XmlArray("Zones")]
        [XmlArrayItem("Zone")]
        public List<ConversionZone> Zones { get; set; } = new List<ConversionZone>();
    }

    /// <summary>A unit of measure and the reference unit of its quantity.</summary>
    public class ConversionUnit
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string RefId { get; set; }

        /// <summary>A value in this unit times <see cref="Factor"/> plus <see cref="Offset"/> is the value in the reference unit.</summary>
        [XmlAttribute]
        public double Factor { get; set; } = 1;

        /// <summary>See <see cref="Factor"/>.</summary>
        [XmlAttribute]
        public double Offset { get; set; }

        /// <summary>The symbol shown after a value in this unit.</summary>
        [XmlAttribute]
        public string Symbol { get; set; }
    }
}
