/*
 * Computes the chart series for the selected data filter: names, labels, colors, curve styles,
 * point lists and axis ranges. GetSeries reads the filter's data associations into key-to-value
 * dictionaries and asks GenerateSerie for each variable's points. It then sets each series' axis
 * so boolean series sit in their own bands and numeric series use their own, a shared or a manual
 * range. The SerieViewModel objects from the previous call are reused unless their count changes
 * or hasChanges is set, and hasChanges is cleared when they are rebuilt. Any exception, such as a
 * duplicate dictionary key or a missing lookup key, makes it return null.
 */
#pragma warning disable CA1724 // Type names should not match namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Targeting;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels;

/// <summary>
/// Defines the <see cref="LogManagementViewModel" />.
/// </summary>
public partial class LogManagementViewModel : BaseMobileNavigableViewModel
{
    /// <summary>
    /// Defines the <see cref="GetSeries(List{SerieViewModel})" />.
    /// </summary>
    /// <param name="source">The <see cref="List{SerieViewModel}"/>.</param>
    /// <returns>The <see cref="List{SerieViewModel}"/>.</returns>
    private List<SerieViewModel>? GetSeries(List<SerieViewModel>? source)
    {
        try
        {
            List<SerieViewModel> result = source ?? new List<SerieViewModel>();

            // vars maps each association key to a variable name and skips blank names. The key
            // without its ".name" suffix is the log name passed to GenerateSerie. labelsDefinition
            // becomes null when empty, so the label lookup falls through to the defaults.
            Dictionary<string, string>? vars = SelectedDataFilter?.DataAssociation?.SelectMany(y => y.Vars).Where(y => !string.IsNullOrWhiteSpace(y.Value)).ToDictionary(item => item.Key, item => item.Value);
            Dictionary<string, string>? labels = SelectedDataFilter?.DataAssociation?.SelectMany(y => y.VarsMod).Where(y => !string.IsNullOrWhiteSpace(y.Value)).ToDictionary(item => item.Key, item => item.Value);
            Dictionary<string, string>? labelsDefinition = SelectedDataFilter?.DataAssociation?.SelectMany(y => y.VarsDesc).Where(y => !string.IsNullOrWhiteSpace(y.Value)).ToDictionary(item => item.Key, item => item.Value);
            labelsDefinition = labelsDefinition?.Values.Count > 0 ? labelsDefinition : null;
            // Default labels, limits, autosample flags and area settings are read only for
            // non-custom filters; a custom or null filter leaves them null.
            Dictionary<string, string>? labels_defaults = !(SelectedDataFilter?.IsCustom ?? true) ? SelectedDataFilter?.DataAssociation?.SelectMany(y => y.Labels).ToDictionary(item => item.Key, item => item.Value) : null;
            Dictionary<string, string>? colors = SelectedDataFilter?.DataAssociation?.SelectMany(y => y.Colors).Where(y => !string.IsNullOrWhiteSpace(y.Value)).ToDictionary(item => item.Key, item => item.Value);
            Dictionary<string, string>? maxs = !(SelectedDataFilter?.IsCustom ?? true) ? SelectedDataFilter?.DataAssociation?.SelectMany(y => y.Maxs).ToDictionary(item => item.Key, item => item.Value) : null;
            Dictionary<string, string>? mins = !(SelectedDataFilter?.IsCustom ?? true) ? SelectedDataFilter?.DataAssociation?.SelectMany(y => y.Mins).ToDictionary(item => item.Key, item => item.Value) : null;
            Dictionary<string, string>? autoSample = !(SelectedDataFilter?.IsCustom ?? true) ? SelectedDataFilter?.DataAssociation?.SelectMany(y => y.AutoSample).ToDictionary(item => item.Key, item => item.Value) : null;
            Dictionary<string, string>? area_refs = !(SelectedDataFilter?.IsCustom ?? true) ? SelectedDataFilter?.DataAssociation?.SelectMany(y => y.AreasRefs).ToDictionary(item => item.Key, item => item.Value) : null;
            Dictionary<string, string>? area_maxs = !(SelectedDataFilter?.IsCustom ?? true) ? SelectedDataFilter?.DataAssociation?.SelectMany(y => y.AreasMaxs).ToDictionary(item => item.Key, item => item.Value) : null;
            Dictionary<string, string>? area_mins = !(SelectedDataFilter?.IsCustom ?? true) ? SelectedDataFilter?.DataAssociation?.SelectMany(y => y.AreasMins).ToDictionary(item => item.Key, item => item.Value) : null;
            // At most seven series are built, which matches the seven DefaultColors, so
            // DefaultColors[i] below stays in range.
            int concurrency = Math.Min(vars?.Count() ?? 0, 7);

            // With no variables, one placeholder series with an empty name and a fully transparent
            // color is built.
            if (vars == null || vars.Count == 0)
            {
                vars = new Dictionary<string, string>() { { string.Empty, string.Empty } };
                colors = new() { { string.Empty, "#00000000" } };
                concurrency = 1;
            }

            // Existing series objects are kept while their number matches; a count change or a
            // filter change (hasChanges) replaces them. Clearing hasChanges here means
            // GetStateSeries, called after this in RefreshLive, no longer sees the flag.
            if (concurrency != result.Count || hasChanges)
            {
                hasChanges = false;
                result.Clear();
                for (int i = 0; i < concurrency; i++)
                {
                    result.Add(new());
                }
            }

            List<(int Index, string VariableName)> boolVariables = new();
            for (int i = 0; i < result.Count; i++)
            {
                // Dictionary order decides the series order: series i always takes the i-th vars
                // entry through ElementAt.
                Parameter? parameter = MobileWorkspace.Current?.Workspace?.Parameters?.FirstOrDefault(p => p?.Name?.Equals(vars?.ElementAt(i).Value) == true);
                result[i].Name = vars?.ElementAt(i).Value;

                // The label comes from the VarsDesc entry whose key matches the VarsMod entry
                // naming this variable. Failing that it comes from the default labels keyed by the
                // vars key, and finally from the variable name.
                int labelIndex = labels?.IndexOf(x => x.Value == vars?.ElementAt(i).Value) ?? -1;
                string? labelDefinition = labelIndex >= 0 && labelsDefinition?.ContainsKey(labels!.ElementAt(labelIndex).Key) == true ? labelsDefinition[labels.ElementAt(labelIndex).Key] : null;
                result[i].Label = labelDefinition == null ?
                                  (labels_defaults?.ContainsKey(vars?.ElementAt(i).Key!) == true ? labels_defaults[vars?.ElementAt(i).Key!] : result[i].Name) :
                                  labelDefinition;

                // Example: a vars entry "LOG1.Temp" → "Temp" passes log name "LOG1". Autosample is
                // on when the vars key appears in AutoSample.
                result[i].Source = GenerateSerie(result[i].Name, new() { vars?.ElementAt(i).Key?.Replace("." + vars?.ElementAt(i).Value, string.Empty) }, autoSample?.ContainsKey(vars?.ElementAt(i).Key!) == true);
                result[i].Color = colors?.ContainsKey(vars?.ElementAt(i).Key!) == true ? colors[vars?.ElementAt(i).Key!] : DefaultColors[i];
                result[i].Uom = parameter?.UoMSymbol;
                // Writable parameters and booleans are drawn as steps. Read-only non-boolean
                // parameters, and names with no matching parameter, are drawn linear.
                result[i].Curve = parameter?.ReadOnly == false || parameter?.DataKind.MatchWith(DataKind.BOOL) == true ? "StepAfter" : "Linear";

                // On the periodical page, a series named in an area max entry records that entry's
                // key; failing that, an area min entry's key. The key is later looked up in
                // area_refs.
                if (IsPeriodicalSelected)
                {
                    int maxLabelIndex = area_maxs?.IndexOf(m => m.Value == result[i].Name) ?? -1;
                    int minLabelIndex = area_mins?.IndexOf(m => m.Value == result[i].Name) ?? -1;
                    string? refLabel = maxLabelIndex < 0 ? (minLabelIndex < 0 ? null : area_mins!.ElementAt(minLabelIndex).Key) : area_maxs!.ElementAt(maxLabelIndex).Key;

                    if (!string.IsNullOrWhiteSpace(refLabel))
                    {
                        boolVariables.Add((i, refLabel!));
                    }
                }
            }

            // Boolean points are left out of the shared range. Min and Max of an empty double?
            // sequence are null, so the padding is skipped when nothing numeric exists. The range
            // widens by 5% each side: 10 to 30 becomes 9 to 31.
            List<double?> allValues = result.SelectMany(item => item?.Source ?? new List<BaseDataPresentationItem>()).Select(item => !item.IsBoolean ? item.ConvertedDoubleValue : null).Where(item => item.HasValue).ToList();
            double? min = allValues.Min();
            double? max = allValues.Max();
            if (max.HasValue && min.HasValue)
            {
                double? range = max - min;
                max = max + range * 0.05;
                min = min - range * 0.05;
            }

            // Each recorded series gains a point at the last date of the series named by area_refs
            // for its key, repeating its own last value, so its line reaches as far as that
            // reference series. A missing reference throws and ends in the catch.
            foreach ((int Index, string VariableName) index in boolVariables)
            {
                List<BaseDataPresentationItem>? ld = result.FirstOrDefault(r => r.Name == area_refs![index.VariableName])?.Source;
                result[index.Index].Source!.Add(new LogItem(ld!.Last().Date, result[index.Index].Source.Last().Value, result[index.Index].Source.Last().DataKind, result[index.Index].Source.Last().UoM, result[index.Index].Source.Last().ISAI_UoM));
            }

            double separator = AreBoolsSeparated ? 1 : 0.05;
            // varKeys keeps the keys of the series that have points, in the same order as the
            // filtered result below, so varKeys[i] and result[i] name the same variable.
            List<string> varKeys = vars.Keys.Where((key, idx) => idx < result.Count && result[idx].Source?.Count > 0).ToList();
            result = result.Where(item => item.Source?.Count > 0).ToList();
            // count is the number of series with any boolean point. The registry supplies the
            // extent mode and the manual limits, which default to 0 and 100.
            int count = result.Count(item => item.Source!.Any(data => data?.IsBoolean == true));
            RegistryService.TryGetValue("GraphsLimitsType", out ExtentType extent, ExtentType.Default);
            RegistryService.TryGetValue("GraphsLimitsMin", out double limitMin, 0);
            RegistryService.TryGetValue("GraphsLimitsMax", out double limitMax, 100);
            int boolIndex = 0;
            for (int i = 0; i < result.Count; i++)
            {
                List<BaseDataPresentationItem>? values = result[i].Source;
                // Each boolean series gets an axis that puts its -0.2..1.2 band in its own slot.
                // Not separated, the band is 1.4 of a 28-wide axis and series b sits b/20 of the
                // height up: b = 0 gives -0.2..27.8, b = 1 gives -1.6..26.4. Separated, each axis
                // spans 1.4 × (count + 1) and the band sits at (b + 0.5)/(count + 1). The continue
                // skips the numeric limits.
                if (values?.Any(data => data?.IsBoolean == true) == true)
                {
                    double topBooleanSeparator = 1.2;
                    double bottomBooleanSeparator = -0.2;
                    double boleanOffset = topBooleanSeparator - bottomBooleanSeparator;

                    if (!AreBoolsSeparated)
                    {
                        result[i].Max = topBooleanSeparator + boleanOffset * (1 / separator) - boleanOffset * (boolIndex + 1);
                        result[i].Min = bottomBooleanSeparator - boleanOffset * boolIndex;
                    }
                    else
                    {
                        result[i].Max = topBooleanSeparator + boleanOffset * (count - boolIndex - 0.5);
                        result[i].Min = bottomBooleanSeparator - boleanOffset * (boolIndex + 0.5);
                    }

                    boolIndex++;
                    continue;
                }

                Parameter? paramAux = MobileWorkspace.Current?.Workspace?.Parameters?.FirstOrDefault(p => p?.Name?.Equals(result[i].Name) == true);

                // A configured max or min is used when the dictionary has more than i entries and
                // the text for varKeys[i] parses for the parameter's data kind; a blank
                // TryParseValue result counts as success. Otherwise the series' largest value plus
                // 1, or smallest value minus 1, is used.
                double? vmax;
                if (maxs?.Count > i &&
                    string.IsNullOrWhiteSpace(DataTypeConverter.TryParseValue(maxs!.TryGetValue(varKeys[i], out string? maxValue) ? maxValue : null, paramAux?.DataKind ?? DataKind.None, out ValueUnion vmaxaux)))
                {
                    vmax = BaseDataPresentationItem.GetConvertedDoubleValue(vmaxaux, paramAux?.DataKind ?? DataKind.None, UnitOfMeasure.Parse(paramAux?.UoM), (Pribero.Compiler.DataModel.ISAI_VarUoMT?)paramAux?.ISAI_UoM);
                }
                else
                {
                    vmax = result[i].Source?.Max(item => item.ConvertedDoubleValue) + 1;
                }

                double? vmin;
                if (mins?.Count > i &&
                    string.IsNullOrWhiteSpace(DataTypeConverter.TryParseValue(mins!.TryGetValue(varKeys[i], out string? minValue) ? minValue : null, paramAux?.DataKind ?? DataKind.None, out ValueUnion vminaux)))
                {
                    vmin = BaseDataPresentationItem.GetConvertedDoubleValue(vminaux, paramAux?.DataKind ?? DataKind.None, UnitOfMeasure.Parse(paramAux?.UoM), (Pribero.Compiler.DataModel.ISAI_VarUoMT?)paramAux?.ISAI_UoM);
                }
                else
                {
                    vmin = result[i].Source?.Min(item => item.ConvertedDoubleValue) - 1;
                }

                // Auto extent replaces both limits with the shared padded range of all numeric
                // series, and Manual uses the registry limits. Any other extent keeps the
                // per-series values.
                if (extent == ExtentType.Auto)
                {
                    vmin = min;
                    vmax = max;
                }
                else if (extent == ExtentType.Manual)
                {
                    vmin = limitMin;
                    vmax = limitMax;
                }

                // When booleans share the chart, the lower limit drops by 5% of the span per
                // boolean series to leave room below the data: 0..100 with two boolean series
                // becomes -10..100.
                if (!AreBoolsSeparated)
                {
                    double? ofset = vmax - vmin;
                    ofset = ofset * separator;
                    ofset = ofset * count;
                    vmin = vmin - ofset;
                }
                result[i].Max = vmax;
                result[i].Min = vmin;
            }

            return result;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
