
namespace ObvaVex.Components.Services
{
	/// <summary>
	/// A dialog shown without blocking its caller (see <see cref="IDialogService.NonModalShowMessage"/>).
	/// </summary>
	public interface IDialog
	{
		/// <summary>
		/// The answer the user gave so far; <see cref="DialogResult.None"/> while the dialog waits.
		/// </summary>
		DialogResult Result { get; }

		/// <summary>
		/// Brings the dialog in front of the other views.
		/// </summary>
		void AppearForeground();

		/// <summary>
		/// Closes the dialog.
		/// </summary>
		void Disappear();
	}
}
