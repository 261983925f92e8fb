namespace ObvaVex.Targeting
{
    using System.Xml.Serialization;

    public sealed class TargetSerial
    {
        #region Properties

        /// <summary>Gets or sets the serial name.</summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>Gets or sets the serial channel.</summary>
        [XmlAttribute]
        public int Channel { get; set; }

        #endregion
    }
}
