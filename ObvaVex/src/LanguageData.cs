using System;
using System.Xml.Serialization;
using ObvaVex.Utils;

namespace ObvaVex
{
    /// <summary>
    /// The texts of one language, as stored in a language file: XML <c>&lt;Language Name="it"&gt;</c> with one
    /// <c>&lt;Value Name="item"&gt;text&lt;/Value&gt;</c> per translated item. The default language has an empty name.
    /// </summary>
    [XmlRoot("Language")]
    public class LanguageData
    {
        /// <summary>The language name (an ISO code such as "it"); empty for the default language.</summary>
        [XmlAttribute]
        public string Name { get; set; }

        private LanguageValue[] values = Array.Empty<LanguageValue>();

        /// <summary>The translated texts; never null (an empty array when there are none).</summary>
        [XmlElement("Value")]
        public LanguageValue[] Values
        {
            get => values;
            set => values = value ?? Array.Empty<LanguageValue>();
        }

        /// <summary>Reads a language from the XML bytes of a language file; throws if they are not one.</summary>
        public static LanguageData Load(byte[] buffer)
        {
            return XmlUtils.FromXml<LanguageData>(buffer);
        }
    }
}
