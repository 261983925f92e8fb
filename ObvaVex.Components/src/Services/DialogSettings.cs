using System;
using System.Collections.Generic;
using System.Threading;
using ObvaVex.Components.ViewModels;

namespace ObvaVex.Components.Services
{
	#region Core

	/// <summary>
	/// Defines the message dialog settings.
	/// </summary>
	public abstract class DialogSettings
	{
		/// <summary>
		/// The dialog message.
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// The dialog title.
		/// </summary>
		public string Title { get; set; }

		public DialogSettings()
		{
		}

		public DialogSettings(string message, string title = null)
		{
			Message = message;
			Title = title;
		}
	}

	#endregion Core

	#region Custom

	public class DialogConfirmSettings : DialogSettings
	{
		/// <summary>
		/// The confirmation dialog message.
		/// </summary>
		public string ConfirmMessage { get; set; }

		public CancellationToken? Token { get; set; }

		public DialogConfirmSettings(string message, string confirmMessage, string title, CancellationToken? token) : base(message, title)
		{
			ConfirmMessage = confirmMessage;
			Token = token;
		}
	}

	public class DialogFileSettings : DialogSettings
	{
		/// <summary>
		/// The default directory folder.
		/// </summary>
		public string DefaultDirectory { get; set; }

		/// <summary>
		/// The default extension.
		/// </summary>
		public string DefaultExtension { get; set; } // $"*.{extension}"

		/// <summary>
		/// The default filename.
		/// </summary>
		public string DefaultFileName { get; set; }

		/// <summary>
		/// The extension friendly description name.
		/// </summary>
		public string ExtensionDescription { get; set; }

		/// <summary>
		/// The extension filters in case of multiple file types
		/// </summary>
		public Tuple<string, string>[] ExtensionFilters { get { return extensionFilters ?? (extensionFilters = !string.IsNullOrEmpty(DefaultExtension) ? (new Tuple<string, string>[] {Tuple.Create(DefaultExtension, ExtensionDescription ?? string.Empty)}) : (new Tuple<string, string>[0])); }
																set { extensionFilters = value; } }

		/// <summary>
		/// The option to select multiple files.
		/// </summary>
		public bool MultiSelect { get; set; }

		/// <summary>
		/// Net Core specific
		/// </summary>
		public int FilterIndex { get; set; }

		private Tuple<string, string>[] extensionFilters;

		public DialogFileSettings(string title, string defaultFileName, string defaultExtension, Tuple<string, string>[] extensionFilters, string defaultDirectory = null, bool multiselect = false)
			: this(title, defaultFileName, defaultExtension, string.Empty, defaultDirectory, multiselect)
		{
			ExtensionFilters = extensionFilters;
		}

		public DialogFileSettings(string title = null, string defaultFileName = null, string defaultExtension = null, string extensionDescription = null, string defaultDirectory = null, bool multiselect = false)
			: this(title, defaultFileName, defaultExtension)
		{
			ExtensionDescription = extensionDescription;
			DefaultDirectory = defaultDirectory;
			MultiSelect = multiselect;
		}

		public DialogFileSettings(string title, string defaultFileName, string defaultExtension) : base(null, title)
		{
			DefaultFileName = defaultFileName;
			DefaultExtension = defaultExtension;
		}
	}

	public class DialogInputSettings : DialogSettings
	{
		/// <summary>
		/// Indicates whether the input text must be selected when the dialog is shown.
		/// </summary>
		public bool IsTextSelected { get; set; }

		/// <summary>
		/// The default input value.
		/// </summary>
		public string DefaultValue { get; set; }

		/// <summary>
		/// The dialog input type.
		/// </summary>
		public DialogInputType Type { get; set; }

		/// <summary>
		/// The dialog inage.
		/// </summary>
		public string Image { get; set; }

		/// <summary>
		/// The input field With maximum length.
		/// </summary>
		public int MaxLength { get; set; } = int.MaxValue;

		/// <summary>
		/// The option to select multiple values.
		/// </summary>
		public bool MultiSelect { get; set; }

		/// <summary>
		/// The Placeholder for input value (Entry).
		/// </summary>
		public string PlaceHolder { get; set; }

		/// <summary>
		/// The message input validation function that shows the error string in case the input string is valid (used for inputs only).
		/// </summary>
		public Func<string, string> Validate { get; set; }

		/// <summary>
		/// The message possible values list (used for ospinners only).
		/// </summary>
		public IList<object> Values { get; set; }

		/// <summary>
		/// The message display value delegate (used for ospinners only), if not set then <see cref="object.ToString"/> is used instead.
		/// </summary>
		public Func<object, string> DisplayValue { get; set; }

		/// <summary>
		/// The message is enabled value delegate (used for ospinners only), if not set then all items are enabled.
		/// </summary>
		public Func<object, bool> IsEnabledValue { get; set; }

