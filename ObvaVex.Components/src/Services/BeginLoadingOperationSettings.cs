using System;

namespace ObvaVex.Components.Services
{
	/// <summary>
	/// Describes a loading operation that <see cref="IDialogService.BeginLoadingOperation"/> shows.
	/// </summary>
	public class BeginLoadingOperationSettings
	{
		/// <summary>
		/// The message shown while the operation runs.
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// Called when the user cancels the operation; when null the operation cannot be canceled.
		/// </summary>
		public Action OnCancel { get; set; }

		/// <summary>
		/// A cancelable operation showing <paramref name="message"/>, which calls <paramref name="onCancel"/> when canceled.
		/// </summary>
		public static BeginLoadingOperationSettings Standard(string message, Action onCancel)
		{
			return new BeginLoadingOperationSettings { Message = message, OnCancel = onCancel };
		}
	}
}
