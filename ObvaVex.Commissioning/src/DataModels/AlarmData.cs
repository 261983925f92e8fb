namespace ObvaVex.Commissioning.DataModels {
    using System.Xml.Serialization;

    /// <summary>
    /// An alarm data or the commissioning XML file.
    /// </summary>
    public class AlarmData {

        /// <summary>
        /// The alarm name.
        /// </summary>
        [XmlAttribute]
        public string Name;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public AlarmData() { }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="name">The alarm name.</param>
        public AlarmData(string name) {
            this.Name = name;
        }

    }
}
