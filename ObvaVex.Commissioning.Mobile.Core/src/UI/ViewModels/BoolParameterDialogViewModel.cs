/*
 * Edits a boolean parameter as text. The constructor loads the current value with surrounding
 * single quotes trimmed, and SetVariableFromView writes Value back unchanged unless the parameter
 * reports an error under the name Value.
 */
using ObvaVex.Commissioning.Mobile.Services;
using System.Threading;
using ObvaVex.Commissioning.BusinessModels;
using System;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
	public class BoolParameterDialogViewModel : BaseParameterDialogViewModel
	{
		public BoolParameterDialogViewModel(Parameter parameter, Func<System.Threading.Tasks.Task> onOk, ManualResetEvent manualResetEvent) : base(parameter, onOk, manualResetEvent)
		{
			if (Parameter == null)
				return;

			this.Value = Parameter.MultistateValue ?? Parameter.Data?.Value ?? string.Empty;
			this.Value = Value.Trim('\'');
		}

		public override void SetVariableFromView()
		{
			if (Parameter == null)
				return;

			if (Parameter.PropertyHasError(nameof(Value)))
				return;

			MobileWorkspace.Current.SetParameterValue(Parameter, Value);
		}
	}

}
