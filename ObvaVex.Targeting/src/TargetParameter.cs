namespace ObvaVex.Targeting
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    public sealed class TargetParameter
    {
        #region Properties

        /// <summary>Gets or sets the parameter name.</summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>Indicates whether the parameter is supported.</summary>
        [DefaultValue(true)]
        public bool Supported { get; set; }

        /// <summary>Gets or sets the maximum number supported for the parameter.</summary>
        public int MaxNumber { get; set; }
        /// <summary>Indicates whether the parameter has a specified maximum number.</summary>
        [XmlIgnore]
        public bool MaxNumberSpecified { get; set; }

        /// <summary>Gets the minimum supported time.</summary>
        [XmlIgnore]
        public Duration MinTime => minTime;
        /// <summary>Indicates whether the parameter has a specified minimum time.</summary>
        [XmlIgnore]
        public bool MinTimeSpecified { get; set; }
        /// <summary>Gets or sets the minimum time in the XML schema format.</summary>
        [XmlElement("MinTime")]
        [Browsable(false)]
        public string MinTimeText
        {
            get { return minTime.ToString(); }
            set { MinTimeSpecified = Duration.TryParse(value, out minTime); }
        }

        /// <summary>Gets the maximum supported time.</summary>
        [XmlIgnore]
        public Duration MaxTime => maxTime;
        /// <summary>Indicates whether the parameter has a specified maximum time.</summary>
        [XmlIgnore]
        public bool MaxTimeSpecified { get; set; }
        /// <summary>Gets or sets the maximum time in the XML schema format.</summary>
        [XmlElement("MaxTime")]
        [Browsable(false)]
        public string MaxTimeText
        {
            get { return maxTime.ToString(); }
            set { MaxTimeSpecified = Duration.TryParse(value, out maxTime); }
        }

        /// <summary>Gets the time resolution.</summary>
        [XmlIgnore]
        public Duration Resolution => resolution;
        /// <summary>Indicates whether the parameter has a specified time resolution.</summary>
        [XmlIgnore]
        public bool ResolutionSpecified { get; set; }
        /// <summary>Gets or sets the time resolution in the XML schema format.</summary>
        [XmlElement("Resolution")]
        [Browsable(false)]
        public string ResolutionText
        {
            get { return resolution.ToString(); }
            set { ResolutionSpecified = Duration.TryParse(value, out resolution); }
        }

        /// <summary>Gets or sets a value representing the minimum supported integer value.</summary>
        public int MinValue { get; set; }
        /// <summary>Gets or sets a value representing the maximum supported integer value.</summary>
        public int MaxValue { get; set; }
        /// <summary>Indicates whether the minimum value property is set.</summary>
        [XmlIgnore]
        public bool MinValueSpecified { get; set; }
        /// <summary>Indicates whether the maximum value property is set.</summary>
        [XmlIgnore]
        public bool MaxValueSpecified { get; set; }

        #endregion

        #region Attributes

        private Duration minTime;
        private Duration maxTime;
        private Duration resolution;

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="TargetParameter"/> class.</summary>
        public TargetParameter()
        {
            Supported = true;
        }

        #endregion
    }
}
