using ObvaVex.Components.ViewModels;
using ObvaVex.Targeting.Messages;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.ViewModels
{
    /// <summary>
    /// The status bar of the main view: it shows the last <see cref="StatusMessage"/> sent through the Messenger.
    /// </summary>
    /// <seealso cref="ObvaVex.Components.ViewModels.BaseViewModel" />
    public class StatusBarViewModel : BaseViewModel
    {
        /// <summary>
        /// The text of the last status message (the active target's name; empty when there is none).
        /// </summary>
        public string Text
        {
            get { return text; }
            private set { SetProperty(ref text, value); }
        }
        private string text = string.Empty;

        /// <summary>
        /// The target status of the last status message.
        /// </summary>
        public TargetStatus Status
        {
            get { return status; }
            private set { SetProperty(ref status, value); }
        }
        private TargetStatus status;

        /// <summary>
        /// Creates the status bar, which listens to the <see cref="StatusMessage"/>s until it is disposed.
        /// </summary>
        public StatusBarViewModel()
        {
            Messenger.Instance.Register<StatusMessage>(this, OnStatusMessage);
        }

        /// <inheritdoc/>
        protected override void OnDispose()
        {
            Messenger.Instance.Unregister<StatusMessage>(this);
            base.OnDispose();
        }

        private void OnStatusMessage(StatusMessage message)
        {
            Text = message.Text ?? string.Empty;
            Status = message.Status;
        }
    }
}
