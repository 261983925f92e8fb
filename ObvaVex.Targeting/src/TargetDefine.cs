namespace ObvaVex.Targeting
{
    using System.Xml.Serialization;

    public sealed class TargetDefine
    {
        #region Properties

        /// <summary>Gets or sets the definition name.</summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>Gets or sets the definition value.</summary>
        [XmlText]
        public string Value { get; set; }

        #endregion
    }
}
