using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using ObvaVex.Commissioning.Mobile.Services;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using CsvHelper;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;


namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class LogManagementViewModel : BaseMobileNavigableViewModel
    {
        #region Private Methods

        /// <summary>
        /// Generates a list containing the state series for the graph based on the ini file selected
        /// </summary>
        /// <param name="stateSource">List containing the current state series</param>
        /// <param name="normalSource">List containing the current data series</param>
        /// <returns>A list of series</returns>
        private List<SerieViewModel> GetStateSeries(List<SerieViewModel> stateSource, List<SerieViewModel> normalSource)
        {
            // Initialize the result with the state source or an empty list
            List<SerieViewModel> result = stateSource ?? new List<SerieViewModel>();

            // Get a dictionary with all the refs, labels, colors, logics and sample rates
            var refs = SelectedDataFilter?.DataAssociation?.SelectMany(y => y.StateRefs).ToDictionary(item => item.Key, item => item.Value);
            var caption = !SelectedDataFilter?.IsCustom ?? false ? SelectedDataFilter?.DataAssociation?.SelectMany(y => y.StateLabels).ToDictionary(item => item.Key, item => item.Value) : null;
            var colors = !SelectedDataFilter?.IsCustom ?? false ? SelectedDataFilter?.DataAssociation?.SelectMany(y => y.StateColors).ToDictionary(item => item.Key, item => item.Value) : null;
            var logics = !SelectedDataFilter?.IsCustom ?? false ? SelectedDataFilter?.DataAssociation?.SelectMany(y => y.StateLogics).ToDictionary(item => item.Key, item => item.Value) : null;
            var sampleRate = !SelectedDataFilter?.IsCustom ?? false ? SelectedDataFilter?.DataAssociation?.SelectMany(y => y.AutoSample).ToDictionary(item => item.Key, item => item.Value) : null;

            // Calulate how many new series are needed
            int seriesNumber = Math.Min(refs?.Count() ?? 0, 4);

            // Check if the data filter is empty
            if (refs == null || refs.Count == 0)
            {
                // Set the logic to one default serie using the state reference for the state data
                refs = new Dictionary<string, string>()
                {
                    { string.Empty, string.Empty }
                };
                colors = new Dictionary<string, string>()
                {
                    { string.Empty, "#00000000" }
                };
                seriesNumber = 1;
            }

            // Check if the dialog has been modified
            if (seriesNumber != result.Count || hasChanges)
            {
                // Clear the flag
                hasChanges = false;

                // Reset the array
                result.Clear();

                // Create empty series based on the selected number
                for (int index = 0; index < seriesNumber; index++)
                {
                    result.Add(new SerieViewModel());
                }
            }

            // Initialie the data for each serie
            for (int index = 0; index < result.Count; index++)
            {
                // Define the serie data
                result[index].Name = refs.ElementAt(index).Value;
                result[index].Label = caption != null && caption.ContainsKey(refs.ElementAt(index).Key) ? caption[refs.ElementAt(index).Key] : result[index].Name;

                // Check if the serie has been previously add in the last source
                result[index].Source = normalSource?.FirstOrDefault(p => p?.Name?.Equals(result[index].Name) ?? false)?.Source
                    ?? GenerateSerie(result[index].Name, new List<string>() { refs.ElementAt(index).Key?.Replace("." + refs.ElementAt(index).Value, string.Empty) }, sampleRate != null && sampleRate.ContainsKey(refs.ElementAt(index).Key));

                // Define the color and the logic for the state serie
                result[index].Color = colors != null && colors.ContainsKey(refs.ElementAt(index).Key) ? colors[refs.ElementAt(index).Key] : DefaultColors[index] + "33";
                result[index].Logic = logics != null && logics.ContainsKey(refs.ElementAt(index).Key) ? logics[refs.ElementAt(index).Key] : " == 0 && false";
                result[index].Curve = "StepAfter";
            }

            // Return the generated serie array
            return result;
        }
        #endregion
    }
}
