/*
 * Abstract base for popups. The constructor marks each popup as modal. The cancel command's
 * default action is Disappear, which releases the popup and hands it back to the navigator.
 */
using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Components.Commands;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses
{
    public abstract class CustomPopupViewModel : BaseMobileNavigableViewModel
    {
        private string title = string.Empty;
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        private string cancelText = string.Empty;
        public string CancelText
        {
            get => cancelText;
            set => SetProperty(ref cancelText, value);
        }

        protected ICommand onCancel;
        /// <summary>
        /// The command is created on first read and the same instance is returned afterwards.
        /// </summary>
        public ICommand OnCancel => onCancel ?? (onCancel = new DelegateCommand(ExecuteOnCancel));

        public CustomPopupViewModel() : base()
        {
            IsModal = true;
        }

        /// <summary>
        /// Overrides that add work should still call base, or cancelling will no longer close the
        /// popup.
        /// </summary>
        protected virtual void ExecuteOnCancel()
        {
            Disappear();
        }
    }
}
