using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Services;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class ParametersCompareViewModel
    {
        /// <summary>
        /// Fills <see cref="Changes"/> with the parameters of <see cref="CurrentConfiguration"/> that the active profile
        /// holds: their value on the device beside their value in the configuration.
        /// </summary>
        /// <param name="includeEqual">True to list every parameter (the exported report marks the different ones),
        /// false to list only those whose device value differs from the configuration.</param>
        public void UpdateChanges(bool includeEqual)
        {
            var list = new List<ChangeAdapter>();
            var profile = MobileWorkspace.Current?.ActiveProfile;
            if (CurrentConfiguration != null && profile != null)
            {
                foreach (ConfigurationParameter configurationParameter in CurrentConfiguration.Parameters.ToList())
                {
                    if (configurationParameter?.Name == null)
                        continue;

                    ProfileParameter deviceParameter = profile.GetParameter(configurationParameter.Name);
                    if (deviceParameter == null)
                        continue;

                    string deviceValue = GetDisplayValue(deviceParameter, deviceParameter.ValueUnion);
                    string configurationValue = GetDisplayValue(deviceParameter, configurationParameter.ValueUnion);
                    if (!includeEqual && deviceValue == configurationValue)
                        continue;

                    list.Add(new ChangeAdapter(deviceParameter.Name, deviceValue, configurationValue, deviceParameter.Description, deviceParameter.UoMSymbol ?? string.Empty));
                }
            }

            changes = list;
            OnPropertyChanged(nameof(Changes));
            IsVisibleEmptyMessage = list.Count == 0;
        }

        /// <summary>
        /// The text of <paramref name="value"/> as the user reads it: the text of its multistate table entry when
        /// the parameter has one, else the formatted value; empty for no value.
        /// </summary>
        private static string GetDisplayValue(Parameter parameter, ValueUnion? value)
        {
            string text = parameter.ConvertAndFormatValue(value);
            if (text == null)
                return string.Empty;

            var multistate = IoC.Instance.Resolve<MultistateService>();
            return multistate != null && multistate.HasMultistate(parameter.Name)
                ? multistate.GetEnumFromValue(parameter.Name, text, parameter.DataKind)
                : text;
        }
    }
}