		/// <summary>
		/// Token that can be used to cancel waiting for the dialog response.
		/// </summary>
		public CancellationToken? Token { get; set; }

		public DialogInputSettings(string message, string title = null, DialogInputType type = DialogInputType.Default, string placeHolder = "", Func<string, string> validate = null, CancellationToken? token = default)
			: this(message, title, string.Empty, validate, token)
		{
			Type = type;
			PlaceHolder = placeHolder;
			Validate = validate;
		}

		public DialogInputSettings(string message, string title, DialogInputType type, int maxlength, Func<string, string> validate = null, CancellationToken? token = default)
			: this(message, title, string.Empty, validate, token)
		{
			Type = type;
			MaxLength = maxlength;
			Validate = validate;
		}

		public DialogInputSettings(string message, string title, string image, string defaultValue, Func<string, string> validate = null, CancellationToken? token = default)
			: this(message, title, defaultValue, validate, token)
		{
			Image = image;
		}

		public DialogInputSettings(string message, string title, string defaultValue, Func<string, string> validate = null, CancellationToken? token = default)
			: this(message, title, validate, token)
		{
			DefaultValue = defaultValue;
		}

		public DialogInputSettings(string message, string title, IList<object> values, Func<object, string> displayValue = null, Func<object, bool> isEnabledValue = null, bool multiselect = false, string defaultValue = null, CancellationToken? token = default)
			: base(message, title)
		{
			Values = values;
			DisplayValue = displayValue;
			IsEnabledValue = isEnabledValue;
			MultiSelect = multiselect;
			DefaultValue = defaultValue;
			Token = token;
		}

		public DialogInputSettings(string message, string title, Func<string, string> validate = null, CancellationToken? token = default)
			: base(message, title)
		{
			Validate = validate;
			Token = token;
		}

		public DialogInputSettings()
		{
		}
	}

	public class DialogInputSettings<T> : DialogSettings
	{
		/// <summary>
		/// The default input value.
		/// </summary>
		public string DefaultValue { get; set; }

		/// <summary>
		/// The option to select multiple values.
		/// </summary>
		public bool MultiSelect { get; set; }
		public string NegativeTextButton { get; set; }

		/// <summary>
		/// The message possible values list (used for ospinners only).
		/// </summary>
		public IEnumerable<T> Values { get; set; }

		/// <summary>
		/// The message display value delegate (used for ospinners only), if not set then <see cref="object.ToString"/> is used instead.
		/// </summary>
		public Func<T, string> DisplayValue { get; set; }

		/// <summary>
		/// The message is enabled value delegate (used for ospinners only), if not set then all items are enabled.
		/// </summary>
		public Func<T, bool> IsEnabledValue { get; set; }

		/// <summary>
		/// Token that can be used to cancel waiting for the dialog response.
		/// </summary>
		public CancellationToken? Token { get; set; }

		public bool ShowSearch { get; set; }

		public DialogInputSettings(string message, string title, IEnumerable<T> values, Func<T, string> displayValue = null, Func<T, bool> isEnabledValue = null, bool multiselect = false, string defaultValue = null, CancellationToken? token = default)
			: base(message, title)
		{
			Values = values;
			DisplayValue = displayValue;
			IsEnabledValue = isEnabledValue;
			MultiSelect = multiselect;
			DefaultValue = defaultValue;
			Token = token;
		}

		public DialogInputSettings(string message, string title, string negativeTextButton, IEnumerable<T> values, Func<T, string> displayValue = null, Func<T, bool> isEnabledValue = null, CancellationToken? token = default)
			: base(message, title)
		{
			Values = values;
			NegativeTextButton = negativeTextButton;
			DisplayValue = displayValue;
			IsEnabledValue = isEnabledValue;
			Token = token;
		}
	}

	public class DialogInputIntegerSettings : DialogSettings
	{
		public DialogInputIntegerSettings(string message, string title, int min, int max, int defaultValue) : base(message, title)
		{
			Min = min;
			Max = max;
			DefaultValue = defaultValue;
		}

		public DialogInputIntegerSettings()
		{ }

		/// <summary>
		/// The input field Default value.
		/// </summary>
		public int DefaultValue { get; set; }

		/// <summary>
		/// The input field minimum.
		/// </summary>
		public int Min
		{
			get; set;
		}

		/// <summary>
		/// The input field maximum.
		/// </summary>
		public int Max
		{
			get; set;
		}

		/// <summary>
		/// The dialog inage.
		/// </summary>
		public string Image { get; set; }

		/// <summary>
		/// The message input validation function that shows the error string in case the input string is valid (used for inputs only).
		/// </summary>
		public Func<string, string> Validate { get; set; }
	}

