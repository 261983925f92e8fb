// Stand-in for the vendor library Pribero.Compiler (not on NuGet), written from its callers.
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Pribero.Compiler.DataModel;

namespace Pribero.Compiler.Helpers
{
    /// <summary>
    /// Reads ISAI project files (<see cref="ISAI_section_list"/>).
    /// </summary>
    public static class ISAIHelper
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ISAI_section_list));

        /// <summary>
        /// Loads the ISAI project file at <paramref name="xml"/> (a path, or the XML text itself when it starts with '&lt;').
        /// </summary>
        /// <returns>The project; null when the file is missing or is not an ISAI project.</returns>
        public static ISAI_section_list Load(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
                return null;

            try
            {
                bool isText = xml.TrimStart().StartsWith("<", StringComparison.Ordinal);
                if (!isText && !File.Exists(xml))
                    return null;

                using (TextReader text = isText ? (TextReader)new StringReader(xml) : new StreamReader(xml))
                using (XmlReader reader = XmlReader.Create(text))
                    return (ISAI_section_list)Serializer.Deserialize(reader);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is IOException || ex is UnauthorizedAccessException || ex is XmlException)
            {
                return null;
            }
        }
    }
}
