namespace ObvaVex.Targeting
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    public sealed class TargetOption
    {
        #region Properties

        /// <summary>Gets or sets the option name.</summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>Indicates whether the option is supported.</summary>
        [DefaultValue(true)]
        public bool Supported { get; set; }

        /// <summary>Gets or sets the option value.</summary>
        public string Value { get; set; }

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="TargetOption"/> class.</summary>
        public TargetOption()
        {
            Supported = true;
        }

        #endregion
    }
}
