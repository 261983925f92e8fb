
namespace ObvaVex.Components.Services
{
	/// <summary>
	/// The buttons a message dialog shows.
	/// </summary>
	public enum DialogButton
	{
		/// <summary>Also Ok.</summary>
		OK,
		OkCancel,
		YesNo,
		YesNoCancel,
		/// <summary>Yes, No and their "to all" variants.</summary>
		YesNoToAll,
		/// <summary>No first, then Yes.</summary>
		NoYes,
		RetryCancel,
		/// <summary>OK and Help (also Help).</summary>
		OkHelp,
		/// <summary>OK and a button that opens the troubleshooting message.</summary>
		OKTroubleshooting,
		/// <summary>OK and a button that contacts support.</summary>
		OKSupport,
		/// <summary>Yes, No and a "don't ask again" option.</summary>
		DontAskAgainYesNo,
		/// <summary>Buttons whose texts <see cref="DialogMessageSettings.ButtonsTexts"/> gives (also OkTextButton, Custom01).</summary>
		Custom,
		/// <summary>A question whose confirming button answers Yes (shown as <see cref="YesNo"/>).</summary>
		CancelNowLater = YesNo,
	}
}
