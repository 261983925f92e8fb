namespace ObvaVex.Commissioning.DataModels {
    using ObvaVex.Targeting;
    using ObvaVex.Utils;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// An XML data model that contains a set of parameter values.
    /// </summary>
    [XmlRoot("Configuration")]
    public class ConfigurationData : SecuredData<ConfigurationData> {

        /// <summary>
        /// The file version.
        /// </summary>
        private const string FileVersion = "1.1";

        /// <summary>
        /// The configuration name.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string Name;

        /// <summary>
        /// The configuration type.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(ConfigurationType.Factory)]
        public ConfigurationType Type;

        /// <summary>
        /// The application info necessary for this set of parameters.
        /// </summary>
        [XmlElement]
        [DefaultValue(null)]
        public ApplicationInfo Info;

        /// <summary>
        /// Determines if the parameters has been specified.
        /// </summary>
        [XmlIgnore]
        public bool ParametersSpecified {
            get {
                return this.Parameters.Length > 0;
            }
        }

        /// <summary>
        /// The file version.
        /// </summary>
        [XmlAttribute]
        public string Version {
            get {
                return FileVersion;
            }
            set {
                //do nothing.
            }
        }

        /// <summary>
        /// List of parameters with their corresponding values.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Parameter")]
        public ParameterData[] Parameters = new ParameterData[0];

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ConfigurationData() {
        }

        /// <summary>
        /// Creates a new instance with a specified name.
        /// </summary>
        /// <param name="name">The configuration name.</param>
        public ConfigurationData(string name) {
            this.Name = name;
        }

        /// <summary>
        /// Calculates a CRC of all parameter names and values.
        /// </summary>
        /// <returns>The 32-bit CRC.</returns>
        public uint CalculateCrC() {
            Crc32 crc = new Crc32();
            foreach (ParameterData param in Parameters) {
                crc.Update(param.Name);
                crc.Update(param.Value);
            }

            return crc.Value;
        }
    }
}
