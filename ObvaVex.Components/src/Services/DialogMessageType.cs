
namespace ObvaVex.Components.Services
{
	/// <summary>
	/// The kind of a dialog message, which sets its icon and tone.
	/// </summary>
	public enum DialogMessageType
	{
		None,
		/// <summary>A notice (also Info, Alert).</summary>
		Information,
		/// <summary>Also Query.</summary>
		Question,
		Warning,
		/// <summary>Also Failure.</summary>
		Error,
		Critical,
		Success,
		/// <summary>The message asks the user to act before going on.</summary>
		UserInteractionRequired,
		/// <summary>The message is about the network connection.</summary>
		Network
	}
}
