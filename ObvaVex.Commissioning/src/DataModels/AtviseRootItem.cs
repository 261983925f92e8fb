namespace ObvaVex.Commissioning.DataModels {
    using ObvaVex.Utils;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents an atvise root item.
    /// </summary>
    [XmlRoot("item")]
    public sealed class AtviseRootItem : AtviseNamedItem {

        /// <summary>
        /// The item types.
        /// </summary>
        [XmlElement("type")]
        public AtviseType[] Types;

        /// <summary>
        /// The items.
        /// </summary>
        [XmlElement("item")]
        public AtviseItem[] Items;


        /// <summary>
        /// The separator.
        /// </summary>
        [XmlAttribute("separator")]
        public string Separator = ".";

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public AtviseRootItem() {
            this.Name = "Root";
        }

        /// <summary>
        /// Saves this object to an XML file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        public void Save(string fileName) {
            XmlUtils.ToXml(this, fileName, true, false, false);
        }

    }
}
