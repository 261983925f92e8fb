/*
 * Handles user interaction on a wizard page whose items and switches are bound to
 * WizardViewModel.WizardElementAdapter objects. A switch toggle writes a BOOL parameter through
 * MobileWorkspace.Current. Selecting an item runs the element's configured actions in fixed groups
 * on a background task: workspace actions first (save, load, compare, parameter edits, export,
 * status writes), then links and downloads, then export sharing, then tab navigation. A shared
 * error string links the groups, so any failure reported in one group stops that group and every
 * later one. Export actions run twice: the first pass produces the file path, and the export pass
 * shares it through ExportDocument.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Components.Services;
using Pribero.Compiler.DataModel;
using ObvaVex.Commissioning.Mobile.UI.Converters;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Utils;
using ObvaVex.Targeting;
using Xamarin.Essentials;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Collections;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlFilePath("Views/WizardView.xaml")]
    public partial class WizardView : InitContentPage
    {
        /// <summary>
        /// Casts BindingContext on each access, so it is null when no context is set and throws if
        /// the context is some other type.
        /// </summary>
        private WizardViewModel ViewModel => (WizardViewModel)BindingContext;

        /// <summary>
        /// Inizializza tutti i componenti contenuti nella view
        /// </summary>
        public WizardView()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// Intercetta la modifica del BindingContext
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

        }

        /// <inheritdoc/>
        protected override void OnAppearing()
        {
            // Without a view model the page cannot work, so the home view model is shown and
            // base.OnAppearing is skipped.
            if (BindingContext == null)
            {
                MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
                return;
            }

            base.OnAppearing();
            // A total of -1 with 500 completed is passed to the loading service as a progress
            // descriptor while the view model prepares its content.
            LoadingOperation loadingOperation = new LoadingOperation(
                operationName: ApplicaStrings.PleaseWait,
                title: ApplicaStrings.Loading,
                completed: 500,
                total: -1);
            
            // The loading operation is started but not awaited, so OnAppearing returns before
            // ViewModel.OnAppearing has finished.
            var result = ViewModel?.LoadingService?.ExecuteOperationAsync(loadingOperation, ()=> {
                ViewModel?.OnAppearing();
            });            
        }

        private void ItemSelected(object sender, EventArgs e)
        {
            // The adapter comes from the tapped element's BindingContext. Items whose element has
            // no Actions array do nothing when selected.
            var element = (sender as VisualElement)?.BindingContext as WizardViewModel.WizardElementAdapter;
            if (element != null)
            {
                if (element.Element?.Actions != null)
                {
                    // ExecuteActions is async void, so this call returns immediately and any
                    // failures are reported inside it through popups.
                    ExecuteActions(element);
                }
            }
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            var switchSender = sender as Switch;
            if (switchSender == null)
                return;

            // Value is a bool, so isActive is a nullable copy that is null only when the event
            // args are null.
            var isActive = e?.Value;
            var switchAdapter = switchSender.BindingContext as WizardViewModel.WizardElementAdapter;
            // A write happens only for BOOL parameters that already hold a value and whose stored
            // BOOL differs from the new switch state. Toggling to the value already stored writes
            // nothing.
            if (switchAdapter != null &&                
                switchAdapter.VisibleParameter.DataKind.MatchWith(Targeting.DataKind.BOOL) &&                 
                switchAdapter.VisibleParameter.ValueUnion.HasValue &&
                isActive.HasValue &&
                switchAdapter.VisibleParameter.ValueUnion.Value.BOOL != (bool)isActive
            )
            {
                // The value is sent as upper-case text, for example true becomes "TRUE".
                MobileWorkspace.Current?.SetParameterValue(switchAdapter.VisibleParameter,
                    isActive.HasValue ? isActive.Value.ToString()?.ToUpper() : null);
            }

        }

        /// <summary>
        /// Runs every action of the adapter's element, grouped by type rather than in declared
        /// order. A shared error string and a skip flag decide whether later actions and later
        /// groups still run.
        /// </summary>
        private async void ExecuteActions(WizardViewModel.WizardElementAdapter adapter)
        {
            if (adapter?.Element?.Actions == null || adapter.Element.Actions.Length == 0)
                return;


            // The whole sequence runs on a pool thread. The launcher and browser calls below are
            // sent to the UI thread through IDispatcherService.
            await Task.Run(async() =>
            {                
                // This group excludes only Download, Link and Tab, so Export actions run here too.
                // That first pass produces pathExport for the exports group below.
                var actions = adapter.Element.Actions.Where(a => a.Type != ActionType.Download && a.Type != ActionType.Link && a.Type != ActionType.Tab).ToList();
                var links = adapter.Element.Actions.Where(a => a.Type == ActionType.Download || a.Type == ActionType.Link).ToList();
                var tabs = adapter.Element.Actions.Where(a => a.Type == ActionType.Tab).ToList();
                var exports = adapter.Element.Actions.Where(a => a.Type == ActionType.Export).ToList();

                // error is shared by every group. Once it is set, the current group's loop stops
                // and every later group is skipped by its guard.
                String error = null;
                String pathExport = null;
                                                
                if (actions.Count>0)
                {
                    LoadingOperation loadingOperation = new LoadingOperation(
                        operationName: ApplicaStrings.PleaseWait,
                        title: ApplicaStrings.Loading,
                        completed: 0,
                        total: -1);
                    // The progress popup cannot be cancelled and has no measurable progress while
                    // the actions run.
                    loadingOperation.Cancelable = false;
                    loadingOperation.Indeterminate = true;
                    await ObvaVex.IoC.Instance.Resolve<IPopupService>()?.ShowProgress(loadingOperation);
                    
                    foreach (var action in actions)
                    {
                        // skip ends the loop without an error message. Save sets it when the user
                        // cancels the name prompt.
                        bool skip = false;
                        switch (action.Type)
                        {
                            case ActionType.Save:
                                {
                                    try
                                    {
                                        String label = action.Value;
                                        // A blank Value asks the user for a name through a dialog,
                                        // prefilled with a generated name and with the text
                                        // selected.
                                        if (string.IsNullOrWhiteSpace(label))
                                            label = ViewModel.DialogService.RequestInput(new DialogInputSettings(String.Format(ApplicaStrings.InsertConfigurationName, CommissioningStrings.Configuration.ToLower()), String.Format(ApplicaStrings.SaveConfiguration, CommissioningStrings.Configuration.ToLower()), 
                                                type: DialogInputType.Default, placeHolder: ApplicaStrings.Name)
                                            {
                                                DefaultValue = MobileWorkspace.Current.GenerateDefaultConfigurationName(),
                                                IsTextSelected = true
                                            });

                                        // A null label means the prompt was cancelled. A label is
                                        // rejected when it differs from its own file name without
                                        // extension, for example "plant.cfg" becomes "plant" and
                                        // "a/b" becomes "b", so both are invalid.
                                        if (label == null)
                                            skip = true;
                                        else if (string.IsNullOrWhiteSpace(label) || label != Path.GetFileNameWithoutExtension(label))
                                            error = String.Format(ApplicaStrings.InvalidConfigurationName, CommissioningStrings.Configuration.ToLower());                                        
                                        else if (!MobileWorkspace.Current.SaveCloudConfigurationSilent(label))
                                            error = ApplicaStrings.SavingFailed;
                                    }
                                    catch (Exception ex)
                                    {
                                        error = ex.Message;
                                    }
                                }
                                break;

                            case ActionType.Load:
                                {
                                    try
                                    {
                                        // Value is a file name relative to the wizard folder. The
                                        // loaded data is bound to the current workspace, then
                                        // applied while the progress message shows the apply step.
                                        var configuration = new Configuration(ConfigurationData.Load(PathUtils.Combine(MobileWorkspace.Current.Paths.WizardFolder, action.Value)), MobileWorkspace.Current.Workspace);
                                        loadingOperation.Message = string.Format(ApplicaStrings.ApplyingConfiguration, CommissioningStrings.Configuration.ToLower());
                                        var rst = await MobileWorkspace.Current.ApplyConfiguration(configuration, loadingOperation);
                                    }
                                    catch (Exception ex)
                                    {
                                        error = ex.Message;
                                    }
                                }
                                break;

                            case ActionType.Compare:
                                {
                                    try
                                    {
                                        // The compare view model is resolved from the container,
                                        // given the configuration loaded from the wizard folder,
                                        // refreshed with UpdateChanges(true), and then exported.
                                        var compareView = ObvaVex.IoC.Instance.Resolve<ParametersCompareViewModel>();
                                        compareView.CurrentConfiguration = new Configuration(ConfigurationData.Load(PathUtils.Combine(MobileWorkspace.Current.Paths.WizardFolder, action.Value)), MobileWorkspace.Current.Workspace);
                                        compareView.UpdateChanges(true);
                                        compareView.ExecuteExport();
                                    }
                                    catch (Exception ex)
                                    {
                                        error = ex.Message;
                                    }
                                }
                                break;

                            case ActionType.Parameter:
                                {
                                    try
                                    {                                       
                                        // Only a parameter of the active profile with the given
                                        // name and a Watch counts. Without a Watch, the write and
                                        // read below would have nothing to act on.
                                        var param = MobileWorkspace.Current.ActiveProfile.Parameters.FirstOrDefault(p => p != null && p.Name == action.Param && p.Watch != null);
                                        if (param == null)
                                        {
                                            error = String.Format(ObvaVex.Commissioning.Resources.CommissioningStrings.UnableToGetParameter_0, action.Param);
                                            // This break leaves the switch, so the ParameterValue
                                            // notification is skipped and the error is shown by
                                            // the check after the switch.
                                            break;
                                        }

                                        // With no Value, the user edits the parameter in a popup.
                                        // Otherwise the text is parsed and written directly.
                                        if (String.IsNullOrWhiteSpace(action.Value))
                                            await ObvaVex.IoC.Instance.Resolve<IPopupService>().EditParam(param);
                                        else
                                        {
                                            // ParseAndConvertValue returns an error text, and a
                                            // blank return means the conversion into temp
                                            // succeeded.
                                            error = param.ParseAndConvertValue(action.Value, false, out ValueUnion temp);
                                            if (string.IsNullOrWhiteSpace(error))
                                            {
                                                if (!param.Watch.Write(temp))
                                                    error = String.Format(ObvaVex.Commissioning.Resources.CommissioningStrings.UnableToSetParameter_0, action.Param);

                                                // The value is read back even when the write failed,
                                                // so the local ValueUnion reflects whatever the
                                                // Watch reports.
                                                if (param.Watch.Read(out ValueUnion? read))
                                                    param.ValueUnion = read;
                                            }
                                        }
                                        // Notifies the adapter so its bound ParameterValue is
                                        // shown again after the write or edit.
                                        adapter.OnPropertyChanged(nameof(adapter.ParameterValue));
                                    }
                                    catch (Exception ex)
                                    {
                                        error = ex.Message;
                                    }
                                }
                                break;


                            case ActionType.Export:
                                {
                                    try
                                    {
                                        // continue moves straight to the next action and bypasses
                                        // the error and skip checks after the switch.
                                        if (MobileWorkspace.Current == null)
                                            continue;

                                        // Clears the search text and disables every available tag
                                        // before ExportParametersList runs. The returned path is
                                        // kept for the exports group.
                                        MobileWorkspace.Current.SearchText = string.Empty;
                                        var availableTags = MobileWorkspace.Current.AvailableTags;
                                        availableTags?.ForEach(t => { t.Enabled = false; });
                                        var res = await MobileWorkspace.Current.ExportParametersList();
                                        pathExport = res;
                                    }
                                    catch (Exception ex)
                                    {
                                        error = ex.Message;
                                    }
                                }
                                break;

                            case ActionType.WriteParam:
                                {
                                    try
                                    {
                                        // Without a Param name, the wizard's global WizardStatus
                                        // parameter is written. Without a Value, the text
                                        // false.ToString() ("False") is used.
                                        var parameterName = string.IsNullOrWhiteSpace(action.Param) ? MobileWorkspace.Current?.Wizard?.Global?.WizardStatus : action.Param;
                                        var value = !string.IsNullOrWhiteSpace(action.Value) ? action.Value : false.ToString();
                                        // Unlike the Parameter case, the lookup is in the
                                        // workspace's full parameter list, not the active profile.
                                        var parameter = MobileWorkspace.Current?.Workspace?.Parameters?.FirstOrDefault(p => p.Name == parameterName);
                                        if (parameter == null)
                                            error = String.Format(ObvaVex.Commissioning.Resources.CommissioningStrings.UnableToGetParameter_0, parameterName);
                                        else
                                        {
                                            error = parameter.ParseAndConvertValue(value, false, out ValueUnion converted);
                                            if (string.IsNullOrWhiteSpace(error))
                                            {
                                                if (!parameter.Watch.Write(converted))
                                                    error = String.Format(ObvaVex.Commissioning.Resources.CommissioningStrings.UnableToSetParameter_0, parameterName);

                                                // Reads the value back after the write attempt so
                                                // the local value matches the Watch.
                                                if (parameter.Watch.Read(out ValueUnion? read))
                                                    parameter.ValueUnion = read;
                                            }
                                        }
                                        adapter.OnPropertyChanged(nameof(adapter.ParameterValue));

                                        // When there is no live connection, the write must be
                                        // completed over NFC. The task waits on the event until
                                        // the popup reports completion or cancellation.
                                        if (!MobileWorkspace.Current.IsConnectionAlive)
                                        {
                                            var manualResetEvent = new ManualResetEvent(false);
                                            var popup = ObvaVex.IoC.Instance.Resolve<NfcPopupViewModel>();
                                            // On cancel, every modified parameter of the active
                                            // profile returns to its SavedValue and loses its
                                            // modified flag. The error set here stops the
                                            // remaining actions.
                                            popup.CancelAction = () =>
                                            {
                                                foreach (var modified in MobileWorkspace.Current.ActiveProfile.Parameters.Select(p => p.Parameter).Where(p => p != null && p.IsModified))
                                                {
                                                    modified.ValueUnion = modified.SavedValue;
                                                    modified.IsModified = false;
                                                }
                                                error = ApplicaStrings.UnableToCompleteOperation;
                                                manualResetEvent.Set();
                                            };
                                            // On completion, the modified flags are only cleared,
                                            // because the written values now match what the NFC
                                            // write stored.
                                            EventHandler operationCompleted = (sender, e) =>
                                            {
                                                foreach (var modified in MobileWorkspace.Current.ActiveProfile.Parameters.Select(p => p.Parameter).Where(p => p != null && p.IsModified))
                                                    modified.IsModified = false;
                                                manualResetEvent.Set();
                                            };
                                            popup.OperationCompleted += operationCompleted;
                                            popup.Title = ApplicaStrings.ApproachNFCToWrite;
                                            popup.NfcRequest = NfcRequest.Write;

                                            // The progress popup is hidden while the NFC popup is
                                            // shown, and reopened with the same operation after
                                            // the wait ends.
                                            await ObvaVex.IoC.Instance.Resolve<IPopupService>()?.HideProgress();
                                            popup.Appear();
                                            await manualResetEvent.WaitOneAsync();
                                            // The handler is detached before the event is
                                            // disposed, so a later completion cannot signal a
                                            // disposed event.
                                            popup.OperationCompleted -= operationCompleted;
                                            manualResetEvent.Dispose();
                                            await ObvaVex.IoC.Instance.Resolve<IPopupService>()?.ShowProgress(loadingOperation);
                                        }

                                        // A successful status write, including a successful NFC
                                        // round, returns the user to the home view.
                                        if (string.IsNullOrWhiteSpace(error))
                                            MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
                                    }
                                    catch (Exception ex)
                                    {
                                        error = ex.Message;
                                    }
                                }
                                break;

                            default:
                                break;
                        }
                        // The error from any action is shown once and ends the loop. The error
                        // stays set, so the link, export and tab groups do not run.
                        if (!String.IsNullOrWhiteSpace(error))
                        {
                            await ObvaVex.IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(error, DialogMessageType.Error));
                            skip = true;
                        }

                        if (skip)
                            break;
                    }
                    // The progress popup is closed after the loop, whether it ended normally, by
                    // skip or by an error. The short delay comes before any other popup or page
                    // opens.
                    loadingOperation = null;
                    await ObvaVex.IoC.Instance.Resolve<IPopupService>()?.HideProgress();
                    await Task.Delay(300);
                }

                // Links and downloads run only when the first group left no error.
                if (links.Count > 0 && string.IsNullOrWhiteSpace(error))
                {
                    foreach (var action in links)
                    {
                        switch (action.Type)
                        {
                            case ActionType.Download:
                                try
                                {
                                    // Download opens a file from the wizard folder with the
                                    // platform launcher, which runs on the UI thread.
                                    string pathDoc = PathUtils.Combine(MobileWorkspace.Current.Paths.WizardFolder, action.Value) ?? "";
                                    await ObvaVex.IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(() =>
                                    {
                                        return Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(pathDoc) });
                                    });
                                }
                                catch (Exception ex)
                                {
                                    error = ex.Message;
                                }
                                break;

                            case ActionType.Link:
                                try
                                {
                                    await ObvaVex.IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(() =>
                                    {
                                        // Link opens Value as a URI in the platform browser, also
                                        // from the UI thread.
                                        return Browser.OpenAsync(action.Value);
                                    });
                                }
                                catch (Exception ex)
                                {
                                    error = ex.Message;
                                }
                                break;
                        }

                        if (!string.IsNullOrWhiteSpace(error))
                        {
                            await ObvaVex.IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(error, DialogMessageType.Error));
                            break;
                        }
                    }
                }

                // Each Export action here shares the file produced in the first group. With no
                // path from that group, File.Exists(null) is false, so a FileNotFound error is
                // reported.
                if (exports.Count > 0 && string.IsNullOrWhiteSpace(error))
                {
                    foreach (var action in exports)
                    {
                        if (action.Type == ActionType.Export)
                        {
                            try
                            {
                                if (!File.Exists(pathExport))
                                {
                                    error = ApplicaStrings.FileNotFound;
                                }
                                else
                                {
                                    var exportRequest = new Commissioning.Mobile.ViewModels.DataModel.ExportRequest();
                                    var export = await ObvaVex.IoC.Instance.Resolve<IPopupService>().ShowExport(exportRequest);
                                    // A null result means the export dialog was dismissed, so the
                                    // loop moves on to the next export without an error.
                                    if (export == null)
                                        continue;

                                    ExportDocument(export.Value.Item2, pathExport);
                                }
                            }
                            catch (Exception ex)
                            {
                                error = ex.Message;
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(error))
                        {
                            await ObvaVex.IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(error, DialogMessageType.Error));
                            break;
                        }
                    }
                }

                // Tab actions run last. Each one creates a new wizard view model, loads the page
                // named by Value, and makes it appear as a normal page rather than a child page.
                if (tabs.Count > 0 && string.IsNullOrWhiteSpace(error))
                {
                    foreach (var action in tabs)
                    {
                        if (action.Type == ActionType.Tab)
                        {
                            try
                            {
                                WizardViewModel viewModel = new WizardViewModel();
                                viewModel.ShowInChildPage = false;
                                viewModel.LoadPage(action.Value);
                                viewModel.Appear();
                            }
                            catch (Exception ex)
                            {
                                error = ex.Message;
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(error))
                        {
                            await ObvaVex.IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(error, DialogMessageType.Error));
                            break;
                        }
                    }
                }

            });
        }

        /// <summary>
        /// Sends or shares an already exported file, depending on the choice returned by the export
        /// dialog. Any other export type does nothing.
        /// </summary>
        private void ExportDocument(ObvaVex.Commissioning.Mobile.ViewModels.DataModel.ExportType type, string path)
        {            
            switch (type)
            {
                case Commissioning.Mobile.ViewModels.DataModel.ExportType.SendEmail:
                    var plantDescription = MobileWorkspace.Current.MenuTitle != null && !String.IsNullOrWhiteSpace(MobileWorkspace.Current.MenuTitle.Invoke()) ? MobileWorkspace.Current.MenuTitle.Invoke() : ApplicaStrings.NamelessDevice;
                    // The OV machine code is used when the target's OV_OemID is valid, and the
                    // plain MachineCode otherwise.
                    var code = MobileWorkspace.Current.TargetOemInfo.OV_OemID.IsValid() ? MobileWorkspace.Current.TargetOemInfo.OV_MachineCode : MobileWorkspace.Current.TargetOemInfo.MachineCode;
                    var version = MobileWorkspace.Current.Workspace.Info?.Version;
                    var name = Path.GetFileNameWithoutExtension(path) + " " + plantDescription + " [" + code + "  v" + version + "]";
                    MobileWorkspace.Current?.SendAttachmentsViaMail(name, new[] { path }, null, false, null, null, null);
                    break;
                // Sharing goes through MobileDialogService.SaveFile, so the resolved
                // IDialogService must be that concrete type.
                case Commissioning.Mobile.ViewModels.DataModel.ExportType.ShareWith:
                    (ObvaVex.IoC.Instance.Resolve<IDialogService>() as MobileDialogService).SaveFile(new[] { path });
                    break;
            }
        }



    }
}
