namespace ObvaVex.Commissioning.DataModels {
    using System.Xml.Serialization;

    /// <summary>
    /// An alarm active data for the commissioning XML file.
    /// </summary>
    public class AlarmActiveData {

        /// <summary>
        /// The alarm name.
        /// </summary>
        [XmlAttribute]
        public string Name;

        /// <summary>
        /// The alarm code.
        /// </summary>
        [XmlAttribute]
        public string Code;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public AlarmActiveData() { }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="name">The alarm name.</param>
        /// <param name="code">The alarm code.</param>
        public AlarmActiveData(string name, string code) {
            this.Name = name;
            this.Code = code;
        }

    }
}
