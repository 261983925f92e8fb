/*
 * Adapts a DialogInputIntegerSettings object for an integer input dialog. Text and validation work
 * as in the text input model, with Min and Max bounds read from the settings and a nullable int
 * Result added.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using System;
using System.Threading;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
	public class RequestIntegerDialogViewModel : NotificableEntity
	{
		#region PROPERTIES

		private DialogInputIntegerSettings DialogSettings { get; }

		public ManualResetEvent ManualResetEvent { get; set; }

		/// <summary>
		/// When Title is null, Message becomes the title, and Message below then stays empty so it
		/// is not shown twice.
		/// </summary>
		public string Title => DialogSettings?.Title ?? DialogSettings?.Message ?? string.Empty;
		
		public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);
		
		public string Message => !string.IsNullOrWhiteSpace(DialogSettings?.Title) ? DialogSettings?.Message ?? string.Empty : string.Empty;
		
		public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

		private string value;
		public string Value
		{
			// Until a value is set, the text form of the settings' DefaultValue is shown.
			get { return value ?? DialogSettings.DefaultValue.ToString() ?? string.Empty; }
			set { SetProperty(ref this.value, value); }
		}

		private string errorText;
		public string ErrorText
		{
			get { return errorText ?? string.Empty; }
			set
			{
				// IsErrorVisible is notified only when SetProperty reports that ErrorText changed.
				if (SetProperty(ref errorText, value))
					OnPropertyChanged(nameof(IsErrorVisible));
			}
		}

		public Func<string, string> Validate => DialogSettings.Validate;

		public bool IsErrorVisible => !string.IsNullOrWhiteSpace(ErrorText);

		public int? Result { get; set; }

		/// <summary>
		/// Both bounds come from the settings on every read; this class does not check Value
		/// against them.
		/// </summary>
		public int MinValue => DialogSettings.Min;

		public int MaxValue => DialogSettings.Max;

		public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

		public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

		#endregion PROPERTIES

		#region CONTRUCTORS


		public RequestIntegerDialogViewModel(DialogInputIntegerSettings settings, ManualResetEvent manualResetEvent)
		{
			this.DialogSettings = settings;
			this.ManualResetEvent = manualResetEvent;
		}

		#endregion CONTRUCTORS

		#region FIELDS

		public string PositiveButtonText { get; set; } = ApplicaStrings.Ok;

		public string NegativeButtonText { get; set; } = ApplicaStrings.Cancel;

		#endregion FIELDS
	}

}
