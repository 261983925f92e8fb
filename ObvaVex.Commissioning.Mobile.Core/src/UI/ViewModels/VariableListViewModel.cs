/*
 * Mirrors the workspace's visible parameters into FilteredParameters for a parameter list screen,
 * rebuilding that list on a background task whenever the workspace list is reset or has items
 * added, deleted or moved. Runs are serialized by a lock-guarded busy flag. A request that arrives
 * mid-run sets a queue flag, which ends the current loop early and starts one more run when it
 * finishes. Rows reach the UI thread in growing batches. Progress counts both parameters and, on a
 * run that finds AvailableTags empty, the tags copied into it. Commands toggle starred mode, open
 * the edit popup, start NFC read or write flows and export the parameter list by mail or share.
 */
using GalaSoft.MvvmLight.Helpers;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using Plugin.BluetoothLE;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System.Reactive.Linq;
using System.Dynamic;
using System.Collections;
using Application=Xamarin.Forms.Application;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using Xamarin.Essentials;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using ApplicaStrings=ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Utils;
using ObvaVex.Commissioning.Resources;
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// The workspace list subscription exists only between Initialize and Release, so list changes
    /// trigger refreshes only in that window.
    /// </summary>
    public class VariableListViewModel : InteractionCommandsViewModel
    {
        #region InernalMembers

        /// <summary>
        /// Invoked by ExecuteSave and ExecuteStarredPageCommand before the workspace reload; when
        /// null, nothing runs.
        /// </summary>
        public Action Action { get; set; }
        /// <summary>
        /// Passed unchanged to ProcessParametersOperation by RefreshParameterList.
        /// </summary>
        public MultiTagType MultiTag { get; set; }

        /// <summary>
        /// Starts empty and is filled only by a refresh run that finds it empty, one tag per
        /// UI-thread dispatch.
        /// </summary>
        public ObservableCollection<ParameterTag> AvailableTags { get; } =
            new ObservableCollection<ParameterTag>();

        private List<ParameterTag> preloadedAvailableTags = null;
        /// <summary>
        /// Copies the workspace tags at first read and keeps that snapshot, so later changes to the
        /// workspace tag list are not seen here.
        /// </summary>
        public List<ParameterTag> PreloadedAvailableTags => preloadedAvailableTags ?? (preloadedAvailableTags = (MobileWorkspace.Current as WorkspaceManagerViewModel).AvailableTags.ToList());

        private bool isStarredMode;
        public bool IsStarredMode
        {
            get => isStarredMode;
            set =>
                SetProperty(ref isStarredMode, value);
        }

        private bool resizeTagsWindow;
        public bool ResizeTagsWindow
        {
            get => resizeTagsWindow;
            set => SetProperty(ref resizeTagsWindow, value);
        }

        private bool showFilterTags = true;
        public bool ShowFilterTags
        {
            get => showFilterTags;
            // The stored value is forced to false while the workspace has no tags, so assigning
            // true does not stick in that case.
            set => SetProperty(ref showFilterTags, value && MobileWorkspace.Current.HasAvailableTags);
        }

        private bool showSearchFilterText = true;

        public bool ShowSearchFilterText
        {
            get => showSearchFilterText;
            set => SetProperty(ref showSearchFilterText, value);
        }

        private bool showStar = true;

        public bool ShowStar
        {
            get => showStar;
            set => SetProperty(ref showStar, value);
        }

        private bool showProgress = false;

        public bool ShowProgress
        {
            get => showProgress;
            set => SetProperty(ref showProgress, value);
        }

        private bool showEmptyMessage = false;

        public bool ShowEmptyMessage
        {
            get => showEmptyMessage;
            set => SetProperty(ref showEmptyMessage, value);
        }

        public string EmptyMessage { get; set; }

        private double progress = 0;

        public double Progress
        {
            get => progress;
            set => SetProperty(ref progress, value);
        }

        /// <summary>
        /// When non-empty, limits the list to parameters whose names appear here and orders them by
        /// their position in this array instead of by search text.
        /// </summary>
        public string[] OrderedParamFilter { get; set; } = null;

        private Parameter selectedParameter;

        public Parameter SelectedParameter
        {
            get => selectedParameter;
            set
            {
                // Acts as a one-shot trigger: a new parameter opens the edit popup only if it has
                // a ValueUnion, then the property is set back to null. That inner null assignment
                // re-enters the setter once and stops when SetProperty reports no change, so
                // picking the same parameter again raises a change.
                if (SetProperty(ref selectedParameter, value))
                {
                    if (selectedParameter != null)
                    {
                        if (selectedParameter.ValueUnion != null)
                        {
                            ObvaVex.IoC.Instance.Resolve<IPopupService>().EditParam(selectedParameter, ShowNotifyNFCWrite);
                        }
                    }
                    SelectedParameter = null;
                }
            }
        }

        private Configuration currentConfiguration;

        public Configuration CurrentConfiguration
        {
            get { return currentConfiguration; }
            set
            {
                // Only FilteredParameters is notified here; no change notification is raised for
                // CurrentConfiguration or IsEdit.
                currentConfiguration = value;
                this.OnPropertyChanged(nameof(FilteredParameters));
            }
        }

        /// <summary>
        /// Becomes true once AvailableTags holds as many tags as the preloaded snapshot, that is
        /// after a refresh run has copied them all; the change is announced at the end of that
        /// copy.
        /// </summary>
        public bool IsFilterEnabled => AvailableTags.Count == PreloadedAvailableTags.Count;
        public bool IsEdit => (CurrentConfiguration != null);

        private RangeObservableCollection<Parameter> filteredParameters = new RangeObservableCollection<Parameter>();
        public RangeObservableCollection<Parameter> FilteredParameters
        {
            get => filteredParameters;
        }

        /// <summary>
        /// _isDoing marks a running refresh and _queue records a request made during it. Both are
        /// set and cleared under _refreshLock, but the loop reads _queue without the lock to stop
        /// early.
        /// </summary>
        private bool _isDoing;
        private bool _queue;
        private readonly object _refreshLock = new object();

        #endregion

        #region Commands

        private ICommand openDialogCommand;
        public ICommand OpenDialogCommand => openDialogCommand ?? (openDialogCommand = new DelegateCommand<object>(ExecuteOpenDialog));

        private ICommand saveCommand;
        public ICommand SaveCommand => saveCommand ?? (saveCommand = new DelegateCommand(ExecuteSave));

        private ICommand nfcWriteCommand;
        public ICommand NFCWrite => nfcWriteCommand ?? (nfcWriteCommand = new DelegateCommand(ExecuteNFCWrite));

        private ICommand nfcReadCommand;
        public ICommand NFCRead => nfcReadCommand ?? (nfcReadCommand = new DelegateCommand(ExecuteNFCRead));

        private ICommand exportParametersCommand;
        public ICommand ExportParameters => exportParametersCommand ?? (exportParametersCommand = new DelegateCommand(ExecuteExportParameters));

        private ICommand starredPageCommand;
        public ICommand StarredPageCommand => starredPageCommand ?? (starredPageCommand = new DelegateCommand(ExecuteStarredPageCommand));

        #endregion

        #region Managements

        public VariableListViewModel()
        {
            // Clearing the search text means every name contains it. For example, both "Fan" and
            // "Pump" rank 0, so the first refresh orders purely by OrdinableName.
            MobileWorkspace.Current.SearchText = string.Empty;
            ResetTags();

            PageTitle = ApplicaStrings.ParameterList;
            EmptyMessage = ApplicaStrings.ParameterListEmptyMessage;
        }

        public override void Initialize()
        {
            base.Initialize();
            (MobileWorkspace.Current as WorkspaceManagerViewModel).VisibleParameters.ListChanged += VisibleParameters_ListChanged;
        }

        public override void Release()
        {
            (MobileWorkspace.Current as WorkspaceManagerViewModel).VisibleParameters.ListChanged -= VisibleParameters_ListChanged;
            base.Release();
        }

        #endregion

        #region Methods

        public void ResetTags()
        {
            // Enables only a tag whose name equals the "All" string and that has an icon; every
            // other tag is disabled.
            foreach (var tag in (MobileWorkspace.Current as WorkspaceManagerViewModel).AvailableTags)
                tag.Enabled = tag.Name.Invoke().Equals(ObvaVex.Commissioning.Resources.CommissioningStrings.All) && tag.HasIcon ? true : false;
        }

        public void RefreshParameterList()
        {
            // Returns immediately, because the workspace operation runs on a thread-pool task.
            Task.Run(() =>
            {
                (MobileWorkspace.Current as WorkspaceManagerViewModel).ProcessParametersOperation(null, WorkspaceContext.FirstLoading, MultiTag);
            });
        }

        public void RefreshFilteredParameters()
        {
            lock (_refreshLock)
            {
                // A second caller during a run only sets the queue flag and returns, so at most
                // one refresh runs at a time.
                if (_isDoing) { _queue = true; return; }
                _isDoing = true;
            }
            Task.Run(() =>
            {
                Progress = 0;
                ShowProgress = true;

                try
                {
                    IDispatcherService dispatcher = ObvaVex.IoC.Instance.Resolve<IDispatcherService>();
                    // The clear is dispatched to the UI thread. The empty message stays shown
                    // until the first batch is added.
                    dispatcher.ExecuteOnUiThread(() =>
                    {
                        FilteredParameters.Clear();
                        ShowEmptyMessage = true;
                    });

                    var visibleParamenters = (MobileWorkspace.Current as WorkspaceManagerViewModel).VisibleParameters.ToList();
                    var availableTagsCopy = (MobileWorkspace.Current as WorkspaceManagerViewModel).AvailableTags.ToList();

                    int delta = 0;
                    int total = 0;

                    // delta is set only when AvailableTags is still empty, so the progress total
                    // includes the tags only on that run.
                    if (AvailableTags.Count == 0)
                    {
                        delta = availableTagsCopy.Count;
                    }

                    List<Parameter> matchedParam;
                    List<string> names;

                    if (OrderedParamFilter != null && OrderedParamFilter.Length > 0)
                    {
                        // Example: a filter of ["B","A"] over visible A, B and C gives matched [B,
                        // A]; C is dropped.
                        matchedParam = visibleParamenters.Where(p => OrderedParamFilter.Contains(p.Name)).OrderBy(p => OrderedParamFilter.IndexOf(p.Name)).ToList();
                        // names fixes the order and count the loop walks. It also draws on
                        // FilteredParameters, whose clear was only dispatched and may not have run
                        // yet.
                        names = visibleParamenters.Union(FilteredParameters).Where(p => OrderedParamFilter.Contains(p.Name)).OrderBy(p => OrderedParamFilter.IndexOf(p.Name)).Select(p => p.Name).ToList();
                    }
                    else
                    {
                        // Search hits sort first. With search "temp", "Temp Sensor" ranks 0 and
                        // "Fan" ranks 1, and OrdinableName breaks ties within each group.
                        matchedParam = visibleParamenters.OrderBy(p => p.Name.ToLower().Contains(MobileWorkspace.Current.SearchText?.ToLower()) ? 0 : 1).ThenBy(p => p.OrdinableName).ToList();
                        names = visibleParamenters.Union(FilteredParameters).OrderBy(p => p.Name.ToLower().Contains(MobileWorkspace.Current.SearchText?.ToLower()) ? 0 : 1).ThenBy(p => p.OrdinableName).Select(p => p.Name).ToList();
                    }

                    total = names.Count + delta;

                    // batch doubles whenever i reaches a multiple of it, which clears par. Flushes
                    // then fall at i = 1, 3, 7, 15 and so on, sending 2, 2, 4, 8 and then 16
                    // items.
                    int batch = 1;

                    var par = new List<Parameter>();
                    for (int i = 0; i < names.Count; i++)
                    {
                        if (i % batch == 0)
                        {
                            par.Clear();
                            batch *= 2;
                        }

                        // Each name is matched back to its Parameter by exact name; the first
                        // match wins.
                        par.Add(matchedParam.FirstOrDefault(p => p.Name == names[i]));

                        // The last index also flushes the partial batch. With 10 names, i = 9
                        // sends the final two items, p8 and p9.
                        if (i % batch == batch - 1 || i == names.Count - 1)
                            AddParameters(par);
                        // Example: with 10 names and delta 0, i = 4 gives (4 + 1) / 10 = 0.5.
                        Progress = ((i * 1.0) + 1) / total;
                        // A queued request stops this run early; the finally block then starts a
                        // fresh one.
                        if (_queue) break;

                    }

                    matchedParam = null;
                    names = null;

                    // Tags are copied even when the loop broke early, because this check depends
                    // only on AvailableTags being empty.
                    if (AvailableTags.Count == 0)
                    {
                        foreach (ParameterTag tag in availableTagsCopy)
                        {
                            dispatcher.ExecuteOnUiThread(() =>
                            {
                                AvailableTags.Add(tag);
                                // Tag progress continues after the parameter share. Example: with
                                // 8 names and 2 tags, total is 10, so tag 0 reports (0 + 1 + 8) /
                                // 10 = 0.9 and tag 1 reports 1.0.
                                Progress = (((availableTagsCopy.IndexOf(tag) * 1.0) + 1 + (total - delta)) / total);
                            });
                        }
                        OnPropertyChanged(nameof(IsFilterEnabled));
                    }
                }
                finally
                {
                    ShowProgress = false;
                    bool requeue;
                    // The flags are cleared and read under the lock so that a request arriving now
                    // is either seen here or starts its own run.
                    lock (_refreshLock)
                    {
                        _isDoing = false;
                        requeue = _queue;
                        _queue = false;
                    }

                    if (requeue)
                    {
                        // The restart begins a new task from this one rather than looping here, so
                        // repeated requeues do not deepen the stack.
                        RefreshFilteredParameters();
                    }
                }

            });
        }

        public void AddParameters(IEnumerable<Parameter> parameters)
        {
            // When editing a configuration, that configuration's parameters with matching names
            // are shown instead of the workspace's, and they keep the configuration's order within
            // each batch. The query is lazy and is evaluated on the UI thread.
            var pp = CurrentConfiguration != null ? CurrentConfiguration.Parameters.Where(par => parameters.Any(p => par.Name == p.Name)) : null;

            ObvaVex.IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
            {
                FilteredParameters.AddRange(pp != null ? pp : parameters);
                ShowEmptyMessage = false;
            });
        }

        #endregion

        #region Commands Actions

        public void ExecuteOpenDialog(object parameter)
        {
            // The row's BindableObject carries its Parameter as BindingContext; any other sender
            // is ignored.
            if (parameter is BindableObject bindable &&
                bindable.BindingContext is Parameter param)
            {
                // In starred mode a tap toggles the favourite flag instead of opening the editor.
                if (IsStarredMode)
                {
                    param.IsStarred = !param.IsStarred;
                }
                else
                {
                    SelectedParameter = param;
                }
            }
        }

        public void ExecuteSave()
        {
            // Leaves starred mode and restores the list title before running the callback and
            // reloading the workspace parameters.
            PageTitle = ApplicaStrings.ParameterList;
            IsStarredMode = false;
            if (Action != null) Action();
            RefreshParameterList();
        }

        public void ExecuteStarredPageCommand()
        {
            // Enters starred mode with the favourites title, so row taps toggle stars until
            // ExecuteSave runs.
            PageTitle = CommissioningStrings.Favourites;
            IsStarredMode = true;
            if (Action != null) Action();
            RefreshParameterList();
        }

        private void ExecuteNFCWrite()
        {
            // Passes the current configuration only when one is being edited; otherwise the
            // factory's instance keeps its own.
            var viewmodel = MasterPageViewModel.ChangesListViewModelFactory();
            if (CurrentConfiguration != null)
            {
                viewmodel.CurrentConfiguration = CurrentConfiguration;
            }
            viewmodel.Appear();
        }

        private void ExecuteNFCRead()
        {
            // The null-conditional call skips logging when the analytics service resolves to null.
            ObvaVex.IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_NFCRead");

            var nfcViewModel = ObvaVex.IoC.Instance.Resolve<NfcPopupViewModel>();
            nfcViewModel.Title = ApplicaStrings.ApproachNFCToRead;
            nfcViewModel.NfcRequest = NfcRequest.Read;
            nfcViewModel.Appear();
        }

        private void ExecuteExportParameters()
        {
            // Export is refused while a refresh shows progress or before the first monitoring pass
            // completes; the user gets a timed information message instead.
            if (ShowProgress || !MobileWorkspace.Current.FirstMonitoringCompleted)
            {
                DialogService.ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.InitializingParameters, DialogMessageType.Information), 2000);
                return;
            }

            Task.Run(async () =>
            {
                ObvaVex.IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_ParametersExport");

                string path = null;

                await LoadingService.ExecuteOperationAsync(new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading),
                    async () => { path = await MobileWorkspace.Current.ExportParametersList(); });

                // A null path from the export means failure, so the error popup is shown and
                // nothing is sent.
                if (path == null)
                {
                    await ObvaVex.IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.UnknownError, ApplicaStrings.Error, DialogMessageType.Error));
                    return;
                }

                await Task.Delay(500);

                var exportTuple = await ObvaVex.IoC.Instance.Resolve<IPopupService>().ShowExport(new ExportRequest());

                // No value from the export popup means the user dismissed it.
                if (!exportTuple.HasValue) return;

                // Se tem o título do workspace, utiliza, senao utiliza a sigla Sem Nome
                string deviceName = MobileWorkspace.Current.MenuTitle != null && !string.IsNullOrWhiteSpace(MobileWorkspace.Current.MenuTitle()) ?
                    MobileWorkspace.Current.MenuTitle() : ApplicaStrings.NamelessDevice;

                // Pega o código da máquina e versão do build
                string machineCode = ObvaVex.GuidExtensions.IsValid(MobileWorkspace.Current.TargetOemInfo.OV_OemID) ? MobileWorkspace.Current.TargetOemInfo.OV_MachineCode : MobileWorkspace.Current.TargetOemInfo.MachineCode;
                // Info may be null, leaving an empty version in the mail subject, for example "...
                // [M1 v]".
                string targetingShortVersion = (MobileWorkspace.Current as WorkspaceManagerViewModel).Workspace.Info?.Version;

                // Both checks compare the same choice, so at most one of the two actions runs.
                if (exportTuple?.Item2 == ExportType.SendEmail)
                {
                    string title = ApplicaStrings.DataExportMailSubject + " " + deviceName + " [" + machineCode + " v" + targetingShortVersion + "]";
                    MobileWorkspace.Current.SendAttachmentsViaMail(title, new string[] { path });
                }

                if (exportTuple?.Item2 == ExportType.ShareWith)
                {
                   (ObvaVex.IoC.Instance.Resolve<IDialogService>() as MobileDialogService).SaveFile(new string[] { path });
                }

            });
        }
    #endregion

    #region NotifyModals
        /// <summary>
        /// Exibe a modal de aviso de escrita NFC
        /// </summary>
        public async Task ShowNotifyNFCWrite()
        {
            // The stored NFCWriteCheck flag lets the user suppress this notice permanently.
            bool check;
            RegistryService.TryGetValue<bool>("NFCWriteCheck", out check, true);

            // The notice appears only over an NFC connection, outside configuration editing, on
            // the first write notice of this workspace flag and while the stored check is still
            // on.
            if (MobileWorkspace.Current.ConnectionType == ConnectionType.NFC && CurrentConfiguration == null && MobileWorkspace.Current.IsFirstTimeNFCWriteNotify && check)
            {
                // A true answer turns the stored check off, so later sessions never show the
                // notice again.
                if (await ObvaVex.IoC.Instance.Resolve<IPopupService>().ShowNFCWriteNotify()==true)
                {
                    RegistryService.TrySetValue<bool>("NFCWriteCheck", false);
                }
                    // The workspace flag is cleared whatever the answer, so the notice shows at
                    // most once until that flag is reset.
                    MobileWorkspace.Current.IsFirstTimeNFCWriteNotify = false;
            }
        }
    #endregion

        private void VisibleParameters_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Only structural changes rebuild the list; ItemChanged and property-descriptor events
            // fall through, so edits to a parameter's value do not trigger a refresh.
            switch (e.ListChangedType)
            {
                case ListChangedType.Reset:
                case ListChangedType.ItemAdded:
                case ListChangedType.ItemDeleted:
                case ListChangedType.ItemMoved:
                     RefreshFilteredParameters();
                    break;
            }
        }
    }
}
