namespace ObvaVex.Targeting
{
    using System.Xml.Serialization;

    public sealed class TargetSystemFile
    {
        #region Properties

        /// <summary>Gets or sets the name path.</summary>
        [XmlAttribute] public string Name { get; set; }

        #endregion
    }
}
