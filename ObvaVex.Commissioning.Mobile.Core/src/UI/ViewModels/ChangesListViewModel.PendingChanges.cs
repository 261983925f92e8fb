using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Services;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class ChangesListViewModel
    {
        /// <summary>
        /// Fills <see cref="Changes"/> with the parameters among <paramref name="parameters"/> whose value is not yet
        /// on the device: the modified ones of the active profile, or those of the configuration being edited whose
        /// value differs from the device's. Each shows the value on the device and the new one.
        /// </summary>
        private void UpdateChanges(IEnumerable<LinkedParameter> parameters)
        {
            var list = new List<ChangeAdapter>();
            if (parameters != null)
            {
                foreach (LinkedParameter parameter in parameters.ToList())
                {
                    if (parameter == null)
                        continue;

                    ValueUnion? oldValue = parameter.SavedValue;
                    bool modified = parameter.IsModified;
                    if (parameter is ConfigurationParameter)
                    {
                        oldValue = parameter.Parameter.ValueUnion;
                        modified = parameter.ValueUnion.HasValue && !parameter.ValueUnion.Equals(oldValue);
                    }

                    if (!modified)
                        continue;

                    list.Add(new ChangeAdapter(parameter.Name, GetDisplayValue(parameter, oldValue), GetDisplayValue(parameter, parameter.ValueUnion)));
                }
            }

            changes = list;
            OnPropertyChanged(nameof(Changes));
        }

        /// <summary>
        /// The text of <paramref name="value"/> as the user reads it: the text of its multistate table entry when
        /// the parameter has one, else the formatted value, followed by the unit; empty for no value.
        /// </summary>
        private static string GetDisplayValue(Parameter parameter, ValueUnion? value)
        {
            string text = parameter.ConvertAndFormatValue(value);
            if (text == null)
                return string.Empty;

            var multistate = IoC.Instance.Resolve<MultistateService>();
            if (multistate != null && multistate.HasMultistate(parameter.Name))
                return multistate.GetEnumFromValue(parameter.Name, text, parameter.DataKind);

            return string.IsNullOrWhiteSpace(parameter.UoMSymbol) ? text : text + " " + parameter.UoMSymbol;
        }
    }
}
