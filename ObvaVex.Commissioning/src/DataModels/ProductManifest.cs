using System.IO;
using System.Xml.Serialization;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.DataModels
{
    /// <summary>
    /// Describes a cloud content package of a product: which OEM, project, version and machine it is for, and which
    /// package revision it is. It is kept as an XML file beside the package and, once unpacked, in its folder.
    /// </summary>
    [XmlRoot("ProductManifest")]
    public class ProductManifest
    {
        #region Properties

        /// <summary>
        /// The OEM id.
        /// </summary>
        public string OemID { get; set; }

        /// <summary>
        /// The project id.
        /// </summary>
        public string ProjectID { get; set; }

        /// <summary>
        /// The project version.
        /// </summary>
        public string ProjectVersion { get; set; }

        /// <summary>
        /// The machine code.
        /// </summary>
        public string MachineCode { get; set; }

        /// <summary>
        /// The package revision code.
        /// </summary>
        public string PackageRevision { get; set; }

        /// <summary>
        /// The revision of the linked content, or null when the package has none.
        /// </summary>
        public string LinkedRevision { get; set; }

        /// <summary>
        /// The package's meaningful name (its description).
        /// </summary>
        public string PackageMeaningufulName { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Creates an empty manifest.
        /// </summary>
        /// <returns>The new manifest.</returns>
        public static ProductManifest Create()
        {
            return new ProductManifest();
        }

        /// <summary>
        /// Loads a manifest.
        /// </summary>
        /// <param name="filePath">The manifest file.</param>
        /// <returns>The manifest, or null when the path is empty, the file is missing or it is not a manifest.</returns>
        public static ProductManifest Load(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return null;
            try
            {
                return XmlUtils.FromXml<ProductManifest>(filePath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Saves the manifest, creating its folder when needed.
        /// </summary>
        /// <param name="filePath">The manifest file.</param>
        public void Save(string filePath)
        {
            string directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            XmlUtils.ToXml(this, filePath);
        }

        #endregion
    }
}
