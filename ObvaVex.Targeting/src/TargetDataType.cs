namespace ObvaVex.Targeting
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    public sealed class TargetDataType
    {
        #region Properties

        /// <summary>Gets or sets the data type name.</summary>
        [XmlAttribute]
        public DataKind Name { get; set; }

        /// <summary>Indicates whether the data type is supported.</summary>
        [DefaultValue(true)]
        public bool Supported { get; set; }

        /// <summary>Gets or sets the required alignment for the data type.</summary>
        public uint Alignment { get; set; }
        /// <summary>Indicates whether the data type has a specified alignment.</summary>
        [XmlIgnore]
        public bool AlignmentSpecified { get; set; }

        /// <summary>Gets or sets the maximum supported capacity for the data type.</summary>
        public uint MaxCapacity { get; set; }
        /// <summary>Indicates whether the data type has a specified maximum capacity.</summary>
        [XmlIgnore]
        public bool MaxCapacitySpecified { get; set; }

        /// <summary>Gets or sets the default capacity for the data type.</summary>
        public uint DefaultCapacity { get; set; }
        /// <summary>Indicates whether the data type has a specified default capacity.</summary>
        [XmlIgnore]
        public bool DefaultCapacitySpecified { get; set; }

        /// <summary>Gets or sets the header kind.</summary>
        public HeaderKind Header { get; set; }
        /// <summary>Indicates whether the data type has a specified header kind.</summary>
        [XmlIgnore]
        public bool HeaderSpecified { get; set; }

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="TargetDataType"/> class.</summary>
        public TargetDataType()
        {
            Supported = true;
        }

        #endregion
    }
}
