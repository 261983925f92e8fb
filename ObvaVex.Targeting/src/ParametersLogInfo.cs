using System.ComponentModel;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// A data log of the application (element L inside LG); its variables are in the
    /// <see cref="CommissioningLayoutType.Log"/> layout with the same ID.
    /// </summary>
    public class ParametersLogInfo
    {
        /// <summary>Log identifier.</summary>
        [XmlAttribute("I"), DefaultValue(typeof(uint), "0")]
        public uint Id { get; set; }

        /// <summary>Log name.</summary>
        [XmlAttribute("N")]
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
