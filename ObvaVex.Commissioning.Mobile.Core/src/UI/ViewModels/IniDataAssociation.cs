using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// One log of a data preset (data.ini section) with its variables and their display settings.
    /// Dictionaries are keyed "logName.variable" (areas and states: "logName.variable.index").
    /// </summary>
    public class IniDataAssociation
    {
        /// <summary>
        /// Name of the device log.
        /// </summary>
        public string LogName { get; set; }

        /// <summary>
        /// Translated description of the log.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Where the preset comes from (packet or personal copy).
        /// </summary>
        public DataIniKind DataIniKind { get; set; }

        /// <summary>
        /// Variables shown, key to variable name.
        /// </summary>
        public Dictionary<string, string> Vars { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Labels of the variables.
        /// </summary>
        public Dictionary<string, string> Labels { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Colours of the variables.
        /// </summary>
        public Dictionary<string, string> Colors { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Upper limits of the variables.
        /// </summary>
        public Dictionary<string, string> Maxs { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Lower limits of the variables.
        /// </summary>
        public Dictionary<string, string> Mins { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Variables split into bool subsets.
        /// </summary>
        public Dictionary<string, string> SubsetVars { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Variables with a custom description.
        /// </summary>
        public Dictionary<string, string> VarsMod { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Custom descriptions, keyed as <see cref="VarsMod"/>.
        /// </summary>
        public Dictionary<string, string> VarsDesc { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Variables sampled without interpolation.
        /// </summary>
        public Dictionary<string, string> AutoSample { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Reference variables of the coloured areas.
        /// </summary>
        public Dictionary<string, string> AreasRefs { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Colours of the areas.
        /// </summary>
        public Dictionary<string, string> AreasColors { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Upper bound variables of the areas.
        /// </summary>
        public Dictionary<string, string> AreasMaxs { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Lower bound variables of the areas.
        /// </summary>
        public Dictionary<string, string> AreasMins { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Reference variables of the state series.
        /// </summary>
        public Dictionary<string, string> StateRefs { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Labels of the state series.
        /// </summary>
        public Dictionary<string, string> StateLabels { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Colours of the state series.
        /// </summary>
        public Dictionary<string, string> StateColors { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Logic expressions of the state series.
        /// </summary>
        public Dictionary<string, string> StateLogics { get; set; } = new Dictionary<string, string>();
    }
}
