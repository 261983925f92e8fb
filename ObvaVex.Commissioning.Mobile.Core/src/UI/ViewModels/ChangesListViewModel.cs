using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Changes List view model
    /// </summary>
    public partial class ChangesListViewModel : BaseMobileNavigableViewModel
    {
        #region Attributes -------------------------------------------------------------------------

        /// <summary>
        /// Changes list
        /// </summary>
        private List<ChangeAdapter> changes;

        /// <summary>
        /// Current configuration (for revert action)
        /// </summary>
        private Configuration currentConfiguration;

        /// <summary>
        /// Communication status service
        /// </summary>
        private CommunicationStatusService communicationStatus;

        /// <summary>
        /// Conversion service
        /// </summary>
        private ConversionService conversionService;

        /// <summary>
        /// Command used to write unsent changed with NFC device
        /// </summary>
        private ICommand writeNfcCommand;

        /// <summary>
        /// Command used to write revert unsent changed
        /// </summary>
        private ICommand revertCommand;

        #endregion

        #region Properties -------------------------------------------------------------------------

        /// <summary>
        /// Changes list
        /// </summary>
        public List<ChangeAdapter> Changes
        {
            get
            {
                return changes ?? (changes = new List<ChangeAdapter>());
            }
        }

        /// <summary>
        /// Current configuration
        /// </summary>
        public Configuration CurrentConfiguration
        {
            get
            {
                return currentConfiguration;
            }
            set
            {
                currentConfiguration = value;
                UpdateChanges(currentConfiguration?.Parameters);
            }
        }

        /// <summary>
        /// Communication status service
        /// </summary>
        protected CommunicationStatusService CommunicationStatus
        {
            get
            {
                return communicationStatus ?? (communicationStatus = ObvaVex.IoC.Instance.Resolve<CommunicationStatusService>());
            }
        }

        /// <summary>
        /// Conversion service
        /// </summary>
        private ConversionService ConversionService
        {
            get
            {
                return conversionService ?? (conversionService = ObvaVex.IoC.Instance.Resolve<ConversionService>());
            }
        }

        /// <summary>
        /// Command used to write unsent changed with NFC device
        /// </summary>
        public ICommand WriteNfc
        {
            get
            {
                return writeNfcCommand ?? (writeNfcCommand = new DelegateCommand(ExecuteWriteNfc));
            }
        }

        /// <summary>
        /// Command used to write revert unsent changed
        /// </summary>
        public ICommand Revert
        {
            get
            {
                return revertCommand ?? (revertCommand = new DelegateCommand(ExecuteRevert));
            }
        }

        #endregion

        #region Operational Logic ------------------------------------------------------------------

        /// <summary>
        /// Default constructor
        /// </summary>
        public ChangesListViewModel() : base()
        {
            UpdateChanges(MobileWorkspace.Current.ActiveProfile.Parameters);
            PageTitle = ApplicaStrings.Changes;
        }



        /// <summary>
        /// Write configuration in the device
        /// </summary>
        private void ExecuteWriteNfc()
        {
            TaskUtils.DoAction(async () =>
            {
                if (CurrentConfiguration != null)
                {
                    bool result = true;

                    //Create wait loading
                    var operation = new LoadingOperation(ApplicaStrings.PleaseWait, string.Format(ApplicaStrings.ApplyingConfiguration, CommissioningStrings.Configuration.ToLower()), 0, -1)
                    {
                        Cancelable = false,
                        Indeterminate = true
                    };

                    await LoadingService.ExecuteOperationAsync(operation, async () =>
                    {
                        //Apply configuration
                        (result, _) = await MobileWorkspace.Current.ApplyConfiguration(CurrentConfiguration, operation);
                        if (result)
                        {
                            CommunicationStatus.UpdateStatus(string.Format(ApplicaStrings.NfcStatusLoadConfiguration, CurrentConfiguration.Name));
                        }
                    });

                    //Apply configuration result
                    if (result)
                    {
                        //Check if its not alive the connection
                        if (!MobileWorkspace.Current.IsConnectionAlive)
                        {
                            var viewModel = ObvaVex.IoC.Instance.Resolve<NfcPopupViewModel>();
                            viewModel.Title = ApplicaStrings.ApproachNFCToWrite;
                            viewModel.NfcRequest = NfcRequest.Write;
                            EventHandler operationCompleted = null;
                            operationCompleted = (sender, e) =>
                            {
                                ObvaVex.IoC.Instance.Resolve<IMobileNavigator>().GoBackAsync();
                                ObvaVex.IoC.Instance.Resolve<IMobileNavigator>().GoBackAsync();
                                viewModel.OperationCompleted -= operationCompleted;
                            };
                            viewModel.OperationCompleted += operationCompleted;
                            viewModel.Appear();
                        }
                        else
                        {
                            ObvaVex.IoC.Instance.Resolve<IMobileNavigator>().GoBackAsync();
                            ObvaVex.IoC.Instance.Resolve<IMobileNavigator>().GoBackAsync();
                        }
                    }
                }

                //when coming directly from profile screen
                if (CurrentConfiguration == null)
                {
                    Disappear();
                    //Check if its not alive the connection
                    if (!MobileWorkspace.Current.IsConnectionAlive)
                    {
                        var viewModel = ObvaVex.IoC.Instance.Resolve<NfcPopupViewModel>();
                        viewModel.Title = ApplicaStrings.ApproachNFCToWrite;
                        viewModel.NfcRequest = NfcRequest.Write;
                        viewModel.Appear();
                    }
                }
            });
        }



        /// <summary>
        /// Revert changes parameter value
        /// </summary>
        private void ExecuteRevert()
        { 
            foreach (var param in MobileWorkspace.Current.ActiveProfile.Parameters.Select(param => param.Parameter).Where(param => param != null && param.IsModified))
            {
                param.ValueUnion = param.SavedValue;
                param.IsModified = false;
            }

            //when coming directly from profile screen
            if (CurrentConfiguration != null)
            { 
                //Go back two times
                IoC.Instance.Resolve<IMobileNavigator>().GoBackAsync();
                IoC.Instance.Resolve<IMobileNavigator>().GoBackAsync();
                return;
            }
            Disappear();

        }

        #endregion

        #region Change Adapter ------------------------------------------------------------------

        /// <summary>
        /// Class used to hold a change
        /// </summary>
        public class ChangeAdapter
        {
            #region Properties ---------------------------------------------------------------

            /// <summary>
            /// Alias of the parameter changed
            /// </summary>
            public string Alias { get; private set; }

            /// <summary>
            /// Old value
            /// </summary>
            public string OldValue { get; private set; }

            /// <summary>
            /// New value
            /// </summary>
            public string NewValue { get; private set; }

            #endregion

            #region Operational Logic --------------------------------------------------------

            /// <summary>
            /// Default constructor
            /// </summary>
            /// <param name="alias">Alias of the parameter</param>
            /// <param name="oldValue">Old value of the parameter</param>
            /// <param name="newValue">New value of the parameter</param>
            public ChangeAdapter(string alias, string oldValue, string newValue)
            { 
                Alias = alias;
                OldValue = oldValue;
                NewValue = newValue;
            }

            #endregion

        }

        #endregion

    }
}
