/*
 * Edits a date-and-time parameter as two fields, ValueDate and ValueTime. They are split from the
 * stored text on construction and added back together on save.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Utils;
using System;
using System.Globalization;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
	public class DateTimeParameterDialogViewModel : BaseParameterDialogViewModel
	{
		private bool showDate = true;
		public bool ShowDate
		{
			get { return showDate; }
			set { SetProperty(ref showDate, value); }
		}

		/// <summary>
		/// The dialog starts on the date part: ShowDate is true and ShowTime is false until
		/// changed.
		/// </summary>
		private bool showTime;
		public bool ShowTime
		{
			get { return showTime; }
			set { SetProperty(ref showTime, value); }
		}

		private DateTime valueDate = DateTime.Now;
		public DateTime ValueDate
		{
			get { return valueDate; }
			set { SetProperty(ref valueDate, value); }
		}

		private TimeSpan valueTime;
		public TimeSpan ValueTime
		{
			get { return valueTime; }
			set { SetProperty(ref valueTime, value); }
		}

		public DateTimeParameterDialogViewModel(Parameter parameter, Func<System.Threading.Tasks.Task> onOk, ManualResetEvent manualResetEvent) : base(parameter, onOk, manualResetEvent)
		{
			if (Parameter == null)
				return;

			this.Value = Parameter.MultistateValue ?? Parameter.Data?.Value ?? string.Empty;
			this.Value = Value.Trim('\'');

			// Only an exact match of DateUtils.DateTimeFormat fills the fields; otherwise
			// ValueDate stays at the current time and ValueTime at zero.
			if (DateTime.TryParseExact(this.Value, DateUtils.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
			{
				ValueDate = d.Date;
				ValueTime = d.TimeOfDay;
			}
			// The confirm button reads Next instead of Ok.
			OkButtonText = Resources.ApplicaStrings.Next;
		}

		public override void SetVariableFromView()
		{
			if (Parameter == null)
				return;

			if (Parameter.PropertyHasError(nameof(Value)))
				return;

			// ValueTime is added to ValueDate and the sum is written in the yyyy-MM-dd-HH:mm:ss
			// pattern; a ValueTime of a day or more rolls into a later date.
			MobileWorkspace.Current.SetParameterValue(Parameter, ValueDate.Add(this.ValueTime).ToString("yyyy-MM-dd-HH:mm:ss"));
		}
	}

}
