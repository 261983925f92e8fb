using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObvaVex.Components.Entities;

namespace ObvaVex.Components.Services
{
	/// <summary>
	/// A long operation shown to the user while it runs: its message and title, its progress, and whether the user can cancel it.
	/// The operation notifies every change of its properties, and raises <see cref="Cancelled"/> once when it is canceled.
	/// </summary>
	public class LoadingOperation : NotificableEntity
	{
		private class State
		{
			public string Message;
			public string Title;
			public double Progress;
			public double Total;
			public bool Indeterminate;
			public bool Cancelable;
		}

		private readonly Stack<State> states = new Stack<State>();
		private readonly object statesLock = new object();

		private string message;
		private string title;
		private double progress;
		private double total;
		private bool indeterminate;
		private bool cancelable;
		private bool hidden;
		private bool isCanceled;
		private bool isCompleted;
		private string progressFormat;
		private DateTime? startTime;

		/// <summary>
		/// Creates an operation; a <paramref name="total"/> not above zero makes it indeterminate.
		/// </summary>
		/// <param name="operationName">The message shown while the operation runs.</param>
		/// <param name="title">The title shown above the message.</param>
		/// <param name="completed">The progress made so far.</param>
		/// <param name="total">The progress at which the operation is complete.</param>
		public LoadingOperation(string operationName = null, string title = null, double completed = 0, double total = -1)
		{
			message = operationName;
			this.title = title;
			progress = completed;
			this.total = total;
			indeterminate = total <= 0;
			startTime = DateTime.Now;
		}

		/// <summary>
		/// Occurs once, when the operation is canceled.
		/// </summary>
		public event EventHandler Cancelled;

		/// <summary>
		/// The message shown while the operation runs.
		/// </summary>
		public string Message
		{
			get => message;
			set => SetProperty(ref message, value);
		}

		/// <summary>
		/// The title shown above the message.
		/// </summary>
		public string Title
		{
			get => title;
			set => SetProperty(ref title, value);
		}

		/// <summary>
		/// The progress made so far, out of <see cref="Total"/>.
		/// </summary>
		public double Progress
		{
			get => progress;
			private set
			{
				if (SetProperty(ref progress, value))
					OnPropertyChanged(nameof(FormattedProgress));
			}
		}

		/// <summary>
		/// The progress at which the operation is complete.
		/// </summary>
		public double Total
		{
			get => total;
			private set
			{
				if (SetProperty(ref total, value))
					OnPropertyChanged(nameof(FormattedProgress));
			}
		}

		/// <summary>
		/// Whether the progress is unknown, so that only a running indicator is shown.
		/// </summary>
		public bool Indeterminate
		{
			get => indeterminate;
			set
			{
				if (SetProperty(ref indeterminate, value))
					OnPropertyChanged(nameof(FormattedProgress));
			}
		}

		/// <summary>
		/// Whether the user can cancel the operation.
		/// </summary>
		public bool Cancelable
		{
			get => cancelable;
			set => SetProperty(ref cancelable, value);
		}

		/// <summary>
		/// Whether the operation runs without being shown.
		/// </summary>
		public bool Hidden
		{
			get => hidden;
			set => SetProperty(ref hidden, value);
		}

		/// <summary>
		/// Whether the operation has been canceled. Setting it to <c>true</c> the first time raises <see cref="Cancelled"/>.
		/// </summary>
		public bool IsCanceled
		{
			get => isCanceled;
			set
			{
				if (SetProperty(ref isCanceled, value) && value)
					Cancelled?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Whether the operation has ended; the loading service sets it when the operation's work is over.
		/// </summary>
		public bool IsCompleted
		{
			get => isCompleted;
			set => SetProperty(ref isCompleted, value);
		}

		/// <summary>
		/// When the operation started; set at creation, a loading service may set it again when it starts the work.
		/// </summary>
		public DateTime? StartTime
		{
			get => startTime;
			set => SetProperty(ref startTime, value);
		}

		/// <summary>
		/// The composite format of <see cref="FormattedProgress"/>: {0} is <see cref="Progress"/>, {1} is <see cref="Total"/> (for example "{0}/{1} KB").
		/// </summary>
		public string ProgressFormat
		{
			get => progressFormat;
			set
			{
				if (SetProperty(ref progressFormat, value))
					OnPropertyChanged(nameof(FormattedProgress));
			}
		}

		/// <summary>
		/// The progress written with <see cref="ProgressFormat"/>; empty when there is no format or the operation is indeterminate.
		/// </summary>
		public string FormattedProgress => Indeterminate || string.IsNullOrEmpty(ProgressFormat) ? string.Empty : string.Format(ProgressFormat, Progress, Total);

		/// <summary>
		/// Cancels the operation (see <see cref="IsCanceled"/>).
		/// </summary>
		public void Cancel()
		{
			IsCanceled = true;
		}

		/// <summary>
		/// Sets the progress to <paramref name="progress"/> out of <paramref name="total"/>; a positive total makes the operation determinate.
		/// </summary>
		public void UpdateProgress(double progress, double total)
		{
			Total = total;
			Progress = progress;
			if (total > 0)
				Indeterminate = false;
		}

		/// <summary>
		/// Shows <paramref name="message"/> and sets the progress to <paramref name="percent"/> out of 100.
		/// </summary>
		public void Report(string message, double percent)
		{
			Message = message;
			UpdateProgress(percent, 100);
		}

		/// <summary>
		/// Saves the current message, title, progress and cancelability, so that a nested step can change them
		/// until <see cref="PopState"/>; the arguments that are not null are applied at once.
		/// </summary>
		public void PushState(string message = null, string title = null, bool? indeterminate = null, bool? cancelable = null)
		{
			lock (statesLock)
			{
				states.Push(new State
				{
					Message = Message,
					Title = Title,
					Progress = Progress,
					Total = Total,
					Indeterminate = Indeterminate,
					Cancelable = Cancelable
				});
			}

			if (message != null)
				Message = message;
			if (title != null)
				Title = title;
			if (indeterminate.HasValue)
				Indeterminate = indeterminate.Value;
			if (cancelable.HasValue)
				Cancelable = cancelable.Value;
		}

		/// <summary>
		/// Restores the state saved by the last <see cref="PushState"/>; does nothing when none is saved.
		/// </summary>
		public void PopState()
		{
			State state;
			lock (statesLock)
			{
				if (states.Count == 0)
					return;
				state = states.Pop();
			}

			Message = state.Message;
			Title = state.Title;
			Total = state.Total;
			Progress = state.Progress;
			Indeterminate = state.Indeterminate;
			Cancelable = state.Cancelable;
		}

		/// <summary>
		/// Runs <paramref name="action"/> as a step of this operation, on the thread that runs the operation; a canceled
		/// operation skips it.
		/// </summary>
		public Task WhileExecutingAsync(Action action)
		{
			if (IsCanceled)
				return Task.CompletedTask;

			try
			{
				action();
				return Task.CompletedTask;
			}
			catch (Exception ex)
			{
				return Task.FromException(ex);
			}
		}
	}
}
