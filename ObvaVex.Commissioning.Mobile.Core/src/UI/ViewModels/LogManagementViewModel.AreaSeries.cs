/*
 * Builds the band series of the selected preset, one for each area reference and at most four.
 * Each band is bounded by two value series, which are taken from the normal series already built
 * or generated from the logs. The two time-sorted bound series are merged into (date, lower point,
 * upper point) tuples for a step chart. The list passed in is reused and rebuilt only when the
 * band count changes or hasChanges is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
  public partial class LogManagementViewModel : BaseMobileNavigableViewModel
  {
    /// <summary>
    /// Gets the area series.
    /// </summary>
    /// <param name="areaSource">The area source</param>
    /// <param name="normalSource">The normal source</param>
    /// <returns>The area series</returns>
    private List<SerieViewModel> GetAreaSeries(List<SerieViewModel> areaSource, List<SerieViewModel> normalSource)
    {
      var series = areaSource ?? new List<SerieViewModel>();

      // All associations are flattened into one dictionary. ToDictionary throws if two
      // associations produce the same key, and LoadAsync catches that exception.
      var refs = SelectedDataFilter?.DataAssociation?.SelectMany(y => y.AreasRefs)?.ToDictionary(item => item.Key, item => item.Value);
      var logNames = SelectedDataFilter?.DataAssociation?.Select(y => y.LogName)?.ToList();
      // Colours and bounds are read only for non-custom presets. For custom ones they stay null,
      // so the bound lookups fall back to an empty variable name and the colour falls back to
      // DefaultColors.
      var colors = SelectedDataFilter?.IsCustom == false ? SelectedDataFilter?.DataAssociation?.SelectMany(y => y.AreasColors)?.ToDictionary(item => item.Key, item => item.Value) : null;
      var maxs = SelectedDataFilter?.IsCustom == false ? SelectedDataFilter?.DataAssociation?.SelectMany(y => y.AreasMaxs)?.ToDictionary(item => item.Key, item => item.Value) : null;
      var mins = SelectedDataFilter?.IsCustom == false ? SelectedDataFilter?.DataAssociation?.SelectMany(y => y.AreasMins)?.ToDictionary(item => item.Key, item => item.Value) : null;
      // Caps the band count at four, which also keeps DefaultColors[i] within its first four
      // entries. For example, six references give four bands.
      var quantity = Math.Min(refs?.Count() ?? 0, 4);
      // With no references, one placeholder band with an empty name and its own fixed colour
      // string is built, so the chart always receives at least one area series.
      if (refs == null || refs.Count == 0)
      {
        refs = new Dictionary<string, string>()
        {
          { string.Empty, string.Empty }
        };
        colors = new Dictionary<string, string>()
        {
          { string.Empty, "#00000000" }
        };
        quantity = 1;
      }

      // Reuses the existing SerieViewModel objects when the count is unchanged and overwrites
      // their properties below. hasChanges is cleared so the next call can reuse them again.
      if (quantity != series.Count || hasChanges)
      {
        hasChanges = false;
        series.Clear();
        for (int i = 0; i < quantity; i++)
        {
          series.Add(new SerieViewModel());
        }
      }

      for (int i = 0; i < series.Count; i++)
      {
        var param = MobileWorkspace.Current?.Workspace?.Parameters?.FirstOrDefault(p => p?.Name?.Equals(refs?.ElementAt(i).Value) == true);
        var normalColumn = normalSource?.FirstOrDefault(p => p?.Name?.Equals(refs?.ElementAt(i).Value) == true);

        series[i].Name = refs?.ElementAt(i).Value;
        series[i].Label = series[i].Name;

        // This is the key of the band's reference, such as "log.var.0", and it selects the entries
        // for that band in the bound dictionaries.
        var key = refs?.ElementAtOrDefault(i).Key;
        // Each bound first looks for an already built normal series whose Name equals the variable
        // listed for this key. GenerateSerie is called for that variable over the preset's logs
        // only when no such series exists.
        var minColumn = normalSource?.FirstOrDefault(p => p?.Name?.Equals(maxs?.ContainsKey(key) == true ? maxs[key] : string.Empty) == true)?.Source;
        var maxColumn = normalSource?.FirstOrDefault(p => p?.Name?.Equals(mins?.ContainsKey(key) == true ? mins[key] : string.Empty) == true)?.Source;

        series[i].Source0 = minColumn ?? GenerateSerie(maxs?.ContainsKey(key) == true ? maxs[key] : string.Empty, logNames ?? new List<string>());
        series[i].Source1 = maxColumn ?? GenerateSerie(mins?.ContainsKey(key) == true ? mins[key] : string.Empty, logNames ?? new List<string>());

        series[i].AreaSource = new List<(DateTime, BaseDataPresentationItem, BaseDataPresentationItem)>();

        // Merge of the two date-sorted lists. Each step consumes the next point from the earlier
        // side, or from both sides on equal dates, which is why j is advanced an extra time. A
        // tuple is added only once both sides have a current point. Trace: Source0 dates [1,3] and
        // Source1 dates [2,3] give tuples at 2 (s0[0], s1[0]) and 3 (s0[1], s1[1]). If either list
        // is empty, AreaSource stays empty.
        int source0I = -1;
        int source1I = -1;
        for (int j = 0; j < series[i].Source0.Count + series[i].Source1.Count; j++)
        {
          // When Source0 is exhausted, the remaining Source1 points pair with the last Source0
          // point.
          if (source0I + 1 >= series[i].Source0.Count)
          {
            source1I++;
            if (source0I >= 0)
            {
              series[i].AreaSource.Add((series[i].Source1[source1I].Date, series[i].Source0.Last(), series[i].Source1[source1I]));
            }
          }
          else if (source1I + 1 >= series[i].Source1.Count)
          {
            source0I++;
            if (source1I >= 0)
            {
              series[i].AreaSource.Add((series[i].Source0[source0I].Date, series[i].Source0[source0I], series[i].Source1.Last()));
            }
          }
          else if (series[i].Source0[source0I + 1].Date == series[i].Source1[source1I + 1].Date)
          {
            source0I++;
            source1I++;
            series[i].AreaSource.Add((series[i].Source0[source0I].Date, series[i].Source0[source0I], series[i].Source1[source1I]));
            j++;
          }
          else if (series[i].Source0[source0I + 1].Date < series[i].Source1[source1I + 1].Date)
          {
            source0I++;
            if (source1I >= 0)
            {
              series[i].AreaSource.Add((series[i].Source0[source0I].Date, series[i].Source0[source0I], series[i].Source1[source1I]));
            }
          }
          else if (series[i].Source0[source0I + 1].Date > series[i].Source1[source1I + 1].Date)
          {
            source1I++;
            if (source0I >= 0)
            {
              series[i].AreaSource.Add((series[i].Source1[source1I].Date, series[i].Source0[source0I], series[i].Source1[source1I]));
            }
          }
        }

        // Uses the preset colour for the key when there is one, and otherwise the default colour
        // at the band's position.
        series[i].Color = colors?.ContainsKey(refs?.ElementAt(i).Key) == true ? colors[refs.ElementAt(i).Key] : DefaultColors[i];
        series[i].Uom = param?.UoMSymbol ?? string.Empty;
        series[i].Curve = "StepAfter";
        // The limits come from the normal series of the reference variable. They are null when
        // that variable has no built series.
        series[i].Max = normalColumn?.Max;
        series[i].Min = normalColumn?.Min;
      }

      return series;
    }
  }
}
