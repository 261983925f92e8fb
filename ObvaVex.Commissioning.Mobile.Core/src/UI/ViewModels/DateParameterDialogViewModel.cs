/*
 * Edits a date parameter through ValueDate. The constructor parses the stored text with
 * DateUtils.DateTimeFormat in the invariant culture, and SetVariableFromView writes the chosen
 * date back in the yyyy-MM-dd pattern.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Utils;
using System;
using System.Globalization;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{

	public class DateParameterDialogViewModel : BaseParameterDialogViewModel
	{
		private DateTime valueDate = DateTime.Now;
		public DateTime ValueDate
		{
			get { return valueDate; }
			set { SetProperty(ref valueDate, value); }
		}

		public DateParameterDialogViewModel(Parameter parameter, Func<System.Threading.Tasks.Task> onOk, ManualResetEvent manualResetEvent) : base(parameter, onOk, manualResetEvent)
		{
			if (Parameter == null)
				return;

			this.Value = Parameter.MultistateValue ?? Parameter.Data?.Value ?? string.Empty;
			this.Value = Value.Trim('\'');

			// When the text does not match the format exactly, ValueDate keeps its initial value,
			// the current local date and time.
			ValueDate = DateTime.TryParseExact(this.Value, DateUtils.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : ValueDate;
		}

		public override void SetVariableFromView()
		{
			if (Parameter == null)
				return;

			if (Parameter.PropertyHasError(nameof(Value)))
				return;

			MobileWorkspace.Current.SetParameterValue(Parameter, ValueDate.ToString("yyyy-MM-dd"));
		}
	}

}
