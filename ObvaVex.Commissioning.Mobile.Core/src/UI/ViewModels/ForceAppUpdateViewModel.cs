using System.Windows.Input;
using ObvaVex.Commissioning.Contracts;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.Commands;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
	/// <summary>
    /// ViewModel to manage the "Force App Update" dialog.
    /// </summary>
	public class ForceAppUpdateViewModel : BaseMobileNavigableViewModel
	{
        #region " Commands "

        /// <summary>
        /// Command executed when the App Store button is pressed.
        /// </summary>
		private ICommand cmdUpdate;
		public ICommand CmdUpdate
		{
			get { return cmdUpdate ?? (cmdUpdate = new DelegateCommand(UpdateApp, null)); }
		}

		#endregion

		#region " Properties "

        /// <summary>
        /// Gets the message to be displayed.
        /// </summary>
		public string Message
		{
            get
            {
                return string.Format(ApplicaStrings.NewVersionAvailable, WorkspacePathsProvider.AppName);
            }
		}

		#endregion

		#region " Methods "

        /// <summary>
        /// Opens the App Store of the mobile OS.
        /// </summary>
		private void UpdateApp()
        {
            IStoreService storeService = IoC.Instance.Resolve<IStoreService>();

            storeService?.NavigateToStore();
        }

		#endregion
	}
}
