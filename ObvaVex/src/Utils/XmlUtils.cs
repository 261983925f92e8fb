using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ObvaVex.Utils
{
    /// <summary>XML serialization helpers over <see cref="XmlSerializer"/>.</summary>
    public static class XmlUtils
    {
        /// <summary>Reads a <typeparamref name="T"/> from the XML file at <paramref name="filePath"/>.</summary>
        public static T FromXml<T>(string filePath)
        {
            using (FileStream stream = File.OpenRead(filePath))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        /// <summary>Reads a <typeparamref name="T"/> from XML bytes.</summary>
        public static T FromXml<T>(byte[] buffer)
        {
            using (var stream = new MemoryStream(buffer))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        /// <summary>Reads a <typeparamref name="T"/> from an element.</summary>
        public static T FromXml<T>(XElement element)
        {
            using (XmlReader reader = element.CreateReader())
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        /// <summary>Writes <paramref name="value"/> as XML to <paramref name="filePath"/>.</summary>
        public static void ToXml(object value, string filePath, bool indent = true, bool omitXmlDeclaration = false, bool omitNamespaces = false)
        {
            var settings = new XmlWriterSettings { Indent = indent, OmitXmlDeclaration = omitXmlDeclaration, Encoding = new UTF8Encoding(false) };
            using (XmlWriter writer = XmlWriter.Create(filePath, settings))
                Serialize(value, writer, omitNamespaces);
        }

        /// <summary>Writes <paramref name="value"/> as an XML document.</summary>
        public static XDocument ToXml(object value)
        {
            var document = new XDocument();
            using (XmlWriter writer = document.CreateWriter())
                Serialize(value, writer, false);
            return document;
        }

        private static void Serialize(object value, XmlWriter writer, bool omitNamespaces)
        {
            var serializer = new XmlSerializer(value.GetType());
            if (omitNamespaces)
                serializer.Serialize(writer, value, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
            else
                serializer.Serialize(writer, value);
        }
    }
}
