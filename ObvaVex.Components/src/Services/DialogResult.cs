
namespace ObvaVex.Components.Services
{
	/// <summary>
	/// The answer a dialog returns.
	/// </summary>
	public enum DialogResult
	{
		/// <summary>The dialog closed without an answer.</summary>
		None,
		Ok,
		Cancel,
		Yes,
		No,
		/// <summary>The second button of a <see cref="DialogButton.Custom"/> dialog.</summary>
		Custom01
	}
}
