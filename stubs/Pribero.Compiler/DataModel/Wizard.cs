// Stand-in for the vendor library Pribero.Compiler (not on NuGet), written from its callers.
using System.Xml.Serialization;

namespace Pribero.Compiler.DataModel
{
    /// <summary>
    /// A configuration wizard, as the content package's wizard.xml describes it: global settings and pages.
    /// </summary>
    /// <example>
    /// <code>
    /// &lt;Wizard&gt;
    ///   &lt;Global StartingPage="start" WizardStatus="WizardEnabled" /&gt;
    ///   &lt;Page ID="start" Type="List" Title="key" Description="key" Background="bg.png"&gt;
    ///     &lt;Text Title="key" Subtitle="key" Visibility="Par1 == 1" /&gt;
    ///     &lt;Param Parameter="Par1" Value="1" /&gt;
    ///     &lt;Image Path="image.png" /&gt;
    ///     &lt;Buttons&gt;
    ///       &lt;Button Text="key"&gt;&lt;Action Type="Tab" Value="next" /&gt;&lt;/Button&gt;
    ///     &lt;/Buttons&gt;
    ///   &lt;/Page&gt;
    /// &lt;/Wizard&gt;
    /// </code>
    /// </example>
    [XmlRoot("Wizard")]
    public class Wizard
    {
        /// <summary>Gets or sets the settings that hold for the whole wizard.</summary>
        [XmlElement("Global")]
        public WizardGlobal Global { get; set; }

        /// <summary>Gets or sets the pages, in their order.</summary>
        [XmlElement("Page")]
        public WizardPage[] Pages { get; set; }
    }

    /// <summary>
    /// The settings that hold for a whole <see cref="Wizard"/>.
    /// </summary>
    public class WizardGlobal
    {
        /// <summary>Gets or sets the <see cref="WizardPage.ID"/> of the first page; the first page when empty.</summary>
        [XmlAttribute]
        public string StartingPage { get; set; }

        /// <summary>Gets or sets the name of the BOOL parameter that enables the wizard and that a finished wizard writes.</summary>
        [XmlAttribute]
        public string WizardStatus { get; set; }
    }
}
