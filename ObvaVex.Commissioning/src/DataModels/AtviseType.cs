namespace ObvaVex.Commissioning.DataModels {
    using System.Xml.Serialization;

    /// <summary>
    /// Represents an atvise type.
    /// </summary>
    public sealed class AtviseType : AtviseNamedItem {

        /// <summary>
        /// The items.
        /// </summary>
        [XmlElement("item")]
        public AtviseItem[] Items;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public AtviseType() { }

    }
}
