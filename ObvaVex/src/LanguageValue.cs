using System.Xml.Serialization;

namespace ObvaVex
{
    /// <summary>One translated text of a language: the name of the item it belongs to (a parameter, a label) and its text.</summary>
    public class LanguageValue
    {
        /// <summary>The name of the translated item.</summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>The text in the language.</summary>
        [XmlText]
        public string Text { get; set; }

        /// <summary>Creates an empty value (for the XML serializer).</summary>
        public LanguageValue()
        {
        }

        /// <summary>Creates the value <paramref name="text"/> of the item <paramref name="name"/>.</summary>
        public LanguageValue(string name, string text)
        {
            Name = name;
            Text = text;
        }
    }
}