	public class DialogMessageSettings : DialogSettings
	{
		/// <summary>
		/// The dialog buttons.
		/// </summary>
		public DialogButton Buttons { get; set; } = DialogButton.OK;

		public string[] ButtonsTexts { get; set; } = new string[] { };

		public Action[] ButtonsActions { get; set; } = new Action[] {};

		/// <summary>
		/// The type of dialog.
		/// </summary>
		public DialogMessageType Type { get; set; } = DialogMessageType.Information;

		/// <summary>
		/// Token that can be used to cancel waiting for the dialog response.
		/// </summary>
		public CancellationToken? Token { get; set; }

		public bool HasCloseButton { get; set; } = true;

		public DialogMessageSettings(string message, DialogMessageType type = DialogMessageType.Information, DialogButton buttons = DialogButton.OK, CancellationToken? token = default, params string[] buttonsTexts)
			: this(message, null, type, buttons, token, buttonsTexts)
		{
		}

		public DialogMessageSettings(string message, string title, DialogMessageType type = DialogMessageType.Information, DialogButton buttons = DialogButton.OK, CancellationToken? token = default, params string[] buttonsTexts)
			: base(message, title)
		{
			Type = type;
			Buttons = buttons;
			Token = token;
			ButtonsTexts = buttonsTexts;
		}

		public DialogMessageSettings(Func<string> message, Func<string> title, DialogMessageType type = DialogMessageType.Information, DialogButton buttons = DialogButton.OK, CancellationToken? token = default, params string[] buttonsTexts)
			: base(message.Invoke(), title.Invoke())
		{
			Type = type;
			Buttons = buttons;
			Token = token;
			ButtonsTexts = buttonsTexts;
		}

		public DialogMessageSettings(string message, string title, Action[] buttonsActions, DialogMessageType type = DialogMessageType.Information, DialogButton buttons = DialogButton.OK, CancellationToken? token = default, params string[] buttonsTexts)
			: base(message, title)
		{
			Type = type;
			Buttons = buttons;
			Token = token;
			ButtonsActions = buttonsActions;
			ButtonsTexts = buttonsTexts;
		}
	}

	public class CustomDialogMessageSettings : DialogSettings
	{
		public List<object> Nodes { get; set; }

		public CustomDialogMessageSettings(string title, string message, List<object> nodes) : base(message, title)
		{
			Nodes = nodes;
		}
    }

	public class DialogFirmwareUpdateSettings : DialogConfirmSettings
	{
		public IEnumerable<string> VersionElementsBefore { get; set; }

		public IEnumerable<string> VersionElementsAfter { get; set; }

		public string ReleaseNotes { get; set; }

		public DialogFirmwareUpdateSettings(string message, string title, string confirmMessage,
			IEnumerable<string> versionBefore, IEnumerable<string> versionAfter, string releaseNotes = null, CancellationToken? token = default) : base(message, confirmMessage, title, token)
		{
			VersionElementsBefore = versionBefore;
			VersionElementsAfter = versionAfter;
			ReleaseNotes = releaseNotes;
			Token = token;
		}
	}

    public class DialogTroubleshootingSettings : DialogMessageSettings
    {
        public string CauseMessage { get ; set; }
        public string SuggestionMessage {get;set;}

        public DialogTroubleshootingSettings(string causeMessage, string suggestionMessage) : base(string.Empty, string.Empty, DialogMessageType.Information, DialogButton.OK, default, null)
        {
            CauseMessage = causeMessage;
            SuggestionMessage = suggestionMessage;
        }
    }
    #endregion Custom

    public class EntryInputData
    {
        public string Message { get; set; }

        public string Placeholder { get; set; }

        public string DefaultValue { get; set; }

        public bool IsReadOnly { get; set; }
        public Func<string, string> Validation { get; set; }

        public DialogInputType DialogInputType { get; set; }

        public EntryInputData(string message, string placeholder = null, string defaultValue = null, DialogInputType inputType = DialogInputType.Default, bool readOnly = false, Func<string, string> validation = default)
        {
            Message = message ?? string.Empty;
            Placeholder = placeholder ?? string.Empty;
            DefaultValue = defaultValue ?? string.Empty;
            DialogInputType = inputType;
            IsReadOnly = readOnly;
            Validation = validation;
        }
    }
    public class CheckboxData
    {
        public string Label { get; set; }
        public bool Value{ get; set; }
    }
    public class DoubleEntryInputSettings
    {
        public string Title { get; set; }

        public EntryInputData FirstEntry { get; set; }

        public EntryInputData SecondEntry { get; set; }

        public DialogMessageType MessageType { get; set; }

        public DialogButton Button { get; set; }
    }

    public class MinimalDialogSettings
    {
        public string Title { get; set; }

        public DialogButton Button { get; set; }

        public MinimalDialogSettings(string title, DialogButton button)
        {
            Title = title;
            Button = button;
        }
    }
}
