namespace ObvaVex.Commissioning.DataModels {
    using ObvaVex.Commissioning.BusinessModels;
    using ObvaVex.Targeting;
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// An XML data model of a parameter: its definition (kind, limits, attributes, tags) and a value. Configurations
    /// and profiles keep lists of these; two instances with the same name (ignoring case) are equal.
    /// </summary>
    public class ParameterData : IEquatable<ParameterData> {

        /// <summary>
        /// The parameter name.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string Name { get; set; }

        /// <summary>
        /// The value, as text.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string Value { get; set; }

        /// <summary>
        /// The data kind of the value.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(DataKind.None)]
        public DataKind DataKind { get; set; }

        /// <summary>
        /// The target attributes of the parameter.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Attribute")]
        public ParameterAttributes[] Attributes { get; set; }

        /// <summary>
        /// The legacy attributes of the parameter.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Attribute")]
        public LegacyParameterAttributes[] LegacyAttributes { get; set; }

        /// <summary>
        /// The tags (categories), comma separated.
        /// </summary>
        [XmlAttribute("Tags")]
        [DefaultValue(null)]
        public string TagsString { get; set; }

        /// <summary>
        /// The tags (categories) read from <see cref="TagsString"/>.
        /// </summary>
        [XmlIgnore]
        public string[] Tags {
            get {
                return string.IsNullOrWhiteSpace(TagsString) ? new string[0] :
                    TagsString.Split(',').Select(item => item.Trim()).Where(item => item.Length != 0).ToArray();
            }
            set {
                TagsString = value == null || value.Length == 0 ? null : string.Join(",", value);
            }
        }

        /// <summary>
        /// Indicates whether the parameter can only be read.
        /// </summary>
        [XmlAttribute]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Determines if <see cref="ReadOnly"/> is written.
        /// </summary>
        [XmlIgnore]
        public bool ReadOnlySpecified { get; set; }

        /// <summary>
        /// The name of the parameter that shows or hides this one.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string Visibility { get; set; }

        /// <summary>
        /// The description of the parameter.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string Description { get; set; }

        /// <summary>
        /// The default value, as text.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string DefaultValue { get; set; }

        /// <summary>
        /// The unit of measure identifier.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string UoM { get; set; }

        /// <summary>
        /// The unit of measure symbol shown to the user.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string UoMSymbol { get; set; }

        /// <summary>
        /// The ISAI unit of measure code.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(0)]
        public int ISAI_UoM { get; set; }

        /// <summary>
        /// The lower limit: a number, or the name of the parameter that gives it.
        /// </summary>
        [XmlAttribute("Min")]
        [DefaultValue(null)]
        public string MinLimit { get; set; }

        /// <summary>
        /// The upper limit: a number, or the name of the parameter that gives it.
        /// </summary>
        [XmlAttribute("Max")]
        [DefaultValue(null)]
        public string MaxLimit { get; set; }

        /// <summary>
        /// The lower limit when <see cref="MinLimit"/> is a number; null otherwise.
        /// </summary>
        [XmlIgnore]
        public double? Min {
            get { return ParseLimit(MinLimit); }
        }

        /// <summary>
        /// The upper limit when <see cref="MaxLimit"/> is a number; null otherwise.
        /// </summary>
        [XmlIgnore]
        public double? Max {
            get { return ParseLimit(MaxLimit); }
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ParameterData() {
        }

        /// <summary>
        /// Creates a new instance with a specified name.
        /// </summary>
        /// <param name="name">The parameter name.</param>
        public ParameterData(string name) {
            Name = name;
        }

        /// <summary>
        /// Creates a copy of another parameter data model.
        /// </summary>
        /// <param name="other">The data model to copy.</param>
        public ParameterData(ParameterData other) {
            Name = other.Name;
            Value = other.Value;
            DataKind = other.DataKind;
            Attributes = other.Attributes?.ToArray();
            LegacyAttributes = other.LegacyAttributes?.ToArray();
            TagsString = other.TagsString;
            ReadOnly = other.ReadOnly;
            ReadOnlySpecified = other.ReadOnlySpecified;
            Visibility = other.Visibility;
            Description = other.Description;
            DefaultValue = other.DefaultValue;
            UoM = other.UoM;
            UoMSymbol = other.UoMSymbol;
            ISAI_UoM = other.ISAI_UoM;
            MinLimit = other.MinLimit;
            MaxLimit = other.MaxLimit;
        }

        /// <summary>
        /// Reads a numeric limit.
        /// </summary>
        /// <param name="limit">The limit text.</param>
        /// <returns>The number, or null when the text is not a number.</returns>
        internal static double? ParseLimit(string limit) {
            if (double.TryParse(limit, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                return value;
            return null;
        }

        /// <summary>
        /// Two parameter data models are equal when their names are (ignoring case).
        /// </summary>
        public bool Equals(ParameterData other) {
            return other is object && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj) {
            return Equals(obj as ParameterData);
        }

        /// <inheritdoc/>
        public override int GetHashCode() {
            return Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
        }

        /// <inheritdoc/>
        public override string ToString() {
            return Name;
        }
    }
}
