namespace ObvaVex.Targeting
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml.Serialization;

    public sealed class TargetSegment
    {
        #region Constants

        /// <summary>Represents the default alignment for a segment (in bytes).</summary>
        public const uint DEFAULT_ALIGNMENT = 8;

        #endregion

        #region Properties

        /// <summary>Gets or sets the segment name.</summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>Indicates whether the segment is supported.</summary>
        [DefaultValue(true)]
        public bool Supported { get; set; } = true;

        /// <summary>Gets or sets the segment alignment.</summary>
        [DefaultValue(DEFAULT_ALIGNMENT)]
        public uint Alignment { get; set; } = DEFAULT_ALIGNMENT;

        /// <summary>Contains the segment channels information.</summary>
        [XmlArrayItem("Range", IsNullable = false)]
        public TargetChannelRange[] Channels { get; set; } = EmptyChannels;

        /// <summary>Gets the segment maximum size.</summary>
        [XmlIgnore]
        public uint MaxSize
        {
            get
            {
                if (ChannelsSpecified == true)
                {
                    uint tmpSize = 0;

                    foreach (TargetChannelRange channel in Channels)
                        tmpSize += channel.Length * channel.Size;

                    return tmpSize;
                }
                else if (MaxSizes.IsNullOrEmpty() == false) return MaxSizes.Max();

                else return 0;
            }
        }

        /// <summary>Gets the maximum supported program sizes.</summary>
        [XmlElement("MaxSize")]
        public uint[] MaxSizes
        {
            get
            {
                if (maxSizes == null) maxSizes = new uint[0];
                return maxSizes;
            }
            set { maxSizes = value; }
        }

        /// <summary>Gets or sets the reserved size (e.g. in NVDSP/NVP segment defined in matrix file, that occupies a part in the memory).</summary>
        [DefaultValue(0)]
        public uint ReservedSize { get; set; }

        /// <summary>Indicates whether the segment has specified maximum sizes.</summary>
        [XmlIgnore]
        public bool MaxSizesSpecified { get { return maxSizesSpecified || ChannelsSpecified == true; } set { maxSizesSpecified = value; } }

        /// <summary>Indicates whether the segment has specified channels.</summary>
        [XmlIgnore]
        public bool ChannelsSpecified { get; set; }

        /// <summary>Gets the minimum supported write time.</summary>
        [XmlIgnore]
        public Duration MinWriteTime => minWriteTime;
        /// <summary>Indicates whether the segment has a specified minimum write time.</summary>
        [XmlIgnore]
        public bool MinWriteTimeSpecified { get; set; }
        /// <summary>Gets or sets the minimum write time in the XML schema format.</summary>
        [XmlElement("MinWriteTime")]
        [Browsable(false)]
        public string MinWriteTimeText
        {
            get { return minWriteTime.ToString(); }
            set { MinWriteTimeSpecified = Duration.TryParse(value, out minWriteTime); }
        }

        #endregion

        #region Attributes

        private uint[] maxSizes;
        private bool maxSizesSpecified;
        private Duration minWriteTime;

        private static readonly TargetChannelRange[] EmptyChannels = new TargetChannelRange[0];

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="TargetSegment"/> class.</summary>
        public TargetSegment()
        {
        }

        #endregion

        #region Methods

        /// <summary>Gets the ranges of a given type in this segment.</summary>
        public TargetChannelRange GetChannelsRange(string type)
        {
            return Channels.FirstOrDefault(item => item.Type == type);
        }

        #endregion
    }
}
