using System;
using System.Threading.Tasks;
using ObvaVex.Components.ViewModels;

namespace ObvaVex.Components.Services
{
	/// <summary>
	/// Gives access to what depends on the platform the application runs on: folders, versions, themes, main view and connectivity.
	/// </summary>
	public interface IPlatformService
	{
		/// <summary>
		/// Occurs when the device's ability to connect to the internet changes.
		/// </summary>
		event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;

		/// <summary>
		/// The folder where the application keeps its data.
		/// </summary>
		string ApplicationDataDirectory { get; }

		/// <summary>
		/// The folder where the application keeps the data that only it may read.
		/// </summary>
		string ApplicationReservedDirectory { get; }

		string AssemblyName { get; }

		string AssemblyVersion { get; }

		/// <summary>
		/// The user's documents folder.
		/// </summary>
		string DocumentsDirectory { get; }

		/// <summary>
		/// Whether the verbose debug mode is on; it is kept in the registry.
		/// </summary>
		bool IsVerboseDebugEnabled { get; set; }

		PlatformOS CurrentPlatformOS { get; }

		IFileSystem IFileSystem { get; }

		void ActivateMainWiew();

		void ChangeTheme(string themeName);

		void DisableMainView(bool overrideCursor = true);

		void EnableMainView();

		/// <summary>
		/// Checks whether the device can reach the internet within <paramref name="timeout"/> milliseconds.
		/// </summary>
		Task<bool> IsConnectedAsync(int timeout = 5000);

		/// <summary>
		/// Loads the saved views layout and applies it to <paramref name="viewModel"/>.
		/// </summary>
		void LoadViewsLayout(INavigableViewModel viewModel);

		/// <summary>
		/// Opens a file or folder.
		/// </summary>
		bool OpenFilePath(string filePath);

		/// <summary>
		/// Resets the views layout of <paramref name="viewModel"/> to its defaults.
		/// </summary>
		bool ResetViewsLayout(INavigableViewModel viewModel);

		/// <summary>
		/// Saves the current views layout of <paramref name="viewModel"/>.
		/// </summary>
		void SaveViewsLayout(INavigableViewModel viewModel);

		/// <summary>
		/// Starts the application, optionally passing it a file name.
		/// </summary>
		void StartApplication(string fileName = null);

		/// <summary>
		/// Applies <paramref name="isDarkTheme"/> to the native (platform) views.
		/// </summary>
		void SetNativeDarkTheme(ThemeEnum isDarkTheme);

		/// <summary>
		/// Applies <paramref name="isDarkTheme"/> to the application's resources.
		/// </summary>
		void SetDarkTheme(ThemeEnum isDarkTheme);

		Task RequestNotificationPermissions();
	}
}
