namespace ObvaVex.Commissioning.DataModels {
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Base of a data model kept as an XML file that carries a SHA-256 hash of its content (the Hash attribute of the
    /// root element). Load rejects a file whose content no longer matches its hash; a file with no hash (written by
    /// hand or by an older tool) is loaded as it is.
    /// </summary>
    /// <typeparam name="T">The data model type.</typeparam>
    public abstract class SecuredData<T> where T : SecuredData<T>, new() {

        /// <summary>
        /// The hash of the content, hex digits; set by <see cref="Save"/>.
        /// </summary>
        [XmlAttribute("Hash")]
        [DefaultValue(null)]
        public string Hash;

        /// <summary>
        /// Reads a data model from an XML file and checks its hash.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <returns>The data model.</returns>
        /// <exception cref="InvalidDataException">The content doesn't match its hash.</exception>
        public static T Load(string path) {
            return Load(File.ReadAllBytes(path));
        }

        /// <summary>
        /// Reads a data model from XML bytes and checks its hash.
        /// </summary>
        /// <param name="content">The XML bytes.</param>
        /// <returns>The data model.</returns>
        /// <exception cref="InvalidDataException">The content doesn't match its hash.</exception>
        public static T Load(byte[] content) {
            T data = Deserialize(content);
            if (data.Hash != null && !string.Equals(data.Hash, ComputeHash(data), StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException($"The {typeof(T).Name} content doesn't match its hash.");
            return data;
        }

        /// <summary>
        /// Writes this data model with its hash as an XML file.
        /// </summary>
        /// <param name="path">The file path; its folder is created when missing.</param>
        /// <param name="force">Whether an existing file is overwritten.</param>
        /// <returns>False when the file exists and <paramref name="force"/> is false, so nothing was written.</returns>
        public bool Save(string path, bool force = false) {
            if (!force && File.Exists(path))
                return false;

            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);

            this.Hash = ComputeHash((T)this);
            File.WriteAllBytes(path, Serialize((T)this));
            return true;
        }

        /// <summary>
        /// Computes the hash of a data model over its serialized form without the hash, after one read-back, so that a
        /// saved and a loaded model give the same text.
        /// </summary>
        /// <param name="data">The data model.</param>
        /// <returns>The hash, hex digits.</returns>
        private static string ComputeHash(T data) {
            string hash = data.Hash;
            data.Hash = null;
            try {
                T copy = Deserialize(Serialize(data));
                copy.Hash = null;
                using (SHA256 sha = SHA256.Create()) {
                    StringBuilder text = new StringBuilder();
                    foreach (byte item in sha.ComputeHash(Serialize(copy)))
                        text.Append(item.ToString("X2"));
                    return text.ToString();
                }
            }
            finally {
                data.Hash = hash;
            }
        }

        /// <summary>
        /// Writes a data model as indented UTF-8 XML.
        /// </summary>
        private static byte[] Serialize(T data) {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (MemoryStream stream = new MemoryStream()) {
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                    new XmlSerializer(typeof(T)).Serialize(writer, data);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads a data model from XML bytes.
        /// </summary>
        private static T Deserialize(byte[] content) {
            using (MemoryStream stream = new MemoryStream(content))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }
}
