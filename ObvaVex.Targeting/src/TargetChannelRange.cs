namespace ObvaVex.Targeting
{
    using System;
    using System.Xml.Serialization;

    public sealed class TargetChannelRange
    {
        #region Properties

        /// <summary>Gets the channel range length.</summary>
        [XmlIgnore]
        public uint Length => Upper - Lower + 1;

        /// <summary>Gets or sets the channel range lower limit.</summary>
        public uint Lower { get; set; }

        /// <summary>Gets or sets the channel range upper limit.</summary>
        public uint Upper { get; set; }

        /// <summary>Gets or sets the channel range size.</summary>
        public uint Size { get; set; }

        /// <summary>Gets or sets the channel range type.</summary>
        public string Type { get; set; }

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="TargetChannelRange"/> class.</summary>
        public TargetChannelRange()
        {
        }

        #endregion

        #region Methods

        /// <summary>Gets a string representing this channel range.</summary>
        public string ToText()
        {
            return Lower + ".." + Upper;
        }

        #endregion
    }
}
