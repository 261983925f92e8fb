using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace ObvaVex.Utils
{
    /// <summary>Helpers to read what an assembly embeds.</summary>
    public static class AssemblyUtils
    {
        /// <summary>The embedded XML resource whose name ends with <paramref name="fileName"/>; null when there is none.</summary>
        public static XDocument GetEmbeddedXml(Assembly assembly, string fileName)
        {
            string name = assembly.GetManifestResourceNames().FirstOrDefault(item => item.EndsWith(fileName, StringComparison.OrdinalIgnoreCase));
            if (name == null)
                return null;
            using (Stream stream = assembly.GetManifestResourceStream(name))
                return XDocument.Load(stream);
        }
    }
}
