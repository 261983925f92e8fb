namespace ObvaVex.Commissioning.DataModels {
    using System.Xml.Serialization;

    /// <summary>
    /// Represent an atvise named item.
    /// </summary>
    public abstract class AtviseNamedItem {

        /// <summary>
        /// The name
        /// </summary>
        [XmlAttribute("name")]
        public string Name;

    }
}
