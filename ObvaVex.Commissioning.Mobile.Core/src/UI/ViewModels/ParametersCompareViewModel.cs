/*
 * Shows a comparison of parameters against a chosen configuration and exports that comparison as a
 * file. ExecuteExport works off the calling thread. It checks that the first monitoring pass has
 * finished and that no watched parameter has unapplied edits, then asks the workspace to write the
 * comparison file for CurrentConfiguration while a loading indicator shows. It then asks the user
 * how to export and hands the file path to ExportDocument, which either mails the file or passes
 * it to the save/share flow. Any exception in the export task ends in a generic error dialog.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.Red;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Services.Contracts;
using Newtonsoft.Json;
using ObvaVex.CloudServices;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class ParametersCompareViewModel : BaseMobileNavigableViewModel
    {
        #region Private Variables

        /// <summary>
        /// Backing list for Changes; stays null until Changes is first read.
        /// </summary>
        private List<ChangeAdapter> changes;
        private Configuration currentConfiguration;
        private ConversionService conversionService;
        private bool isVisibleEmptyMessage;

        #endregion

        #region Public Properties

        /// <summary>
        /// Created on first read, so bindings always get a list, which is empty if nothing has been
        /// added.
        /// </summary>
        public List<ChangeAdapter> Changes => changes ?? (changes = new List<ChangeAdapter>());

        public Configuration CurrentConfiguration
        {
            get { return currentConfiguration; }
            set { currentConfiguration = value; }
        }

        /// <summary>
        /// Resolved from the IoC container on first use and then cached for the life of this view
        /// model.
        /// </summary>
        private ConversionService ConversionService => conversionService ?? (conversionService = IoC.Instance.Resolve<ConversionService>());

        public bool IsVisibleEmptyMessage 
        { get => isVisibleEmptyMessage; set => SetProperty(ref isVisibleEmptyMessage, value); }

        #endregion

        #region Commands

        ICommand ExportCommand;
        public ICommand Export => ExportCommand ?? (ExportCommand = new DelegateCommand(ExecuteExport));

        #endregion

        #region Constructors

        public ParametersCompareViewModel() : base()
        {
            PageTitle = ApplicaStrings.ParameterCompareTitle;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns at once; the checks, file generation and export popups run on a thread-pool task
        /// whose faults are handled by the continuation below.
        /// </summary>
        public void ExecuteExport()
        {
            Task.Run(async () =>
            {
                // Export is refused with a warning until the workspace reports the first
                // monitoring pass as completed; nothing is logged or written in that case.
                if (!MobileWorkspace.Current.FirstMonitoringCompleted)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.InitializingParameters, DialogMessageType.Warning, DialogButton.OK));
                    return;
                }

                IoC.Instance.Resolve<IFirebaseAnalyticsService>()?
                .LogEvent("Action_ConfigurationCompareExport");

                // A parameter that is modified and has a Watch counts as a pending edit, and a
                // single one blocks the export until it is applied or reverted.
                if(MobileWorkspace.Current.ActiveProfile.Parameters.Where((parameter) => parameter.IsModified && parameter.Watch != null).ToList().Count > 0)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToCompleteOperation + Environment.NewLine + ApplicaStrings.PleaseApplyOrRevertChanges, null, DialogMessageType.Warning, DialogButton.OK));
                    return;
                }

                string fileName = null;
                var loadOp = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                // fileName is assigned inside the operation and read only after it completes, so
                // it stays null if the workspace returns no name.
                await LoadingService.ExecuteOperationAsync(loadOp, async () =>
                {
                    fileName = await MobileWorkspace.Current?.ExportConfigurationParametersCompare(CurrentConfiguration);
                });

                // Waits half a second after the loading operation ends before any further popup is
                // shown.
                await Task.Delay(500);

                if (fileName == null)
                {
                    await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.UnknownError, ApplicaStrings.Error, DialogMessageType.Error));
                    return;
                }

                // The second item of the returned nullable tuple is the ExportType passed to
                // ExportDocument.
                var res = await IoC.Instance.Resolve<IPopupService>().ShowExport(new ExportRequest());
                // A null name was handled above; an empty or whitespace name, or a result with no
                // value, ends the command without exporting.
                if(!string.IsNullOrWhiteSpace(fileName) && res.HasValue)
                {
                    ExportDocument(res.Value.Item2, fileName);                
                }
            }).ContinueWith(t =>
            {
                // Runs only when the task faults, including exceptions from awaited calls inside
                // it, and shows them as a generic error.
                if (t.Exception != null)
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnknownError, ApplicaStrings.Error, DialogMessageType.Error));
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Export types other than SendEmail and ShareWith match no case and do nothing.
        /// </summary>
        private void ExportDocument(ExportType type, string path)
        {
            switch (type)
            {
                case ExportType.SendEmail:
                    // Uses the MenuTitle delegate's text when the delegate exists and returns a
                    // non-empty string, otherwise the nameless-device string; on success the
                    // delegate is called twice.
                    var deviceName = MobileWorkspace.Current.MenuTitle != null && !string.IsNullOrEmpty(MobileWorkspace.Current.MenuTitle()) ? MobileWorkspace.Current.MenuTitle() : ApplicaStrings.NamelessDevice;
                    // Takes the OV machine code when the OV OEM id is valid, otherwise the plain
                    // machine code.
                    var machineId = MobileWorkspace.Current.TargetOemInfo.OV_OemID.IsValid() ?
                        MobileWorkspace.Current.TargetOemInfo.OV_MachineCode : MobileWorkspace.Current.TargetOemInfo.MachineCode;
                    var version = MobileWorkspace.Current.Workspace.Info?.Version;
                    // For example, device Pump A, machine code M1 and version 2.3 give the
                    // compare-parameters text followed by "Pump A [M1 v2.3]"; a null version
                    // leaves nothing after the v.
                    var subject = ApplicaStrings.CompareParameters + " " + deviceName + " [" + machineId + " v" + version + "]";

                    MobileWorkspace.Current.SendAttachmentsViaMail(subject, new[] { path });
                    break;
                // The resolved IDialogService must be a MobileDialogService, because the as cast
                // otherwise yields null and the SaveFile call throws.
                case ExportType.ShareWith:
                    (IoC.Instance.Resolve<IDialogService>() as MobileDialogService).SaveFile(new []{ path});
                    break;
            }
        }

        #endregion

        #region Internal Class

        /// <summary>
        /// Immutable row that pairs a parameter's alias, its parameter value and its configuration
        /// value with its description and unit, all held as strings.
        /// </summary>
        public class ChangeAdapter
        {
            public string Alias { get; }
            public string ParameterValue { get; }
            public string ConfigurationValue { get; }
            public string Description { get; }
            public string Uom { get; }

            public ChangeAdapter(string alias, string parameterValue, string configurationValue, string description, string uom)
            {
                Alias = alias;
                ParameterValue = parameterValue;
                ConfigurationValue = configurationValue;
                Description = description;
                Uom = uom;
            }
        }


        #endregion
    }
}
