/*
 * Exposes a LoadingOperation to a progress dialog through derived text, visibility and progress
 * properties. Update swaps in a new operation and raises change notifications for every derived
 * property on a thread-pool task. While one such task runs, further calls only record the latest
 * operation. When the task finishes it re-runs Update with that operation, so a burst of updates
 * collapses into at most one pending refresh.
 */
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using System;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
	public class ProgressDialogViewModel : NotificableEntity
	{

		private LoadingOperation operation;
		public LoadingOperation Operation
		{
			get => operation;
			set => SetProperty(ref operation, value);
		}

		/// <summary>
		/// Title is shown only when Message is non-blank; otherwise the operation's title moves
		/// into Description instead, so it does not appear twice.
		/// </summary>
		public string Title => !string.IsNullOrWhiteSpace(operation?.Message) ? Operation?.Title ?? string.Empty : string.Empty;
		public bool HasTitle => !string.IsNullOrWhiteSpace(Title);
		public string Description => Operation?.Message ?? Operation?.Title ?? string.Empty;
		public bool HasDescription => !string.IsNullOrWhiteSpace(Description);
		public string ProgressText => Operation?.FormattedProgress ?? string.Empty;
		public bool HasProgressText => !string.IsNullOrWhiteSpace(Operation?.FormattedProgress);

		private double progress = 0d;
		public double Progress
		{
			get
			{
				// For a determinate operation the bar is Progress divided by Total, with 0 and 1
				// used when either is missing; otherwise the stored field is returned.
				if (Operation?.Indeterminate == false)
					return (Operation?.Progress ?? 0) / (Operation?.Total ?? 1);
				return progress;
			}
			set => SetProperty(ref progress, value);
		}

		public string PercentageText => $"{(int)((Operation?.Progress ?? 0) / (Operation?.Total ?? 1) * 100)}%";
		public bool HasPercentageText => !Indeterminate;

		/// <summary>
		/// With no operation, the dialog is indeterminate and not cancelable.
		/// </summary>
		public bool Indeterminate => Operation?.Indeterminate ?? true;
		public bool Cancelable => Operation?.Cancelable ?? false;

		public ProgressDialogViewModel(LoadingOperation operaion)
		{
			Operation = operaion;
		}

		private bool canUpdate = true;
		private bool needRefresh;
		private readonly object updateLock = new object();
		private LoadingOperation lastOperation;
		public void Update(LoadingOperation operation)
		{
			lock (updateLock)
			{
				if (!canUpdate)
				{
					lastOperation = operation;
					needRefresh = true;
					return;
				}

				// canUpdate is cleared under the lock, so only one notification task runs at a
				// time.
				canUpdate = false;
			}
			Task.Run(() =>
			{
				try
				{
					Operation = operation;
					//? Notify change in all labels
					OnPropertyChanged(nameof(Title));
					OnPropertyChanged(nameof(HasTitle));
					OnPropertyChanged(nameof(Description));
					OnPropertyChanged(nameof(HasDescription));
					OnPropertyChanged(nameof(ProgressText));
					OnPropertyChanged(nameof(HasProgressText));
					OnPropertyChanged(nameof(Progress));
					OnPropertyChanged(nameof(PercentageText));
					OnPropertyChanged(nameof(HasPercentageText));
					OnPropertyChanged(nameof(Indeterminate));
					OnPropertyChanged(nameof(Cancelable));
				}
				finally
				{
					lock (updateLock)
					{
						// Update is re-entered while this thread still holds the lock. Monitor
						// locks are reentrant, and canUpdate was just reset, so the call starts a
						// fresh task for the stored operation.
						canUpdate = true;
						if (needRefresh)
						{
							needRefresh = false;
							this.Update(lastOperation);
						}
					}
				}
			});
		}
	}
}
