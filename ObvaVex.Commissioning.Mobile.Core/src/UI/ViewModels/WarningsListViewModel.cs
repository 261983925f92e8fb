/*
 * Shows the import diagnostics of one configuration as a list and offers two commands: one clears
 * them and one mails them as a CSV file. SetConfigurationsListViewModel must run before the list,
 * Clear or ExportLog is used, because each of them reads the parent's ImportDiagnosticContainer.
 * The list is built once from that container's Issues. Clear removes the container from the parent
 * and closes the page. Export writes the issues to the reports folder and mails that file together
 * with the configuration file.
 */
using CsvHelper.Configuration;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// ViewModel for warnings pages
    /// </summary>
    public class WarningsListViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Filled in SetConfigurationsListViewModel; Clear sets it to null, after which Warnings
        /// returns null.
        /// </summary>
        private ObservableCollection<WarningAdapter> warnings;
        private readonly DelegateCommand clearCommand;
        private readonly DelegateCommand exportLogCommand;

        /// <summary>
        /// Warnings list
        /// </summary>
        public ObservableCollection<WarningAdapter> Warnings
        {
            get { return warnings; }
        }

        /// <summary>
        /// The parent configuration's list view model.
        /// </summary>
        public ConfigurationsListViewModel ConfigurationsListViewModel { get; private set; }

        /// <summary>
        /// Clears the warnings of the configuration and goes back to the configurations list.
        /// </summary>
        public DelegateCommand Clear { get => clearCommand; }

        /// <summary>
        /// Exports the import logs to a CSV file via email.
        /// </summary>
        public DelegateCommand ExportLog { get => exportLogCommand; }

        /// <summary>
        /// Initialization
        /// </summary>
        public WarningsListViewModel()
        {
            clearCommand = new DelegateCommand(ExecuteClear);
            // CanExportLog reads the parent's container, so SetConfigurationsListViewModel has to
            // have supplied the parent before the command is evaluated.
            exportLogCommand = new DelegateCommand(ExecuteExportLog, CanExportLog);
            PageTitle = ApplicaStrings.Warning;
        }

        private void ExecuteClear()
        {
            // Clearing the container on the parent, not just the local list, removes the
            // diagnostics for the configurations list as well.
            ConfigurationsListViewModel.ImportDiagnosticContainer = null;
            warnings = null;
            // Warnings has no notifying setter, so without this raise the bindings would keep
            // showing the old list.
            OnPropertyChanged(nameof(Warnings));
            Disappear();
        }

        private void ExecuteExportLog()
        {
            TaskUtils.DoAction(() =>
            {
                try
                {
                    var adapter = ConfigurationsListViewModel.ConfigurationAdapterWithDiagnostic;
                    // For example, an adapter named "Plant" and an ImportLogs text of "Import
                    // logs" give "Plant_Import_logs.csv". Spaces in the adapter name are kept.
                    string filename = $"{adapter.Name}_{ApplicaStrings.ImportLogs.Replace(' ', '_')}.csv";
                    string exportCsvPath = PathUtils.Combine(MobileWorkspace.Current.PersonalPaths.ReportsFolder, filename);
                    var config = CsvUtils.GetDefaultConfiguration();
                    // This creates the reports folder when it is missing and does nothing when it
                    // already exists, so the CSV write has a target directory.
                    Directory.CreateDirectory(MobileWorkspace.Current.PersonalPaths.ReportsFolder);
                    CsvUtils.ToCsv(ConfigurationsListViewModel.ImportDiagnosticContainer.Issues, exportCsvPath, config);
                    string[] configFiles = new[] { exportCsvPath, adapter.Path };
                    // MenuTitle is a delegate that is invoked twice. A null delegate or a blank
                    // title falls back to NamelessDevice.
                    string deviceName = !string.IsNullOrWhiteSpace(MobileWorkspace.Current.MenuTitle?.Invoke())
                        ? MobileWorkspace.Current.MenuTitle.Invoke()
                        : ApplicaStrings.NamelessDevice;
                    string oemID = MobileWorkspace.Current.TargetOemInfo.OV_OemID.IsValid()
                        ? MobileWorkspace.Current.TargetOemInfo.OV_MachineCode
                        : MobileWorkspace.Current.TargetOemInfo.MachineCode;
                    // A failing cast throws into the catch below. When Info is null the version is
                    // null, so the subject ends in " v]".
                    string appVersion = ((WorkspaceManagerViewModel)MobileWorkspace.Current).Workspace.Info?.Version;
                    // For example, device "Tab1", code "M7" and version "2" produce a subject that
                    // ends in "Tab1 [M7  v2]", with the two spaces kept.
                    string mailSubject = string.Format(ApplicaStrings.ImportConfigurationErrorEmailSubject, adapter.Name) + " " + deviceName + " [" + oemID + "  v" + appVersion + "]";
                    MobileWorkspace.Current.SendAttachmentsViaMail(mailSubject, configFiles);
                }
                catch
                {
                    // Any exception from building the paths, writing the CSV or sending the mail
                    // leads only to this generic error dialog.
                    DialogService.ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.Error), 2000);
                }
            });
        }

        /// <summary>
        /// Determines whether warning logs can be exported.
        /// </summary>
        public bool CanExportLog()
        {
            // Count() enumerates the whole Issues sequence. The result is true only when there is
            // at least one issue.
            return ConfigurationsListViewModel.ImportDiagnosticContainer.Issues.Count() > 0;
        }

        /// <summary>
        /// Sets the parent configuration's list view model.
        /// </summary>
        public void SetConfigurationsListViewModel(ConfigurationsListViewModel configurationsListViewModel)
        {
            ConfigurationsListViewModel = configurationsListViewModel;
            // Creates one adapter per issue, in the sequence's order. An empty Issues sequence
            // gives an empty list.
            warnings = new ObservableCollection<WarningAdapter>(ConfigurationsListViewModel.ImportDiagnosticContainer.Issues.Select(
                warning => new WarningAdapter(warning)));
        }

        #region Adapter
        /// <summary>
        /// Diagnostic entity adapter. Collection button adapter.
        /// </summary>
        public class WarningAdapter
        {
            public Diagnostic DiagnosticEntity { get; private set; }
            public string Description { get => DiagnosticEntity.Description; }
            /// <summary>
            /// Nothing in this class assigns Action.
            /// </summary>
            public DelegateCommand<WarningAdapter> Action { get; set; }

            public WarningAdapter(Diagnostic diagnosticEntity)
            {
                DiagnosticEntity = diagnosticEntity;
            }
        }
        #endregion
    }
}
