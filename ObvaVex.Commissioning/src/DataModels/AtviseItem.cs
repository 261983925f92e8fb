namespace ObvaVex.Commissioning.DataModels {
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents an atvise application item.
    /// </summary>
    public sealed class AtviseItem : AtviseNamedItem {

        /// <summary>
        /// The items.
        /// </summary>
        [XmlElement("item")]
        public AtviseItem[] Items;

        /// <summary>
        /// The item type.
        /// </summary>
        [XmlAttribute("type")]
        public string Type;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public AtviseItem() { }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="name">The item name.</param>
        /// <param name="type">The item type.</param>
        public AtviseItem(string name, string type) {
            this.Name = name;
            this.Type = type;
        }

    }
}
