/*
 * Page that shows the configuration wizard's web content from the workspace's current UI folder.
 * Applying changes opens the changes list, and an error reopens this page through its factory.
 */
using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.Commands;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class DynamicUIViewModel : WebContentViewModel
    {
        #region Commands

        ICommand applyChangesCommand;
        /// <summary>
        /// Created on first use and reused afterwards.
        /// </summary>
        public ICommand ApplyChanges => applyChangesCommand ?? (applyChangesCommand = new DelegateCommand(ExecuteApplyChanges));

        #endregion Commands

        #region Constructors

        public DynamicUIViewModel()
        {
            PageTitle = ApplicaStrings.ConfigurationWizard;
            SetRootFolder(MobileWorkspace.Current.GetCurrentUIFolderPath());
        }

        #endregion Constructors

        #region Methods

        void ExecuteApplyChanges()
        {
            MasterPageViewModel.ChangesListViewModelFactory().Appear();
        }

        /// <summary>
        /// Recovers from an error by navigating to whatever the DynamicUI factory returns.
        /// </summary>
        public override void OnError()
        {
            MasterPageViewModel.DynamicUIViewModelFactory().Appear();
        }

        #endregion Methods
    }
}
