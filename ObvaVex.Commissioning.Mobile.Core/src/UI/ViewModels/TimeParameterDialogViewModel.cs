/*
 * Edits a time-of-day parameter through ValueTime, which is parsed from the stored text on
 * construction and written back in the HH:mm:ss pattern.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services;
using System;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
	public class TimeParameterDialogViewModel : BaseParameterDialogViewModel
	{
		private TimeSpan valueTime;
		public TimeSpan ValueTime
		{
			get { return valueTime; }
			set { SetProperty(ref valueTime, value); }
		}

		public TimeParameterDialogViewModel(Parameter parameter, Func<System.Threading.Tasks.Task> onOk, ManualResetEvent manualResetEvent) : base(parameter, onOk, manualResetEvent)
		{
			if (Parameter == null)
				return;

			this.Value = Parameter.MultistateValue ?? Parameter.Data?.Value ?? string.Empty;
			this.Value = Value.Trim('\'');

			// Text that TimeSpan.TryParse rejects leaves ValueTime at zero; for example,
			// "12:30:00" parses to 12 h 30 min.
			ValueTime = TimeSpan.TryParse(Value, out var t) ? t : default;
		}

		public override void SetVariableFromView()
		{
			if (Parameter == null)
				return;

			if (Parameter.PropertyHasError(nameof(Value)))
				return;

			// Adding the span to today's midnight formats it as a clock time, so hours past 24
			// wrap: 25:00:00 prints as "01:00:00".
			MobileWorkspace.Current.SetParameterValue(Parameter, DateTime.Today.Add(ValueTime).ToString("HH:mm:ss"));
		}
	}

}
