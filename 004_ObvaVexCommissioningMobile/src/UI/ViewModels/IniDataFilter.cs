using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Resources;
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
        /// Reads one data.ini section into a filter and adds it to <paramref name="newFilters"/>.
        /// </summary>
        /// <param name="section">The section (preset key).</param>
        /// <param name="dataIniFile">The data.ini file.</param>
        /// <param name="enDescIniFile">The default (english) descr.ini file.</param>
        /// <param name="langDescIniFile">The descr_xx.ini file of the current language.</param>
        /// <param name="dataIniKind">Where the ini comes from.</param>
        /// <param name="newFilters">The list receiving the filter.</param>
        public static void ParseSectionsFromINI(string section, INIFile dataIniFile, INIFile enDescIniFile, INIFile langDescIniFile, DataIniKind dataIniKind, List<IniDataFilter> newFilters)
        {
            Enum.TryParse(dataIniFile[section].FirstOrDefault(f => f.Item1.ToLower() == "type")?.Item2, true, out VisualizationType type);
            bool.TryParse(dataIniFile[section].FirstOrDefault(f => f.Item1.ToLower() == "iscustom")?.Item2, out bool iscustom);
            bool.TryParse(dataIniFile[section].FirstOrDefault(f => f.Item1.ToLower() == "ishidden")?.Item2, out bool ishidden);

            //Retrieve the section description
            string sectionDescription = GetSectionDescription(section, enDescIniFile, langDescIniFile);

            // IF Live is enabled generates another log for the whole parameter list
            if (type == VisualizationType.LIVE)
            {
                dataIniFile.Add(section, "log", CommissioningStrings.Parameters);
            }

            var filter = new IniDataFilter()
            {
                VisualizationType = type,
                FilterKey = section,
                FilterName = sectionDescription,
                IsCustom = iscustom,
                IsHidden = ishidden,
                DataAssociation = dataIniFile[section].Where(pair => pair.Item1.ToLower().EndsWith(".log") || pair.Item1.ToLower().Equals("log")).Select(logElem =>
                {
                    var key = logElem.Item1.ToLower().Split(new[] { ".log" }, StringSplitOptions.None).FirstOrDefault();
                    var logName = logElem.Item2;

                    List<string> ReadValues(string valueKey)
                    {
                        List<string> values = null;
                        if (dataIniFile[section]?.Any(elem => elem.Item1.ToLower().EndsWith(("." + valueKey).ToLower()) || elem.Item1.ToLower().Equals(valueKey.ToLower())) == true)
                        {
                            values = String.Join(",", dataIniFile[section].Where(elem => elem.Item1.ToLower().Equals((key + "." + valueKey).ToLower()) || elem.Item1.ToLower().Equals(valueKey.ToLower())).Select(elem => elem.Item2).ToList()).Split(',').ToList();
                        }
                        return values;
                    }

                    //Get the description for the log
                    string lgDesc = GetVarDescription(section + "." + key, enDescIniFile, langDescIniFile) ?? logName;

                    //Retrieve the used vars/parameters from log, a) check for a section-specific variablelist, b)take a common list, or c) take empty list (none to be shown)
                    var varsData = ReadValues("vars");
                    if (varsData == null && type != VisualizationType.LIVE)
                    {
                        varsData = MobileWorkspace.Current?.CurrentCommissioningInfo?.Layouts?.Where(l => l.Type == CommissioningLayoutType.Log && l.Name.Trim() == logName.Trim()).SelectMany(l => l.Parameters).Select(p => p.Name).Distinct().ToList();
                    }
                    var varsDict = (varsData ?? new List<string>()).ToDictionary(var => logName + "." + var, var => var);
                    var varsMod = (ReadValues("varsmodified") ?? new List<string>()).ToDictionary(varMod => logName + "." + varMod, varMod => varMod);
                    var varsDesc = ReadValues("varsdesc") ?? new List<string>();
                    var varsLbls = GetVarDescription(section + "." + key + ".vars", enDescIniFile, langDescIniFile)?.Split(',').ToList() ?? GetVarDescription(section + ".vars", enDescIniFile, langDescIniFile)?.Split(',').ToList() ?? new List<string>();
                    var colors = ReadValues("colors") ?? new List<string>();
                    var maxs = ReadValues("maxs") ?? new List<string>();
                    var mins = ReadValues("mins") ?? new List<string>();

                    //Addition for the segmentation of a bool variable into subsets
                    var subsetVars = (ReadValues("subsetvars") ?? new List<string>()).ToDictionary(subsetVar => logName + "." + subsetVar, subsetVar => subsetVar);

                    //AutoSample list, those variables for which the sampling should be done directly without any interpolation (prepost)
                    var varsAutoSmpl = ReadValues("autosample") ?? new List<string>();

                    //Usage of the rangevar field for the description (e.g. group description in colored area)
                    var varsRangeVarsData = ReadValues("rangevar") ?? new List<string>();
                    int count = 0;
                    var varsRangeVars = varsRangeVarsData.ToDictionary(e => $"{logName}.{e}.{count++}", e => e);

                    var varsRangeClrs = ReadValues("rangecolor") ?? new List<string>();

                    var varsRangeMaxs = ReadValues("rangemax") ?? new List<string>();

                    var varsRangeMins = ReadValues("rangemin") ?? new List<string>();

                    var varsStateVarsData = ReadValues("statevars") ?? new List<string>();
                    count = 0;
                    var varsStateVars = varsStateVarsData.ToDictionary(e => $"{logName}.{e}.{count++}", e => e);

                    var varsStateLabels = GetVarDescription(section + "." + key + ".statevars", enDescIniFile, langDescIniFile)?.Split(',').ToList() ?? GetVarDescription(section + ".statevars", enDescIniFile, langDescIniFile)?.Split(',').ToList() ?? new List<string>();

                    var varsStateClrs = ReadValues("statecolors") ?? new List<string>();

                    var varsStateLogics = ReadValues("statelogics") ?? new List<string>();

                    var result = new IniDataAssociation()
                    {
                        LogName = logName,
                        Description = lgDesc,
                        DataIniKind = dataIniKind,
                        Vars = varsDict,
                        Labels = LogManagementViewModel.alk(varsDict, varsLbls),
                        Colors = LogManagementViewModel.alk(varsDict, colors),
                        Maxs = LogManagementViewModel.alk(varsDict, maxs),
                        Mins = LogManagementViewModel.alk(varsDict, mins),
                        SubsetVars = subsetVars,
                        VarsMod = varsMod,
                        VarsDesc = LogManagementViewModel.alk(varsMod, varsDesc),
                        AutoSample = LogManagementViewModel.alk(varsDict, varsAutoSmpl),
                        AreasRefs = varsRangeVars,
                        AreasColors = LogManagementViewModel.alk(varsRangeVars, varsRangeClrs),
                        AreasMaxs = LogManagementViewModel.alk(varsRangeVars, varsRangeMaxs),
                        AreasMins = LogManagementViewModel.alk(varsRangeVars, varsRangeMins),
                        StateRefs = varsStateVars,
                        StateLabels = LogManagementViewModel.alk(varsStateVars, varsStateLabels),
                        StateColors = LogManagementViewModel.alk(varsStateVars, varsStateClrs),
                        StateLogics = LogManagementViewModel.alk(varsStateVars, varsStateLogics),
                    };

                    //Replace the elements list with the data elements list to keep same index of subset vars, with elements from the data elements list 
                    if (type == VisualizationType.LIVE)
                    {
                        result.Vars = result.Vars?.Where(v => EvaluateElements(v.Value, dataIniFile[section].SelectMany(elem => elem.Item2.Split(',')).ToList())).ToDictionary(v => v.Key, v => v.Value);
                        result.AreasRefs = result.AreasRefs?.Where(v => EvaluateElements(v.Value, dataIniFile[section].SelectMany(elem => elem.Item2.Split(',')).ToList())).ToDictionary(v => v.Key, v => v.Value);
                    }
                    return result;
                }).ToList(),
            };
            newFilters.Add(filter);
        }

        private static string GetSectionDescription(string sectionKey, INIFile enDescIniFile, INIFile langDescIniFile)
        {
            string description = sectionKey;

            if (langDescIniFile.Source.SelectMany(s => s.Value).Any(f => f.Item1 == sectionKey))
            {
                var langDesc = langDescIniFile.Source.SelectMany(s => s.Value).First(f => f.Item1 == sectionKey).Item2;
                if (!String.IsNullOrWhiteSpace(langDesc))
                {
                    description = langDesc;
                }
            }
            else if (enDescIniFile.Source.SelectMany(s => s.Value).Any(f => f.Item1 == sectionKey))
            {
                var enDesc = enDescIniFile.Source.SelectMany(s => s.Value).First(f => f.Item1 == sectionKey).Item2;
                if (!String.IsNullOrWhiteSpace(enDesc))
                {
                    description = enDesc;
                }
            }
            return description;
        }

        private static string GetVarDescription(string varKey, INIFile enDescIniFile, INIFile langDescIniFile)
        {
            string desc = null;
            var langDesc = langDescIniFile.Source.SelectMany(s => s.Value).FirstOrDefault(f => f.Item1.ToLower() == varKey.ToLower())?.Item2;
            if (langDesc != null && !String.IsNullOrWhiteSpace(langDesc))
            {
                desc = langDesc;
            }
            else
            {
                var enDesc = enDescIniFile.Source.SelectMany(s => s.Value).FirstOrDefault(f => f.Item1.ToLower() == varKey.ToLower())?.Item2;
                if (enDesc != null && !String.IsNullOrWhiteSpace(enDesc))
                {
                    desc = enDesc;
                }
            }
            return desc;
        }

        private static bool EvaluateElements<T>(T val, List<T> availableElements)
        {
            return ((object)val == null ||
                    (val as string)?.Split(',').All(e => availableElements.Select(elem => elem as string).Contains(e)) == true ||
                    (val as string)?.Split(',').All(e => ((string)(object)e).StartsWith("$")) == true);
        }
    }
}
