using System.Threading.Tasks;

namespace ObvaVex.Components.Services
{
	/// <summary>
	/// Shows the application's dialogs: messages, inputs, file choosers and loading operations.
	/// </summary>
	public interface IDialogService
	{
		/// <summary>
		/// Shows a message and waits for the user's answer.
		/// </summary>
		DialogResult ShowMessage(DialogMessageSettings settings);

		/// <summary>
		/// Shows a message that closes by itself after <paramref name="timeoutMillis"/> milliseconds.
		/// </summary>
		Task ShowMessageAsync(DialogMessageSettings settings, int timeoutMillis);

		/// <summary>
		/// Shows a message without waiting for the answer, which the returned dialog holds.
		/// </summary>
		IDialog NonModalShowMessage(DialogMessageSettings settings);

		/// <summary>
		/// Shows the cause of a problem and what to do about it, and waits until the user closes it.
		/// </summary>
		DialogResult ShowTroubleshootingMessage(DialogTroubleshootingSettings settings);

		/// <summary>
		/// Asks the user to type a value.
		/// </summary>
		/// <returns>The value, or null when the user cancels.</returns>
		string RequestInput(DialogInputSettings settings);

		/// <summary>
		/// Asks the user to choose among <see cref="DialogInputSettings{T}.Values"/>.
		/// </summary>
		/// <returns>The chosen values, or null when the user cancels.</returns>
		T[] SelectInput<T>(DialogInputSettings<T> settings);

		/// <summary>
		/// Asks the user to choose files to open.
		/// </summary>
		/// <returns>The chosen paths, or null when the user cancels.</returns>
		string[] BrowseFile(DialogFileSettings settings);

		/// <summary>
		/// Asks the user where to save a file.
		/// </summary>
		/// <returns>The chosen path, or null when the user cancels.</returns>
		string SaveFile(DialogFileSettings settings);

		/// <summary>
		/// Shows a loading operation and returns it, so that its caller reports the progress.
		/// </summary>
		LoadingOperation BeginLoadingOperation(BeginLoadingOperationSettings settings);

		/// <summary>
		/// Whether the dialog of <paramref name="operation"/> is still open, that is neither canceled nor ended.
		/// </summary>
		bool StillOpen(LoadingOperation operation);
	}
}
