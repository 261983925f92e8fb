// Stand-in for the vendor library Pribero.Compiler (not on NuGet), written from its callers.
using System.Xml.Serialization;

namespace Pribero.Compiler.DataModel
{
    /// <summary>
    /// What a <see cref="WizardAction"/> does.
    /// </summary>
    public enum ActionType
    {
        /// <summary>Saves the device's values as a configuration named <see cref="WizardAction.Value"/> (asked when empty).</summary>
        Save,

        /// <summary>Applies the configuration file <see cref="WizardAction.Value"/>.</summary>
        Load,

        /// <summary>Compares the device with the configuration file <see cref="WizardAction.Value"/> and exports the differences.</summary>
        Compare,

        /// <summary>Writes <see cref="WizardAction.Value"/> into <see cref="WizardAction.Param"/>, or lets the user edit it when the value is empty.</summary>
        Parameter,

        /// <summary>The name older wizard files give <see cref="Parameter"/>.</summary>
        Set = Parameter,

        /// <summary>Exports the parameter list.</summary>
        Export,

        /// <summary>Writes <see cref="WizardAction.Value"/> (false when empty) into <see cref="WizardAction.Param"/> (the wizard status when empty) and goes home.</summary>
        WriteParam,

        /// <summary>Opens the document <see cref="WizardAction.Value"/> of the wizard's folder.</summary>
        Download,

        /// <summary>Opens the web address <see cref="WizardAction.Value"/>.</summary>
        Link,

        /// <summary>Opens the page whose <see cref="WizardPage.ID"/> is <see cref="WizardAction.Value"/>.</summary>
        Tab,
    }

    /// <summary>
    /// An action that selecting a <see cref="WizardElement"/> runs.
    /// </summary>
    public class WizardAction
    {
        /// <summary>Gets or sets what the action does.</summary>
        [XmlAttribute]
        public ActionType Type { get; set; }

        /// <summary>Gets or sets the parameter the action works on.</summary>
        [XmlAttribute]
        public string Param { get; set; }

        /// <summary>Gets or sets the action's value: a parameter value, a file, an address or a page, after <see cref="Type"/>.</summary>
        [XmlAttribute]
        public string Value { get; set; }
    }
}
