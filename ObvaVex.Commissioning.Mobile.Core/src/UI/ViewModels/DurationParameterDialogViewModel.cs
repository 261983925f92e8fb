/*
 * Edits a duration parameter as five text fields. The constructor splits the stored millisecond
 * count into zero-padded day, hour, minute, second and millisecond strings. SetVariableFromView
 * rebuilds a TimeSpan from these fields and writes it as a unit-suffixed string.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services;
using System;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
	public class DurationParameterDialogViewModel : BaseParameterDialogViewModel
	{
		private string day;
		public string Day
		{
			get { return day ?? "0"; }
			set { SetProperty(ref day, value); }
		}

		private string hour;
		public string Hour
		{
			get { return hour ?? "00"; }
			set { SetProperty(ref hour, value); }
		}

		private string minute;
		public string Minute
		{
			get { return minute ?? "00"; }
			set { SetProperty(ref minute, value); }
		}

		private string second;
		public string Second
		{
			get { return second ?? "00"; }
			set { SetProperty(ref second, value); }
		}

		private string millisecond;
		public string Millisecond
		{
			get { return millisecond ?? "000"; }
			set { SetProperty(ref millisecond, value); }
		}

		public DurationParameterDialogViewModel(Parameter parameter, Func<System.Threading.Tasks.Task> onOk, ManualResetEvent manualResetEvent) : base(parameter, onOk, manualResetEvent)
		{
			if (Parameter == null)
				return;

			// A missing ValueUnion counts as zero. For example, 90061001 ms gives Day "001", Hour
			// "01", Minute "01", Second "01" and Millisecond "001".
			TimeSpan t = TimeSpan.FromMilliseconds(Parameter.ValueUnion?.TIME ?? 0);
			this.Day = string.Format("{0:D3}", t.Days);
			this.Hour = string.Format("{0:D2}", t.Hours);
			this.Minute = string.Format("{0:D2}", t.Minutes);
			this.Second = string.Format("{0:D2}", t.Seconds);
			this.Millisecond = string.Format("{0:D3}", t.Milliseconds);
		}

		public override void SetVariableFromView()
		{
			if (Parameter == null)
				return;

			if (Parameter.PropertyHasError(nameof(Value)))
				return;

			// Convert.ToInt16 throws on text that is not a whole number or lies outside the Int16
			// range. The TimeSpan constructor carries overflow upward, so Minute "75" becomes
			// 1h15m.
			TimeSpan t = new TimeSpan(Convert.ToInt16(Day), Convert.ToInt16(Hour), Convert.ToInt16(Minute), Convert.ToInt16(Second), Convert.ToInt16(Millisecond));
			// The example above is written as "1d1h1m1s1ms", with no padding.
			MobileWorkspace.Current.SetParameterValue(Parameter, $"{t.Days}d{t.Hours}h{t.Minutes}m{t.Seconds}s{t.Milliseconds}ms");
		}
	}

}
