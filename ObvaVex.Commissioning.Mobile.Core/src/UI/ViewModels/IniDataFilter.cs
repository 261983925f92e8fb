using System.Collections.Generic;
using ObvaVex.Commissioning;
using ObvaVex.Targeting;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class IniDataFilter
    {
        public bool IsCustom { get; set; }

        public bool IsHidden { get; set; }

        public string FilterKey { get; set; }

        public string FilterName { get; set; }

        public VisualizationType VisualizationType { get; set; }

        public List<IniDataAssociation> DataAssociation { get; set; }

        /// <summary>
        /// Reads one data.ini section into a filter and adds it to <paramref name="newFilters"/>, as
        /// <see cref="LogManagementViewModel.ReadConfiguration"/> reads each section.
        /// </summary>
        public static void ParseSectionsFromINI(string section, INIFile dataIniFile, INIFile enDescIniFile, INIFile langDescIniFile, DataIniKind dataIniKind, List<IniDataFilter> newFilters)
        {
            LogManagementViewModel.ReadConfiguration(new[] { section }, dataIniFile, enDescIniFile, langDescIniFile, dataIniKind, newFilters);
        }
    }
}
