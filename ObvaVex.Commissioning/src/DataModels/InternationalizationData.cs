using System;
using System.Xml.Serialization;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.DataModels
{
    /// <summary>
    /// The translations of a project, as stored in an .sti18n file: XML <c>&lt;Internationalization&gt;</c> holding one
    /// <c>&lt;Language&gt;</c> element (a <see cref="LanguageData"/>) per language.
    /// </summary>
    [XmlRoot("Internationalization")]
    public class InternationalizationData
    {
        private LanguageData[] languages = Array.Empty<LanguageData>();

        /// <summary>The languages; never null (an empty array when there are none).</summary>
        [XmlElement("Language")]
        public LanguageData[] Languages
        {
            get => languages;
            set => languages = value ?? Array.Empty<LanguageData>();
        }

        /// <summary>Reads the translations from the .sti18n file at <paramref name="filePath"/>; throws if it is not one.</summary>
        public static InternationalizationData Load(string filePath)
        {
            return XmlUtils.FromXml<InternationalizationData>(filePath);
        }

        /// <summary>Writes the translations to <paramref name="filePath"/>, replacing the file.</summary>
        public void Save(string filePath)
        {
            XmlUtils.ToXml(this, filePath);
        }
    }
}
