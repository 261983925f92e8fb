/*
 * Adapts a DialogInputSettings object for a text input dialog. Title, placeholder, default value,
 * validator and keyboard type are read from the settings on each access. Value, ErrorText and
 * Result hold what the user enters and what the dialog returns.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using System;
using System.Threading;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
	public class RequestInputDialogViewModel : NotificableEntity
	{
		#region PROPERTIES

		private DialogInputSettings DialogSettings { get; }

		public ManualResetEvent ManualResetEvent { get; set; }

		/// <summary>
		/// Title falls back to Message only when Title is null. Message below is shown only when
		/// Title is non-blank, so a single text appears once, as the heading.
		/// </summary>
		public string Title => DialogSettings?.Title ?? DialogSettings?.Message ?? string.Empty;

		public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

		public string Message => !string.IsNullOrWhiteSpace(DialogSettings?.Title) ? DialogSettings?.Message ?? string.Empty : string.Empty;

		public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

		public string Placeholder => !string.IsNullOrWhiteSpace(DialogSettings?.PlaceHolder) ? DialogSettings.PlaceHolder : string.Empty;

		private string value;
		public string Value
		{
			// Returns the settings' DefaultValue until a value has been set, so the field starts
			// filled.
			get { return value ?? DialogSettings.DefaultValue ?? string.Empty; }
			set { SetProperty(ref this.value, value); }
		}

		private string errorText;
		public string ErrorText
		{
			get { return errorText ?? string.Empty; }
			set
			{
				// IsErrorVisible is derived from ErrorText, so it is notified only when
				// SetProperty reports a change.
				if (SetProperty(ref errorText, value))
					OnPropertyChanged(nameof(IsErrorVisible));
			}
		}

		public Func<string, string> Validate => DialogSettings.Validate;

		public bool IsErrorVisible => !string.IsNullOrWhiteSpace(ErrorText);

		public string Result { get; set; }

		/// <summary>
		/// Both the plain and the NFC password types mask the input.
		/// </summary>
		public bool IsPassword => DialogSettings.Type == DialogInputType.Password || DialogSettings.Type == DialogInputType.PasswordNFC;

		public DialogInputType KeyboardType => DialogSettings.Type;

		public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

		public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

		#endregion PROPERTIES

		#region CONTRUCTORS


		public RequestInputDialogViewModel(DialogInputSettings settings, ManualResetEvent manualResetEvent)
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
