/*
 * Backs a three-tab list of configurations: Personal, Cloned and Factory. InitConfigurationList
 * turns every workspace configuration path into a flat ElementsList of root folders, folders, back
 * folders and configuration leaves. Assigning that list reruns ExecuteChangeList, which filters it
 * into ListPersonal, ListFactory and ListClone using FilterText and PathIndex, where the first
 * entry for each type is the folder being shown. ExecuteOpenFolder and the Show*Page commands only
 * move that folder or switch SelectedType and then refilter. The per-element menu built by
 * GetMenuActions applies, compares, edits, renames, shares or deletes a configuration, mostly
 * inside TaskUtils.DoAction, and afterwards rebuilds or refilters the list. Applying a
 * configuration stores its diagnostics, which enable the Warning command.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ObvaVex.Components.Services;
using ObvaVex.Components.Commands;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components;
using ObvaVex.Mobile.Contracts;
using System.IO;
using ObvaVex.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.DataModels;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels {
    #region ConfigurationsListViewModel [Class]
    /// <summary>ConfigurationsListViewModel class.</summary>
    public class ConfigurationsListViewModel : BaseMobileNavigableViewModel {

        #region Campi

        /// <summary>
        /// Backing fields for the tab-switch commands; each command is created on the first read of
        /// its public property.
        /// </summary>
        private ICommand cmdConfigurationPage;
        private ICommand cmdClonePage;
        private ICommand cmdFactoryPage;
        /// <summary>
        /// Raised on the UI thread right after the Warning command's CanExecuteChanged, whenever a
        /// new diagnostics container is stored.
        /// </summary>
        public event EventHandler WarningCommandCanExecuteChanged;
        private DelegateCommand warningCommand;
        private DelegateCommand refreshCommand;
        private DelegateCommand browseCommand;
        private bool isVisibleEmptyMessage;
        /// <summary>
        /// True when the folder shown for the selected type belongs to a root element; together
        /// with the tab and the filter it decides breadcrumb visibility.
        /// </summary>
        private bool isOnRootFolder;
        private string filterText;
        private string breadcrumbText;
        /// <summary>
        /// Cached service; filled from the IoC container on the first read of CommunicationStatus.
        /// </summary>
        private CommunicationStatusService communicationStatus;

        /// <summary>
        /// Flat list of every element of all three types, including root and back folders; the
        /// per-tab lists below are filtered views of it.
        /// </summary>
        private List<ConfigurationListView_ElementAdapter> elementsList;
        private List<ConfigurationListView_ElementAdapter> listPersonal;
        private List<ConfigurationListView_ElementAdapter> listFactory;
        private List<ConfigurationListView_ElementAdapter> listClone;
        /// <summary>
        /// Per type, the first path is the folder currently shown, and any further paths are extra
        /// parent folders whose direct children are also listed.
        /// </summary>
        private Dictionary<ConfigurationType, List<string>> pathIndex;

        #endregion

        #region Eventi
        /// <summary>
        /// Stores the diagnostics and the element they came from, then on the UI thread tells the
        /// Warning command to query CanWarning again and raises WarningCommandCanExecuteChanged.
        /// </summary>
        private void NotifyWarningCommandCanExecuteChanged(DiagnosticsContainer importConfigurationDiagnosticContainer, ConfigurationListView_ElementAdapter importedConfigurationWithDiagnostic)
        {
            // Both values are set before the UI-thread callback, so CanWarning already sees the
            // new container when the view queries it.
            ImportDiagnosticContainer = importConfigurationDiagnosticContainer;
            ConfigurationAdapterWithDiagnostic = importedConfigurationWithDiagnostic;
            DispatcherService.ExecuteOnUiThread(() =>
            {
                ((RelayCommand)Warning).RaiseCanExecuteChanged();
                WarningCommandCanExecuteChanged?.Invoke(this, EventArgs.Empty);
            });
        }
        /// <summary>
        /// Raised on the UI thread only after ExecuteRefresh has finished rebuilding the list.
        /// </summary>
        public event EventHandler RefreshEnd;
        private void NotifyRefreshEnd()
        {
            DispatcherService.ExecuteOnUiThread(() =>
            {
                RefreshEnd?.Invoke(this, EventArgs.Empty);
            });
        }
        #endregion

        #region ICommands
        /// <summary>
        /// Each command is created on first access and reused afterwards; the three commands switch
        /// the visible tab.
        /// </summary>
        public ICommand CmdConfigurationPage => cmdConfigurationPage ?? (cmdConfigurationPage = new DelegateCommand(ShowConfigurationPage));
        public ICommand CmdClonePage => cmdClonePage ?? (cmdClonePage = new DelegateCommand(ShowClonePage));
        public ICommand CmdFactoryPage => cmdFactoryPage ?? (cmdFactoryPage = new DelegateCommand(ShowFactoryPage));

        /// <summary>
        /// Warning is enabled only while CanWarning finds at least one issue in
        /// ImportDiagnosticContainer.
        /// </summary>
        public ICommand Warning => warningCommand ??
            (warningCommand = new DelegateCommand(ExecuteWarning, CanWarning));
        public ICommand Refresh => refreshCommand ??
            (refreshCommand = new DelegateCommand(ExecuteRefresh));
        public ICommand Browse => browseCommand ?? (browseCommand = new DelegateCommand(ExecuteBrowse));

        #endregion

        #region Proprietà
        //Proprietà di utilità per la switch tra le pagine della tab
        public bool IsFactorySelected { get => SelectedType == ConfigurationType.Factory; }
        /// <summary>
        /// These flags are derived from SelectedType; its setter raises their change notifications.
        /// </summary>
        public bool IsPersonalSelected { get => SelectedType == ConfigurationType.Personal; }
        public bool IsCloneSelected { get => SelectedType == ConfigurationType.Cloned; }

        //Proprietà di route, vengono gestite attraverso i comandi dei relativi folder
        public bool IsBreadcrumbTextVisible => SelectedType == ConfigurationType.Factory && string.IsNullOrWhiteSpace(FilterText) && !IsOnRootFolder;

        /// <summary>
        /// Written by ExecuteChangeList for the selected tab only, and by each Show*Page command
        /// just before it switches tab.
        /// </summary>
        public bool IsVisibleEmptyMessage { get => isVisibleEmptyMessage; set => SetProperty(ref isVisibleEmptyMessage, value); }

        public bool IsOnRootFolder
        {
            get => isOnRootFolder;
            private set
            {
                // SetProperty returns true only when the value changes, so IsBreadcrumbTextVisible
                // is re-notified only then.
                if (SetProperty(ref isOnRootFolder, value))
                    OnPropertyChanged(nameof(IsBreadcrumbTextVisible));
            }
        }

        //Barra di ricerca
        public string FilterText { get => filterText; set { SetProperty(ref filterText, value); ExecuteChangeList(SelectedType); } }
        /// <summary>
        /// Filled by UpdateBreadcrumb from the Factory folder that is currently shown.
        /// </summary>
        public string BreadcrumbText { get => breadcrumbText; set => SetProperty(ref breadcrumbText, value); }

        /// <summary>
        /// The Personal tab is selected when the view model is created.
        /// </summary>
        private ConfigurationType selectedType = ConfigurationType.Personal;
        /// <summary>
        /// The setter is private and is reached only through the three Show*Page commands.
        /// </summary>
        public ConfigurationType SelectedType
        {
            get => selectedType;
            private set
            {
                // Every property that depends on the selected tab is re-notified, but only when
                // the tab really changes.
                if (SetProperty(ref selectedType, value))
                {
                    OnPropertyChanged(nameof(IsFactorySelected));
                    OnPropertyChanged(nameof(IsPersonalSelected));
                    OnPropertyChanged(nameof(IsCloneSelected));
                    OnPropertyChanged(nameof(IsBreadcrumbTextVisible));
                    // Re-notified so the view reads the value the Show*Page command stored just
                    // before switching.
                    OnPropertyChanged(nameof(IsVisibleEmptyMessage));
                }
            }
        }
        /// <summary>
        /// Resolved from the IoC container on first use and reused afterwards; used to post the NFC
        /// status text while applying.
        /// </summary>
        protected CommunicationStatusService CommunicationStatus
        {
            get
            {
                if (communicationStatus == null)
                    communicationStatus = IoC.Instance.Resolve<CommunicationStatusService>();

                return communicationStatus;
            }
        }
        /// <summary>
        /// Diagnostics returned by the last ApplyConfiguration; null until something is applied,
        /// which keeps Warning disabled.
        /// </summary>
        public DiagnosticsContainer ImportDiagnosticContainer { get; set; }
        /// <summary>
        /// The element whose apply produced ImportDiagnosticContainer.
        /// </summary>
        public ConfigurationListView_ElementAdapter ConfigurationAdapterWithDiagnostic { get; private set; }

        /// <summary>
        /// The getter creates an empty list on first read, so readers never get null.
        /// </summary>
        public List<ConfigurationListView_ElementAdapter> ElementsList
        {
            get => elementsList ?? (elementsList = new List<ConfigurationListView_ElementAdapter>());
            // Assigning a different list reruns ExecuteChangeList with no type, which rebuilds all
            // three tab lists.
            private set { if (SetProperty(ref elementsList, value)) ExecuteChangeList(); }
        }

        /// <summary>
        /// Tab lists are replaced as whole lists by ExecuteChangeList; each getter creates an empty
        /// list if none was assigned yet.
        /// </summary>
        public List<ConfigurationListView_ElementAdapter> ListPersonal { get => listPersonal ?? (listPersonal = new List<ConfigurationListView_ElementAdapter>()); set => SetProperty(ref listPersonal, value); }

        public List<ConfigurationListView_ElementAdapter> ListFactory { get => listFactory ?? (listFactory = new List<ConfigurationListView_ElementAdapter>()); set => SetProperty(ref listFactory, value); }

        public List<ConfigurationListView_ElementAdapter> ListClone { get => listClone ?? (listClone = new List<ConfigurationListView_ElementAdapter>()); set => SetProperty(ref listClone, value); }

        /// <summary>
        /// Holds one path list per configuration type; ExecuteChangeList returns early while it is
        /// empty.
        /// </summary>
        public Dictionary<ConfigurationType, List<string>> PathIndex { get => pathIndex ?? (pathIndex = new Dictionary<ConfigurationType, List<string>>()); set => SetProperty(ref pathIndex, value); }

        #endregion

        #region Costruttore
        /// <summary>Initializes a new instance of the <see cref="ConfigurationsListViewModel"/> class.</summary>
        public ConfigurationsListViewModel() : base()
        {
            // After the title, PathIndex is seeded so each tab starts in its root folder: Personal
            // and Cloned both start in the personal configurations folder, and Factory starts in
            // the workspace configurations folder.
            PageTitle = ApplicaStrings.Configurations;

            //lo inizializzo nel costruttore perchd non è stata inizializzata la nwworkspace singleton
            PathIndex = new Dictionary<ConfigurationType, List<string>>
            {
                { ConfigurationType.Personal, new List<string>() { MobileWorkspace.Current.PersonalPaths.ConfigurationsFolder } },
                { ConfigurationType.Cloned, new List<string>() { MobileWorkspace.Current.PersonalPaths.ConfigurationsFolder } },
                { ConfigurationType.Factory, new List<string>() { MobileWorkspace.Current.Paths.ConfigurationsFolder } }
            };

            // Called with nulls, so CanWarning returns false and the view receives an initial
            // CanExecuteChanged with Warning disabled.
            NotifyWarningCommandCanExecuteChanged(null, null);//l'icona della pagina non è raggiungibile fino a che non carico un  workspace
        }
        #endregion

        #region Copia file
        /// <summary>
        /// Copies inputStream into a new file at dest in 1024-byte chunks until Read returns 0.
        /// File.Create replaces any existing file at dest. Returns true on completion and false if
        /// any step throws. The input stream is only read here, not disposed.
        /// </summary>
        private bool CopyFileStream(string dest, Stream inputStream)
        {
            try
            {
                // Creates the target folder if it is missing; if it already exists, nothing
                // happens.
                Directory.CreateDirectory(Path.GetDirectoryName(dest));

                //salvo il file nella cartella configurazioni
                using (FileStream stream = File.Create(dest))
                {
                    var buffer = new byte[1024];
                    int readCount;
                    // Read may return fewer than 1024 bytes, so only readCount bytes are written
                    // each round.
                    while ((readCount = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        stream.Write(buffer, 0, readCount);
                    }
                    stream.Flush();
                    stream.Close();

                    return true;
                }
            }
            catch { return false; }
        }
        #endregion

        #region Inizializzazioni
        /// <summary>
        /// Starts InitConfigurationList under a please-wait loading operation and returns without
        /// awaiting it.
        /// </summary>
        public void InitConfigurationListAsync()
        {
            var loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Updating, 0, -1);
            LoadingService.ExecuteOperationAsync(loadingOperation, () => InitConfigurationList());
        }

        //Normalizza i file del workspace in elementi accettabili per la tabella di visualizzazione
        private void InitConfigurationList()
        {
            //gestione del root folder, questo causerà la visualizzazione dei dati shared come unica cartella root se non aggiungo i folder manualmente
            //questi servono per garantire una presenza base per le cartelle della view e mini mizzare la complessità di visualizza TUTTI i contenuti per creare la route
            var elementSupp = new List<ConfigurationListView_ElementAdapter>()
            {
                new ConfigurationListView_ElementAdapter(MobileWorkspace.Current.PersonalPaths.ConfigurationsFolder, null, ConfigurationType.Personal) { IsRootFolder = true },
                new ConfigurationListView_ElementAdapter(MobileWorkspace.Current.PersonalPaths.ConfigurationsFolder, null, ConfigurationType.Cloned) { IsRootFolder = true },
                new ConfigurationListView_ElementAdapter(MobileWorkspace.Current.Paths.ConfigurationsFolder, null, ConfigurationType.Factory) { IsRootFolder = true }
            };
            // If listing or loading throws, the scan stops at that point and the catch swallows
            // the error; the elements gathered so far, including the three root folders, are still
            // published.
            try
            {
                // Only paths containing "configurations" in any letter case pass, because the
                // split below cuts each path at the "configurations/" segment.
                MobileWorkspace.Current.GetAllConfigurations()
               .Where(confPath => confPath.ToLower().Contains("configurations"))
               .ForEach(confPath =>
               {
                   // Paths whose configuration loads as null get no element at all.
                   var configuration = MobileWorkspace.Current.LoadConfiguration(confPath);
                   if (configuration == null)
                       return;
                   //creo il nuovo element per la tabella
                   var folderSplit = confPath.Split(new string[] { "configurations/" }, 2, StringSplitOptions.None);
                   // Trace for "/w/configurations/a/b.stconfiguration": the split at the first
                   // "configurations/" gives "/w/" and "a/b.stconfiguration". That yields
                   // parentPath "/w/configurations" and pathFolders ["a", "b.stconfiguration"].
                   string parentPath = folderSplit[0] + "configurations";

                   // The part after the split is relative, so its segments are folder levels
                   // followed by the file name last.
                   string[] pathFolders = folderSplit[1].Split('/');

                   // In the trace, i=0 adds folder "/w/configurations/a" with its back element and
                   // makes that path the parent, and i=1 adds the configuration leaf under it.
                   for (int i = 0; i < pathFolders.Length; i++) //i rapresenta il livello del path che sto costruendo
                   {
                       var curPath = Path.Combine(parentPath, pathFolders[i]);
                       if (i == pathFolders.Length - 1)//configurazione semplice
                       {
                           // Only leaves get GetMenuActions, so the context menu is always built
                           // for an element that has a Configuration. While the Personal tab is
                           // selected, a personal configuration's parent folder not yet in
                           // PathIndex is added there, so files in extra configuration folders
                           // appear.
                           elementSupp.Add(new ConfigurationListView_ElementAdapter(curPath, configuration, configuration.Type)
                           { GetMenuActions = GetMenuActions });
                           //ho una personal fuori dal workspace
                           if (SelectedType == ConfigurationType.Personal && configuration.Type == ConfigurationType.Personal && !PathIndex[SelectedType].Contains(parentPath))
                               PathIndex[SelectedType].Add(parentPath);
                       }
                       else //Qui gestisco cartelle (con livello 0 presa nei personal, gli altri vengono inseriti automanticamente, se sto visualizzando il factory)
                       {
                           // A folder path is added once; later configurations in the same folder
                           // reuse the existing elements.
                           if (!elementSupp.Any(f => f.Path == curPath))
                           { //Se ho il personal non specifico da inserire dovrò crearmelo qui
                               // On the first level with the Personal tab selected, a parent
                               // folder that has no root element yet gets one. It is also added to
                               // the Personal entry of PathIndex.
                               if (i == 0 && SelectedType == ConfigurationType.Personal && !elementSupp.Any(e => e.IsRootFolder && e.Path == parentPath))
                               {
                                   elementSupp.Add(new ConfigurationListView_ElementAdapter(parentPath, null, SelectedType) { IsRootFolder = true });
                                   PathIndex[SelectedType].Add(parentPath);
                               }
                               // Each new folder gets a companion element at "curPath/.." flagged
                               // IsBackFolder, so the view can offer a way back up from that
                               // folder.
                               elementSupp.AddRange(new List<ConfigurationListView_ElementAdapter>()
                               {
                                   new ConfigurationListView_ElementAdapter(curPath, null, configuration.Type),
                                    new ConfigurationListView_ElementAdapter(curPath + "/..", null, configuration.Type) { IsBackFolder = true }
                               });
                           }
                           // The next level is built under this folder, which nests the element
                           // paths one level deeper.
                           parentPath = curPath;
                       }
                   }
               });
            }
            catch
            {
            }
            // Goes through the ElementsList setter, so all three tab lists are refiltered from the
            // new elements.
            ElementsList = elementSupp;
        }
        #endregion

        #region Funzioni di normalizzazione
        /// <summary>
        /// With no type given, it runs once for each of the three types. Root folders are never
        /// listed. The Personal tab shows Personal and Factory elements, and the other tabs show
        /// only their own type. Normally an element passes when its ParentPath is in PathIndex for
        /// that type. On the Factory tab with search text, it instead matches names containing the
        /// text in any letter case anywhere under the workspace configurations folder, so "pump"
        /// finds a match in a subfolder too. Folders are sorted first, then by name.
        /// </summary>
        private void ExecuteChangeList(ConfigurationType? type = null)
        {
            if (!type.HasValue)
            {
                ExecuteChangeList(ConfigurationType.Personal);
                ExecuteChangeList(ConfigurationType.Factory);
                ExecuteChangeList(ConfigurationType.Cloned);
                return;
            }
            // PathIndex[type] below would fail on a missing key, so nothing is filtered until
            // PathIndex has been seeded.
            if (PathIndex.Count <= 0)
                return;
            // The breadcrumb is refreshed on every typed call, whatever the type, because it
            // always reads the Factory folder.
            UpdateBreadcrumb();

            var listNormal = ElementsList
                .Where(element => !element.IsRootFolder)
                .Where(element => type == ConfigurationType.Personal ? element.Type == ConfigurationType.Personal || element.Type == ConfigurationType.Factory : element.Type == type)
                .Where(element => IsFactorySelected && type == ConfigurationType.Factory ? string.IsNullOrWhiteSpace(FilterText) ? PathIndex[(ConfigurationType)type].Contains(element.ParentPath) :
                (element.Name.ToString().ToLower().Contains(FilterText.ToLower())) && element.ParentPath.StartsWith(MobileWorkspace.Current.Paths.ConfigurationsFolder) : PathIndex[(ConfigurationType)type].Contains(element.ParentPath))
                .OrderByDescending(e => e.IsFolder).ThenBy(e => e.Name).ToList();

            // The filtered result replaces the matching tab list, and SetProperty notifies the
            // view.
            switch (type)
            {
                case ConfigurationType.Personal: ListPersonal = listNormal; break;
                case ConfigurationType.Factory: ListFactory = listNormal; break;
                case ConfigurationType.Cloned: ListClone = listNormal; break;
            }

            // Only the tab on screen decides whether the empty message shows; filtering the hidden
            // tabs leaves it alone.
            if (SelectedType == type)
            {
                IsVisibleEmptyMessage = listNormal.Count() == 0 ? true : false;
                OnPropertyChanged(nameof(IsVisibleEmptyMessage));
            }
        }

        //Aggiorna il testo breadcrumb visualizzato sopra nella tab
        private void UpdateBreadcrumb()
        {
            //aggiorno il Breadcrumb
            var breadcrumbPath = PathIndex[ConfigurationType.Factory].First().Split(new string[] { "configurations/" }, StringSplitOptions.None);
            // Example: Factory folder "/w/configurations/a/b" splits into "/w/" and "a/b", giving
            // "a > b". The root "/w/configurations" has no "configurations/" segment, so there is
            // one part and the text is empty.
            BreadcrumbText = breadcrumbPath.Length > 1 ? string.Join(" > ", breadcrumbPath[1].Split('/')) : string.Empty;
            // Visibility also depends on FilterText and IsOnRootFolder, so it is re-notified after
            // every breadcrumb update.
            OnPropertyChanged(nameof(IsBreadcrumbTextVisible));
        }

        #region ShowPage
        /*
         * SHOW PAGE COMMAND
         */
        //ChangeType
        private void ShowConfigurationPage() //Comando per la barra di menù
        {
            // The empty message is computed from the target tab's list before switching, so the
            // change notification raised by the SelectedType setter carries the right value.
            IsVisibleEmptyMessage = ListPersonal.Count() == 0 ? true : false;
            SelectedType = ConfigurationType.Personal;
        }
        private void ShowClonePage() //Comando per la barra di menù
        {
            IsVisibleEmptyMessage = ListClone.Count() == 0 ? true : false;
            SelectedType = ConfigurationType.Cloned;
        }
        private void ShowFactoryPage() //Comando per la barra di menù
        {
            IsVisibleEmptyMessage = ListFactory.Count() == 0 ? true : false;
            SelectedType = ConfigurationType.Factory;
        }
        #endregion
        #endregion

        #region ICommands
        /*
         * WARNING
         */
        private void ExecuteWarning()
        {
            // The warnings page gets this view model and is then shown.
            var viewModel = IoC.Instance.Resolve<WarningsListViewModel>();
            viewModel.SetConfigurationsListViewModel(this);
            viewModel.Appear();
        }

        /*
         * REFRESH
         */
        //Aggiorna l'elenco delle configurazioni
        private void ExecuteRefresh()
        {
            // Rebuilds the list without the loading overlay, then raises RefreshEnd once the
            // rebuild has finished.
            TaskUtils.DoAction(() =>
            {
                InitConfigurationList();
                NotifyRefreshEnd();
            });
        }

        /*
         * BROWSE/IMPORT
         */
        //Importa una configurazione cercando nel sistema
        private void ExecuteBrowse()
        {
            TaskUtils.DoAction(async () => {
            // The Cloned tab imports ".stclone" files; the other tabs import ".stconfiguration"
            // files.
            var conf_type = IsCloneSelected ? ".stclone" : ".stconfiguration";
            string fileName;
            (Stream configurationFile, fileName) = await (DialogService as IMobileDialogService).BrowseFile(ApplicaStrings.ImportConfiguration, null, ("*" + conf_type));

               // A cancelled picker, with no file name, ends here silently, before the analytics
               // event and without any message.
               if (fileName == null) return;
            //aumento contatore feature usate
            IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_ConfigurationImport");

            // A picked name with no stream shows the import-failed message and leaves the list
            // unchanged.
            if (configurationFile != null)
            {
                // The copy always goes into the personal configurations folder under the picked
                // file name, so it replaces an existing file with the same name.
                var configurationCopy = PathUtils.Combine(MobileWorkspace.Current.PersonalPaths.ConfigurationsFolder, fileName);
                bool succesfullyCopied = false;
                ConfigurationData conf = null;

                var loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 0, -1);
                // The copy and check run under a loading operation and are awaited, so both flags
                // are final before they are tested below.
                await LoadingService.ExecuteOperationAsync(loadingOperation, () =>
                {
                        try
                        {
                            succesfullyCopied = CopyFileStream(configurationCopy, configurationFile);

                            // Loading through SecuredData is the validity check: a file that
                            // copies but loads as null counts as a failed import.
                            if (succesfullyCopied)
                                //controllo se la configurazione è corretta
                                conf = SecuredData<ConfigurationData>.Load(configurationCopy);
                        }
                        catch { }
                }); //fine execute loading opeartion

                    // Import succeeds only when the file was both copied and loaded; otherwise the
                    // error is shown and the copied file, if any, is deleted so no invalid file
                    // stays in the folder.
                    if (succesfullyCopied && conf != null)
                        DialogService.ShowMessageAsync(new DialogMessageSettings(string.Format(ApplicaStrings.ConfClone0_ImportSucceded,
                            IsCloneSelected ? ApplicaStrings.Clone : ApplicaStrings.Configurations), null, DialogMessageType.Success), 2000);
                    else
                    {
                        DialogService.ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.ImportFailed, null, DialogMessageType.Error), 2000);
                        if (File.Exists(configurationCopy))
                            File.Delete(configurationCopy);
                    }
                //aggiorno l'elenco
                InitConfigurationList();
            }
            else
                DialogService.ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.ImportFailed, null, DialogMessageType.Error), 2000);
            });
        }

        /*
         * RINOMINA
         */
        //Rinomina la configurazione e aggiorna l'elenco
        private void ExecuteRename(ConfigurationListView_ElementAdapter element)
        {
            // Logs the action and renames through the workspace using the element's path, then
            // rebuilds the list under the loading overlay.
            TaskUtils.DoAction(() => {
                IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_ConfigurationRename");
                MobileWorkspace.Current.RenameConfiguration(element.Path);
                InitConfigurationListAsync();
            });
        }

        /*
         * CONTEXTUAL MENU
         */
        private Dictionary<string, Action<ConfigurationListView_ElementAdapter>> GetMenuActions(ConfigurationListView_ElementAdapter configurationAdapter)
        {
            // Apply and Compare are always offered. Rename is offered unless the type is Factory,
            // and Edit unless it is Cloned. The share, mail and delete entries are offered only
            // for paths under the personal product path. For example, a cloned file in the
            // personal folder gets every entry except Edit.
            var options = new Dictionary<string, Action<ConfigurationListView_ElementAdapter>>();
            //cose da fare in tutti i casi
            options.Add(ApplicaStrings.Apply, ExecuteApply);
            options.Add(ApplicaStrings.CompareAction, ExecuteCompare);

            // Configuration is read without a null check; only leaf elements, which always carry a
            // Configuration, are given this menu builder.
            if (configurationAdapter.Configuration.Type != ConfigurationType.Factory)//solo se ho un configuration
                options.Add(ObvaVex.Commissioning.Resources.CommissioningStrings.Rename, ExecuteRename);

            if (configurationAdapter.Configuration.Type != ConfigurationType.Cloned) //non sensato clonare un clone 
                options.Add(ApplicaStrings.Edit, ExecuteEdit);

            if (configurationAdapter.Path.StartsWith(MobileWorkspace.Current.PersonalPaths.ProductPath))
            {//solo se è personale
                // The share label saves a copy of the file through the dialog service, while the
                // mail label runs ExecuteShareConfiguration.
                options.Add(ApplicaStrings.ShareConfiguration, ExecuteSaveConfiguration);
                options.Add(ApplicaStrings.LogExportFeatureSendEmail, ExecuteShareConfiguration);
            }
            if (configurationAdapter.Path.StartsWith(MobileWorkspace.Current.PersonalPaths.ProductPath))
                options.Add(ApplicaStrings.Delete, ExecuteDelete);
            return options;
        }

        // menu operation
        /*
         * MODIFICA
         */
        //verifica se ho modifiche in corso, nel caso annullo l'esecuzione
        //se non ho modifiche in corso, apri configurazione
        private void ExecuteEdit(ConfigurationListView_ElementAdapter element)
        {
            TaskUtils.DoAction(() =>
            {
                // Until the workspace's first monitoring pass completes, editing is refused with
                // an informational message.
                if (!MobileWorkspace.Current.FirstMonitoringCompleted)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.InitializingParameters, DialogMessageType.Success));
                    return;
                }
                IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_ConfigurationEdit");

                // Any modified parameter that has a Watch blocks the edit until the user applies
                // or reverts the changes.
                if (MobileWorkspace.Current.ActiveProfile.Parameters.Where(parameter => parameter.IsModified && parameter.Watch != null).ToList().Count() > 0)//Verifico se sono in modofica
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToCompleteOperation + Environment.NewLine + ApplicaStrings.PleaseApplyOrRevertChanges, DialogMessageType.Success));
                else
                {
                    // The editor opens only after an OK on the confirmation question; Cancel does
                    // nothing.
                    if (DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.OpenConfigurationRequest, DialogMessageType.Question, DialogButton.OkCancel)) == DialogResult.Ok)
                    {//solo se ho ricevuto una conferma
                        var loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.OpenConfigurations, 0, -1) { Cancelable = false, Indeterminate = true };
                        LoadingService.ExecuteOperationAsync(loadingOperation, () => //solo in caso di ok , istanzio
                        {
                            // A new parameters page is created for the element's configuration and
                            // shown as a child page with a forced back button and no star.
                            var viewModel = MasterPageViewModel.ParametersListViewModelFactory();
                            viewModel.CurrentConfiguration = element.Configuration;
                            viewModel.ShowInChildPage = true; //segnala alla pivot che deve mostrarsi sopra e non come normale pagina
                            viewModel.ForceBack = true; //forzo il back attraverso il bottone
                            viewModel.ShowStar = false; //Nasconde la star
                            viewModel.PageTitle = ApplicaStrings.Edit;
                            viewModel.Appear(); //l'appear attraverso il messages mostra prima la RootPage (nascosta da qualche parte) poi appare la submodal                    
                        });
                    }
                }
            });
        }

        /*
         * SALVA CONFIGURAZIONE
         */
        private void ExecuteSaveConfiguration(ConfigurationListView_ElementAdapter element)
        {
            TaskUtils.DoAction(async () => {
                IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_ConfigurationShare");
                // The dialog service is resolved as MobileDialogService so its SaveFile can offer
                // the file at the element path.
                await (IoC.Instance.Resolve<IDialogService>() as MobileDialogService).SaveFile(element.Path);
            });
        }

        /*
         * CONDIVIDI CONFIGURAZIONE
         */

        private void ExecuteShareConfiguration(ConfigurationListView_ElementAdapter element)
        {
            TaskUtils.DoAction(() =>
            {
                IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_ConfigurationShare");
                //costruisco il sistema
                var name = MobileWorkspace.Current.MenuTitle != null && !string.IsNullOrWhiteSpace(MobileWorkspace.Current.MenuTitle()) ? MobileWorkspace.Current.MenuTitle()
                            : ApplicaStrings.NamelessDevice;

                // The OV machine code is used when the OV OEM identifier is valid; otherwise the
                // plain machine code is used.
                var machineCode = MobileWorkspace.Current.TargetOemInfo.OV_OemID.IsValid() ? MobileWorkspace.Current.TargetOemInfo.OV_MachineCode : MobileWorkspace.Current.TargetOemInfo.MachineCode;

                string version = MobileWorkspace.Current.Workspace.Info?.Version;

                // With name N, machine code C and version V, the body is "N [C vV]"; a missing
                // version leaves "v" followed by nothing.
                var body = name + " [" + machineCode + " v" + version + "]"; //aggiungo il nome sia come flag che come body del messaggio
                // The configuration file at the element path is the only attachment.
                MobileWorkspace.Current.SendAttachmentsViaMail(body, new string[] { element.Path });
            });
        }

        /*
         * ELIMINA
         */
        //rimuovo la configurazione se l'utente lo conferma
        private void ExecuteDelete(ConfigurationListView_ElementAdapter element)
        {
            TaskUtils.DoAction(() =>
            {
                // Anything other than OK on the confirmation ends the delete with no changes.
                if (DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.DeleteConfigurationRequest, DialogMessageType.Question, DialogButton.OkCancel)) != DialogResult.Ok)
                    return;
                IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_ConfigurationDelete");

                // The element leaves the list only if the workspace reports the file was deleted.
                // Remove changes ElementsList in place and bypasses its setter, so only the
                // selected tab is refiltered here.
                if (MobileWorkspace.Current.DeleteLocalConfiguration(element.Path))
                {
                    if (ElementsList.Remove(element))
                        ExecuteChangeList(SelectedType);
                }
            });
        }
        #endregion

        /*
         * APPLICA
         */
        //Apre la configurazione se:
        //  se devo fare operazioni di lettura e scrittura dei parametri in linea, la connessione deve essere viva
        //  se non ho modifiche in corso
        //  se l'utente conferma la volontà di apertura
        public void ExecuteApply(ConfigurationListView_ElementAdapter element)
        {
            TaskUtils.DoAction(() =>
            {
                // Applying is refused with an informational message until the first monitoring
                // pass has completed.
                if (!MobileWorkspace.Current.FirstMonitoringCompleted)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.InitializingParameters, DialogMessageType.Success));
                    return;
                }
                // The event name carries the element type, for example
                // "Action_ConfigurationApply_Personal".
                IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent($"Action_ConfigurationApply_{element.Type}");

                // Any modified parameter that has a Watch blocks the apply, so pending edits are
                // not mixed with the configuration's values.
                if (MobileWorkspace.Current.ActiveProfile.Parameters.ToList().Where(parameter => parameter.IsModified && parameter.Watch != null).ToList().Count() > 0)//Verifico se sono in modofica
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToCompleteOperation + Environment.NewLine + ApplicaStrings.PleaseApplyOrRevertChanges, DialogMessageType.Success));
                else
                {

                    // The question names a clone or a configuration depending on the selected tab,
                    // and only OK continues.
                    if (DialogService.ShowMessage(new DialogMessageSettings(string.Format(ApplicaStrings.ApplyConfigurationRequest,
                        IsCloneSelected ? ApplicaStrings.Clone.ToLower() : ObvaVex.Commissioning.Resources.CommissioningStrings.Configuration.ToLower()), null, DialogMessageType.Question, DialogButton.OkCancel)) == DialogResult.Ok)
                    {//solo se ho ricevuto una conferma
                        //carico la configurazione
                        var operation = new LoadingOperation(ApplicaStrings.PleaseWait, string.Format(ApplicaStrings.ApplyingConfiguration,
                            IsCloneSelected ? ApplicaStrings.Clone.ToLower() : ObvaVex.Commissioning.Resources.CommissioningStrings.Configuration.ToLower()), 0, -1)
                        {
                            // The apply cannot be cancelled from the loading operation, which is
                            // also passed to ApplyConfiguration.
                            Cancelable = false,
                            Indeterminate = true,
                        };

                        LoadingService.ExecuteOperationAsync(operation, async () =>
                        {
                            // Item2 is stored as the diagnostics, which enables Warning if there
                            // are issues, before Item1 is tested; warnings are therefore kept even
                            // when Item1 is false.
                            var updateProgress = await MobileWorkspace.Current.ApplyConfiguration(element.Configuration, operation);
                            //segnalo il messaggio che comparirà nella tabella delle configurazioni
                            NotifyWarningCommandCanExecuteChanged(updateProgress.Item2, element);

                            //verifico se è andata a buon fine
                            if (updateProgress.Item1)
                            {//se ho toccato qualcosa procedo con la scrittura

                                //Va in base al tipo di connessione, il nuovo stato --> monitoring, e la connessione --> monitoring passivo
                                if (MobileWorkspace.Current.ConnectionType == ConnectionType.NFC && !MobileWorkspace.Current.IsConnectionAlive)
                                {
                                    // With NFC and no live connection, the values are written by a
                                    // tap. The status text names the configuration, and an NFC
                                    // popup opens in write mode.
                                    CommunicationStatus.UpdateStatus(string.Format(ApplicaStrings.NfcStatusLoadConfiguration, element.Configuration.Name));
                                    var nfcViewModel = IoC.Instance.Resolve<NfcPopupViewModel>();
                                    nfcViewModel.CancelAction = () =>
                                    {
                                        //Aggiorno lo stato dei parametri come se non l'avessi mai modificati
                                        foreach (var param in MobileWorkspace.Current.ActiveProfile.Parameters
                                            .Select(param => param.Parameter).Where(param => param != null && param.IsModified))
                                        {
                                            // Cancelling the NFC write restores each modified
                                            // parameter to its saved value and clears its modified
                                            // flag.
                                            param.ValueUnion = param.SavedValue;
                                            param.IsModified = false;
                                        }
                                    };

                                    nfcViewModel.Title = ApplicaStrings.ApproachNFCToWrite;
                                    nfcViewModel.NfcRequest = NfcRequest.Write;
                                    nfcViewModel.Appear();
                                }
                                else if (MobileWorkspace.Current.ConnectionType == ConnectionType.BLUETOOTH && MobileWorkspace.Current.IsConnectionAlive)
                                {
                                    // With a live Bluetooth connection only a success message is
                                    // shown; any other connection state ends with no message.
                                    DialogService.ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.OperationComplete, DialogMessageType.Success), 2000);
                                }
                            }
                        });
                    }
                }
            });
        }

        /*
         * CONFRONTA
         */
        //Apre il comparatore se:
        //  se non ho modifiche in corso
        public void ExecuteCompare(ConfigurationListView_ElementAdapter element)
        {
            TaskUtils.DoAction(() =>
            {
                if (!MobileWorkspace.Current.FirstMonitoringCompleted)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.InitializingParameters, DialogMessageType.Success));
                    return;
                }
                IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_ConfigurationCompare");

                if (MobileWorkspace.Current.ActiveProfile.Parameters.ToList().Where(parameter => parameter.IsModified && parameter.Watch != null).ToList().Count() > 0)//Verifico se sono in modofica
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToCompleteOperation + Environment.NewLine + ApplicaStrings.PleaseApplyOrRevertChanges, DialogMessageType.Success));
                else
                {
                    // The comparison is built under a non-cancelable loading operation because
                    // loading its parameters takes time.
                    var loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 0, -1) { Cancelable = false, Indeterminate = true };
                    LoadingService.ExecuteOperationAsync(loadingOperation, () => //solo in caso di ok , carico i parametri in modo asyncrono (richiede tempo)
                    {
                        // The compare page opens as a child page on the element's configuration;
                        // UpdateChanges(false) runs before Appear, so the page shows computed
                        // differences.
                        var viewModel = new ParametersCompareViewModel() { ShowInChildPage = true, CurrentConfiguration = element.Configuration };
                        viewModel.UpdateChanges(false); //aggiorno in questo caso senza sovrascritture aggiornando il Configuration
                        viewModel.Appear(); //l'appear attraverso il messages mostra prima la RootPage (nascosta da qualche parte) poi appare la submodal
                    });
                }
            });
        }

        public void ExecuteOpenFolder(ConfigurationListView_ElementAdapter element)
        {
            // Only the first PathIndex entry of the selected tab changes; the extra personal
            // parent folders stay listed alongside it.
            PathIndex[SelectedType][0] = element.TargetPath;
            // The flag is true only when an element of the same type at the target path is a root
            // folder; no match gives false.
            IsOnRootFolder = ElementsList.FirstOrDefault(e => e.Type == SelectedType && e.Path == element.TargetPath)?.IsRootFolder ?? false;
            ExecuteChangeList(SelectedType);
        }

        /// <summary>
        /// Returns true only when a diagnostics container is present and holds at least one issue.
        /// </summary>
        public bool CanWarning()
        {
            return ImportDiagnosticContainer != null && ImportDiagnosticContainer.Issues.Count() > 0;
        }
    }
    #endregion
}
