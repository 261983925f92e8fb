// Stand-in for the vendor library Pribero.Compiler (not on NuGet), written from its callers.
using System.Xml.Serialization;

namespace Pribero.Compiler.DataModel
{
    /// <summary>
    /// How a <see cref="WizardPage"/> shows its elements.
    /// </summary>
    public enum PageType
    {
        /// <summary>The elements one below the other.</summary>
        List,

        /// <summary>One image with its texts and parameters.</summary>
        Details,

        /// <summary>The differences between the device and the configuration file at <see cref="WizardPage.Path"/>.</summary>
        Compare,
    }

    /// <summary>
    /// A page of a <see cref="Wizard"/>. Texts are keys of the wizard's translations.
    /// </summary>
    public class WizardPage
    {
        /// <summary>Gets or sets the page's identifier, unique in its wizard.</summary>
        [XmlAttribute]
        public string ID { get; set; }

        /// <summary>Gets or sets how the page shows its elements.</summary>
        [XmlAttribute]
        public PageType Type { get; set; }

        /// <summary>Gets or sets the title.</summary>
        [XmlAttribute]
        public string Title { get; set; }

        /// <summary>Gets or sets the description under the title.</summary>
        [XmlAttribute]
        public string Description { get; set; }

        /// <summary>Gets or sets the background image, relative to the wizard's folder.</summary>
        [XmlAttribute]
        public string Background { get; set; }

        /// <summary>Gets or sets the configuration file that a <see cref="PageType.Compare"/> page compares, relative to the wizard's folder.</summary>
        [XmlAttribute]
        public string Path { get; set; }

        /// <summary>Gets or sets the elements of the page, in their order.</summary>
        [XmlElement("Text", typeof(WizardPageText))]
        [XmlElement("Param", typeof(WizardPageParam))]
        [XmlElement("Image", typeof(WizardImage))]
        [XmlElement("Button", typeof(WizardButton))]
        public WizardElement[] Elements { get; set; }

        /// <summary>Gets or sets the buttons at the foot of the page.</summary>
        [XmlArray("Buttons")]
        [XmlArrayItem("Button")]
        public WizardButton[] Buttons { get; set; }
    }
}
