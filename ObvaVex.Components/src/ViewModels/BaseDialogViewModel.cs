using ObvaVex.Components.Services;

namespace ObvaVex.Components.ViewModels
{
    /// <summary>
    /// Base class of the view models shown as modal dialogs: <see cref="AppearDialog"/> shows the view and gives the
    /// <see cref="Result"/> that the view model set before its view closed.
    /// </summary>
    /// <seealso cref="ObvaVex.Components.ViewModels.BaseNavigableViewModel" />
    public class BaseDialogViewModel : BaseNavigableViewModel
    {
        /// <summary>
        /// The title of the dialog.
        /// </summary>
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }
        private string title;

        /// <summary>
        /// The answer of the dialog; <see cref="DialogResult.None"/> until the user gives one.
        /// </summary>
        public DialogResult Result
        {
            get { return result; }
            set { SetProperty(ref result, value); }
        }
        private DialogResult result;

        /// <summary>
        /// Shows the dialog modally and returns when its view closes.
        /// </summary>
        /// <returns>The <see cref="Result"/>; <see cref="DialogResult.None"/> if the dialog closed without an answer or has no view.</returns>
        public DialogResult AppearDialog()
        {
            IsModal = true;
            Result = DialogResult.None;
            Appear();
            return Result;
        }
    }
}
