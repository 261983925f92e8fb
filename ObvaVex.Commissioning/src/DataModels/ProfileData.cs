namespace ObvaVex.Commissioning.DataModels {
    using ObvaVex.Targeting;
    using ObvaVex.Utils;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// An XML data model of a profile: a named set of parameters, with their access, and the passwords that open it.
    /// </summary>
    [XmlRoot("Profile")]
    public class ProfileData : SecuredData<ProfileData> {

        /// <summary>
        /// The profile name.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string Name;

        /// <summary>
        /// The profile type.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(ProfileType.Standard)]
        public ProfileType Type;

        /// <summary>
        /// The name of the parameter that holds the profile password.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string Password;

        /// <summary>
        /// The password asked to clone a device with this profile.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string CloningPassword;

        /// <summary>
        /// The application the profile was made for.
        /// </summary>
        [XmlElement]
        [DefaultValue(null)]
        public ApplicationInfo Info;

        /// <summary>
        /// The profile name in each language (two-letter language code, lower case).
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> LocalizedNames;

        /// <summary>
        /// <see cref="LocalizedNames"/> as XML elements.
        /// </summary>
        [XmlArray("LocalizedNames")]
        [XmlArrayItem("Name")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public LocalizedName[] LocalizedNamesItems {
            get { return LocalizedNames?.Select(item => new LocalizedName { Language = item.Key, Text = item.Value }).ToArray(); }
            set { LocalizedNames = value?.Where(item => item.Language != null).GroupBy(item => item.Language).ToDictionary(group => group.Key, group => group.Last().Text); }
        }

        /// <summary>
        /// The parameters of the profile.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Parameter")]
        public ParameterData[] Parameters = new ParameterData[0];

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ProfileData() {
        }

        /// <summary>
        /// Creates a new instance with a specified name.
        /// </summary>
        /// <param name="name">The profile name.</param>
        public ProfileData(string name) {
            Name = name;
        }

        /// <summary>
        /// A profile name in one language.
        /// </summary>
        public class LocalizedName {
            /// <summary>
            /// The two-letter language code.
            /// </summary>
            [XmlAttribute]
            public string Language;

            /// <summary>
            /// The name in that language.
            /// </summary>
            [XmlText]
            public string Text;
        }
    }
}
