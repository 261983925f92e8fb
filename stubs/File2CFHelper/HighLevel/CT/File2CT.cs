// Stand-in for the vendor library File2CFHelper (not on NuGet), written from its callers.
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace File2CFHelper.HighLevel.CT
{
    /// <summary>
    /// A text file (.2ct): the languages and, in each, the texts of the keys. The stand-in reads this XML rendering:
    /// <code>
    /// &lt;File2CT&gt;
    ///   &lt;Language Id="0" ISOName="en"&gt;
    ///     &lt;Key Name="SetPoint"&gt;&lt;Translation Id="0" Description="Set point"/&gt;&lt;/Key&gt;
    ///   &lt;/Language&gt;
    /// &lt;/File2CT&gt;
    /// </code>
    /// </summary>
    public class File2CT
    {
        /// <summary>The languages of the file.</summary>
        public LanguagesDefinition LanguagesDefinition { get; private set; } = new LanguagesDefinition();

        /// <summary>
        /// Loads a file.
        /// </summary>
        /// <param name="path">Path of the file.</param>
        /// <exception cref="InvalidDataException">The file is not a text file.</exception>
        public void Load(string path)
        {
            XElement root = XDocument.Load(path).Root;
            if (root == null || root.Name.LocalName != "File2CT")
                throw new InvalidDataException($"{path} is not a 2CT file");

            var definition = new LanguagesDefinition();
            int index = 0;
            foreach (XElement l in root.Elements("Language"))
            {
                var language = new LanguageDefinition { ISOName = XmlRead.Text(l, "ISOName") };
                foreach (XElement k in l.Elements("Key"))
                {
                    var key = new LanguageKey { Name = XmlRead.Text(k, "Name") };
                    int translationIndex = 0;
                    foreach (XElement t in k.Elements("Translation"))
                    {
                        int id = XmlRead.Int(t, "Id", translationIndex++);
                        key.Translations[id] = new KeyTranslation { Description = XmlRead.Text(t, "Description") ?? string.Empty };
                    }
                    language.Keys[key.Name] = key;
                }
                definition.Languages[XmlRead.Int(l, "Id", index++)] = language;
            }
            LanguagesDefinition = definition;
        }
    }

    /// <summary>The languages of a text file.</summary>
    public class LanguagesDefinition
    {
        /// <summary>The languages, by id, in file order.</summary>
        public Dictionary<int, LanguageDefinition> Languages { get; } = new Dictionary<int, LanguageDefinition>();
    }

    /// <summary>A language of a text file.</summary>
    public class LanguageDefinition
    {
        /// <summary>ISO name of the language.</summary>
        public string ISOName { get; set; }

        /// <summary>The keys, by name, in file order.</summary>
        public Dictionary<string, LanguageKey> Keys { get; } = new Dictionary<string, LanguageKey>();
    }

    /// <summary>A key of a language and its texts.</summary>
    public class LanguageKey
    {
        /// <summary>Name of the key (the variable name).</summary>
        public string Name { get; set; }

        /// <summary>The texts, by id, in file order.</summary>
        public Dictionary<int, KeyTranslation> Translations { get; } = new Dictionary<int, KeyTranslation>();
    }

    /// <summary>A text of a key.</summary>
    public class KeyTranslation
    {
        /// <summary>The text.</summary>
        public string Description { get; set; }
    }
}
