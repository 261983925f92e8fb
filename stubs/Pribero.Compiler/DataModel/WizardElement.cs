// Stand-in for the vendor library Pribero.Compiler (not on NuGet), written from its callers.
using System.Xml.Serialization;

namespace Pribero.Compiler.DataModel
{
    /// <summary>
    /// An element of a <see cref="WizardPage"/>, with the actions that selecting it runs.
    /// </summary>
    public abstract class WizardElement
    {
        /// <summary>Gets or sets the condition on parameter values that shows the element (as <c>Par1 == 1</c>); always shown when empty.</summary>
        [XmlAttribute]
        public string Visibility { get; set; }

        /// <summary>Gets or sets the actions run in order when the element is selected.</summary>
        [XmlElement("Action")]
        public WizardAction[] Actions { get; set; }
    }

    /// <summary>
    /// A title with a subtitle.
    /// </summary>
    public class WizardPageText : WizardElement
    {
        /// <summary>Gets or sets the title.</summary>
        [XmlAttribute]
        public string Title { get; set; }

        /// <summary>Gets or sets the subtitle.</summary>
        [XmlAttribute]
        public string Subtitle { get; set; }
    }

    /// <summary>
    /// A parameter with its value; without actions, selecting it sets the parameter to <see cref="Value"/>.
    /// </summary>
    public class WizardPageParam : WizardElement
    {
        /// <summary>Gets or sets the parameter's name.</summary>
        [XmlAttribute]
        public string Parameter { get; set; }

        /// <summary>Gets or sets the value that selecting the element writes.</summary>
        [XmlAttribute]
        public string Value { get; set; }
    }

    /// <summary>
    /// An image.
    /// </summary>
    public class WizardImage : WizardElement
    {
        /// <summary>Gets or sets the image file, relative to the wizard's folder.</summary>
        [XmlAttribute]
        public string Path { get; set; }
    }

    /// <summary>
    /// A button.
    /// </summary>
    public class WizardButton : WizardElement
    {
        /// <summary>Gets or sets the button's text.</summary>
        [XmlAttribute]
        public string Text { get; set; }
    }
}
