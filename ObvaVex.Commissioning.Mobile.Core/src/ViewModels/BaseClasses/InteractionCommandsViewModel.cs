/*
 * Base for pages that offer three shared actions: opening the alarm list, opening the clone page,
 * and saving the current configuration to the cloud under a name the user enters. Initialize
 * subscribes to the NFC manager's ProjectChanged event and Release unsubscribes, so the two calls
 * must be paired; Disappear triggers Release through the base class. When the project changes, the
 * handler detaches itself while its dialog is open. If the user answers OK, it closes the
 * workspace; otherwise it attaches again.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaVex.Commissioning.Contracts;
using ObvaVex.Commissioning.Mobile.NFC.Events;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses
{
    /// <summary>
    /// View model for the interaction commands component.
    /// </summary>
    public abstract class InteractionCommandsViewModel : BaseMobileNavigableViewModel
    {
        private ICommand? goToAlarmsCommand;
        private ICommand? createConfigurationCommand;
        private ICommand? cloneMachineCommand;

        /// <summary>
        /// Each command is built on its first read and then cached in its field.
        /// </summary>
        public ICommand GoToAlarms => goToAlarmsCommand ?? (goToAlarmsCommand = new DelegateCommand(ExecuteGoToAlarms));
        public ICommand CreateConfiguration => createConfigurationCommand ?? (createConfigurationCommand = new DelegateCommand(ExecuteCreateConfiguration));
        public ICommand CloneMachineCommand => cloneMachineCommand ?? (cloneMachineCommand = new DelegateCommand(ExecuteCloneMachine));

        /// <inheritdoc/>
        public override void Initialize()
        {
            base.Initialize();
            // Calling Initialize twice without a Release in between attaches the handler twice, so
            // each event would run it twice.
            MobileWorkspace.Current.NfcManager.ProjectChanged += NfcService_ProjectChanged;
        }

        /// <inheritdoc/>
        public override void Release()
        {
            MobileWorkspace.Current.NfcManager.ProjectChanged -= NfcService_ProjectChanged;

            base.Release();
        }

        private void ExecuteGoToAlarms()
        {
            var viewModel = IoC.Instance.Resolve<AlarmListViewModel>();
            viewModel.Appear();
        }

        private void ExecuteCloneMachine()
        {
            IoC.Instance.Resolve<CloneViewModel>().Appear();
        }

        private void ExecuteCreateConfiguration()
        {
            TaskUtils.DoAction(
                () =>
                {
                    // Saving is refused with an information message until the first monitoring
                    // pass has completed.
                    if (!MobileWorkspace.Current.FirstMonitoringCompleted)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.InitializingParameters, DialogMessageType.Information, DialogButton.OK));
                        return;
                    }

                    // The type test also rejects a null resolution, in which case the analytics
                    // event is simply not logged.
                    if (IoC.Instance.Resolve<IFirebaseAnalyticsService>() is IFirebaseAnalyticsService firebaseAnalyticsService)
                        firebaseAnalyticsService.LogEvent("Action_ConfigurationSave");

                    // The prompt is prefilled with a generated default name, and that name is
                    // preselected so typing replaces it.
                    var input = DialogService.RequestInput(new DialogInputSettings($"{string.Format(ApplicaStrings.InsertConfigurationName, CommissioningStrings.Configuration.ToLower())}", $"{string.Format(ApplicaStrings.SaveConfiguration, CommissioningStrings.Configuration.ToLower())}", DialogInputType.Default, ApplicaStrings.Name)
                    {
                        DefaultValue = MobileWorkspace.Current.GenerateDefaultConfigurationName(),
                        IsTextSelected = true
                    });

                    // A cancelled prompt or a blank name ends the action without a message.
                    if (!string.IsNullOrWhiteSpace(input))
                    {
                        var fileName = Path.GetFileNameWithoutExtension(input);

                        // Accepts only names that survive extension and directory stripping
                        // unchanged. For example, "site.cfg" becomes "site" and "a/b" becomes "b",
                        // so both are rejected.
                        if (input != fileName || string.IsNullOrWhiteSpace(input))
                        {
                            // The error message is not awaited, so the action returns at once.
                            DialogService.ShowMessageAsync(new DialogMessageSettings(string.Format(ApplicaStrings.InvalidConfigurationName, CommissioningStrings.Configuration.ToLower()), null, DialogMessageType.Error, DialogButton.OK), 2000);
                            return;
                        }

                        MobileWorkspace.Current.SaveCloudConfigurationRequest(input);
                    }
                }
            );
        }

        private void NfcService_ProjectChanged(object sender, NFCHeaderEventArg e)
        {
            // Detaching first means further ProjectChanged events raised while the dialog is open
            // are not handled by this instance.
            MobileWorkspace.Current.NfcManager.ProjectChanged -= NfcService_ProjectChanged;

            var result = DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ProjectChanged, null, DialogMessageType.Information, DialogButton.OK));

            // The task returned by Close is not awaited, so the handler returns before closing
            // finishes. Any other result reattaches the handler.
            if (result == DialogResult.Ok)
                MobileWorkspace.Current.Close(true).ConfigureAwait(false);
            else
                MobileWorkspace.Current.NfcManager.ProjectChanged += NfcService_ProjectChanged;
        }
    }
}
