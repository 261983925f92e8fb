using System.ComponentModel;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// An alarm of the application (element A inside AS or AOS).
    /// </summary>
    public class ParametersAlarmInfo
    {
        /// <summary>Alarm identifier (the code the device logs).</summary>
        [XmlAttribute("I"), DefaultValue(typeof(uint), "0")]
        public uint Id { get; set; }

        /// <summary>Alarm name (also the key of its translation).</summary>
        [XmlAttribute("N")]
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// An active-alarm parameter and the parameter holding its code (element A inside ACS).
    /// </summary>
    public class ParametersAlarmActiveInfo
    {
        /// <summary>Name of the alarm parameter.</summary>
        [XmlAttribute("N")]
        public string Name { get; set; }

        /// <summary>Name of the parameter that holds the alarm code.</summary>
        [XmlAttribute("C")]
        public string Code { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
