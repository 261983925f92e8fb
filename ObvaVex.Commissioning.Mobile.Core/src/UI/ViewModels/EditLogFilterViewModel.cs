/*
 * Lets the user edit a saved log-filter preset: it lists candidate variables, preselects the ones
 * the filter already holds and writes the result to two personal INI files. Before Appear the
 * caller must set SelectedDataFilter, LoadedFilters and LogsForCurrentDevice. Appear builds
 * LogCollection, from the active profile's parameters for LIVE filters or from the device's log
 * items otherwise, then calls Update. Update sets each variable's visibility, applies the
 * selection limit through OnToggle and flattens the groups into LiveCollection or UICollection for
 * binding. OnAppear and OnDisappear attach and detach the handler that re-runs Update when the
 * workspace's visible parameters change.
 */
using ObvaVex.Commissioning.Mobile.ViewModels;
using ObvaVex.Commissioning.Mobile.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Commissioning.Mobile.Resources;
using System.Collections.ObjectModel;
using ObvaVex.Components;
using ObvaVex.Components.Commands;
using System.Reactive.Subjects;
using ObvaVex.Components.Services;
using ObvaVex.Commissioning.Services.Contracts;
using System.ComponentModel;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using System.IO;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class EditLogFilterViewModel : BaseMobileNavigableViewModel
    {
        #region Fields

        /// <summary>
        /// One static generator shared by every instance; it supplies random fallback colors for
        /// variables that have no stored color.
        /// </summary>
        private static readonly Random colorGenerator = new Random();

        /// <summary>
        /// Cached display name; it is filled from SelectedDataFilter.FilterName on the first read
        /// of IniMeaningfulName.
        /// </summary>
        private string iniMeaningfulName;
        private IniDataFilter selectedDataFilter;
        private List<IniDataFilter> loadedFilters;
        private List<LogItem> logsForCurrentDevice;
        private ObservableCollection<FilterLogViewModel> logCollection;
        private List<object> uiCollection;
        private List<object> liveCollection;
        #endregion

        #region Properties

        public string IniMeaningfulName
        {
            // Reading this before SelectedDataFilter is set throws, because the lazy fill
            // dereferences the filter.
            get
            {
                if (iniMeaningfulName is null)
                    iniMeaningfulName = SelectedDataFilter.FilterName;

                return iniMeaningfulName;
            }
            set
            {
                // PersonalIniSectionName is notified as well, so bindings that show both values
                // re-read them together.
                if(SetProperty(ref iniMeaningfulName, value))
                    OnPropertyChanged(nameof(PersonalIniSectionName));
            }
        }
        /// <summary>
        /// Both INI files use this as the section name. ExecuteSaveFilter removes the FilterKey
        /// section first, so a save replaces the whole section instead of merging into it.
        /// </summary>
        public string PersonalIniSectionName
        {
            get => SelectedDataFilter.FilterKey;
        }
        public IniDataFilter SelectedDataFilter
        {
            get => selectedDataFilter;
            set
            {
                // The cached iniMeaningfulName is not cleared here, so once read it keeps its
                // value after the filter changes.
                if (SetProperty(ref selectedDataFilter, value))
                    OnPropertyChanged(nameof(IniMeaningfulName));
            }
        }
        public List<IniDataFilter> LoadedFilters
        {
            // Returns an empty list instead of null, so Appear's Count check works before the
            // caller assigns filters.
            get => loadedFilters ?? (loadedFilters = new List<IniDataFilter>());
            set => SetProperty(ref loadedFilters, value);
        }
        public List<LogItem> LogsForCurrentDevice
        {
            get => logsForCurrentDevice ?? (logsForCurrentDevice = new List<LogItem>());
            set => SetProperty(ref logsForCurrentDevice, value);
        }
        public ObservableCollection<FilterLogViewModel> LogCollection
        {
            get => logCollection;
            set => SetProperty(ref logCollection, value);
        }
        /// <summary>
        /// Non-LIVE binding source: each FilterLogViewModel is followed by its own variables. The
        /// setter raises the change every time, even when the same list is assigned.
        /// </summary>
        public List<object> UICollection
        {
            get => uiCollection;
            set
            {
                uiCollection = value;
                OnPropertyChanged(nameof(UICollection));
            }
        }
        /// <summary>
        /// LIVE binding source: the variables of every group in one list, with no group entries.
        /// </summary>
        public List<object> LiveCollection
        {
            get => liveCollection;
            set
            {
                liveCollection = value;
                OnPropertyChanged(nameof(LiveCollection));
            }
        }
        /// <summary>
        /// Throws if SelectedDataFilter is null, like most members that read the filter.
        /// </summary>
        public bool IsLive => SelectedDataFilter.VisualizationType == VisualizationType.LIVE;
        public bool IsNotLive => !IsLive;
        /// <summary>
        /// Called after a successful save or reset, just before the view closes.
        /// </summary>
        public Action OnSave { get; set; }
        /// <summary>
        /// Only Update reads this, and only for LIVE filters. Setting it raises no change event, so
        /// the caller must call Update afterwards.
        /// </summary>
        public string SearchText { get; set; } = string.Empty;

        #endregion

        #region Commands

        ICommand cmdSaveFilter;
        public ICommand CmdSaveFilter => cmdSaveFilter ?? (cmdSaveFilter = new DelegateCommand(() => ExecuteSaveFilter()));

        ICommand cmdResetFilter;
        public ICommand CmdResetFilter => cmdResetFilter ?? (cmdResetFilter = new DelegateCommand(() => ExecuteResetFilter()));

        #endregion

        #region Constructors

        /// <summary>
        /// Clears the shared workspace search text and disables every available tag before the tag
        /// update runs for the Tags context. This changes shared workspace state, not just this
        /// view model.
        /// </summary>
        public EditLogFilterViewModel()
        {
            MobileWorkspace.Current.SearchText = string.Empty;
            foreach (var param in MobileWorkspace.Current.AvailableTags)
            {
                param.Enabled = false;
            }
            PageTitle = ApplicaStrings.Edit;
            MobileWorkspace.Current.ProcessParametersOperation(null, WorkspaceContext.Tags, MultiTagType.UPDATE);
        }
        #endregion

        #region Methods
        public override void Appear()
        {
            base.Appear();

            // Loading needs a selected filter and at least one loaded filter; without both the
            // view closes with an error.
            if (!(SelectedDataFilter is null) && LoadedFilters.Count > 0)
            {
                if (SelectedDataFilter.VisualizationType == VisualizationType.LIVE)
                {
                    LoadDataForLive();
                }
                else if (!LoadedFilters.SelectMany(f => f.DataAssociation.SelectMany(assoc => assoc.Vars)).Any())
                {
                    CannotLoadFilters();
                }
                else
                {
                    LoadDataForLogs();
                }
            }
            else
            {
                CannotLoadFilters();
            }
        }

        /// <summary>
        /// Must be paired with OnDisappear. Otherwise the workspace list keeps the handler, and
        /// Update keeps running on a view model that is gone.
        /// </summary>
        public void OnAppear()
        {
            MobileWorkspace.Current.VisibleParameters.ListChanged += VisibleParameters_ListChanged;
        }

        public void OnDisappear()
        {
            MobileWorkspace.Current.VisibleParameters.ListChanged -= VisibleParameters_ListChanged;
        }

        /// <summary>
        /// Counts selected variables across all groups. Once the count reaches PRESET_GRAPH_LIMIT,
        /// every item gets CanBeToggled false, selected ones included. For example, with a limit of
        /// 4 and 4 selected, 4 &lt; 4 is false and every toggle is locked.
        /// </summary>
        public void OnToggle()
        {
            var checkedVariables = LogCollection.SelectMany(g => g.Variables).Count(item => item.IsSelected);
            // The save check uses >, so exactly the limit is accepted there, while this check
            // already locks toggling at that count.
            var canBeToggled = checkedVariables < Constants.PRESET_GRAPH_LIMIT;
            LogCollection.ForEach(g => g.ForEach(item => item.CanBeToggled = canBeToggled));
        }
        #endregion

        #region Private Methods

        private void LoadDataForLogs()
        {
            try
            {
                var tmp = new List<FilterLog>();

                // Takes the distinct log names from every loaded filter of the same visualization
                // type as the selected filter, so logs the selected filter does not use are
                // offered too.
                LoadedFilters
                    .Where(f => f.VisualizationType == SelectedDataFilter.VisualizationType)
                    .SelectMany(f => f.DataAssociation.Select(a => a.LogName))
                    .Distinct()
                    .ForEach(logName =>
                    {
                        // Null when the selected filter has no association for this log; its
                        // variables are then left unfiltered.
                        var subset = SelectedDataFilter.DataAssociation.FirstOrDefault(da => da.LogName == logName)?.SubsetVars;
                        // Matches device log items by log name with surrounding whitespace trimmed
                        // on both sides, and removes duplicate variable names.
                        var vars = LogsForCurrentDevice.Where(l => l.LogName.Trim() == logName.Trim()).Select(l => l.VarName).Distinct().ToList();
                        if (subset != null && subset.Count > 0)
                        {
                            // Filtering applies only if at least one subset value is non-blank. A
                            // variable survives if it is a subset value or appears in any
                            // association's Vars. Example: subset {a, b}, Vars {c} and device
                            // variables {a, c, d} give {a, c}.
                            if (subset.Any(s => !string.IsNullOrWhiteSpace(s.Value)))
                            {
                                vars = vars.Where(var =>
                                {
                                    if (!subset.ContainsValue(var))
                                        return SelectedDataFilter.DataAssociation?.SelectMany(a => a.Vars).Any(p => p.Value == var) ?? false;
                                    else
                                        return true;

                                }).ToList();
                            }
                        }
                        tmp.Add(new FilterLog
                        {
                            Name = logName,
                            Variables = vars.OrderBy(varName => varName).Select(varName =>
                            {
                                var gen = colorGenerator;
                                // A non-blank key means the filter already holds this variable in
                                // this log's association. The variable then starts selected, and
                                // its stored color is looked up by the same key in Colors.
                                var key = SelectedDataFilter.DataAssociation?.FirstOrDefault(a => a.LogName == logName)?.Vars?.FirstOrDefault(item => item.Value == varName).Key;
                                // The VarsMod key links the variable to a custom description in
                                // VarsDesc. With no such key the custom description stays null
                                // instead of empty.
                                var descKey = SelectedDataFilter.DataAssociation?.FirstOrDefault(a => a.LogName == logName)?.VarsMod?.FirstOrDefault(m => m.Value == varName).Key;

                                var newVar = new FilterVariable()
                                {
                                    VariableName = varName,
                                    VariableDescriptionCustom = (!string.IsNullOrWhiteSpace(descKey)) ? SelectedDataFilter.DataAssociation?.SelectMany(a => a.VarsDesc).FirstOrDefault(item => item.Key == descKey).Value ?? string.Empty : null,
                                    IsSelected = !string.IsNullOrWhiteSpace(key),
                                    LogName = logName,
                                    Color = !string.IsNullOrWhiteSpace(key) ? SelectedDataFilter.DataAssociation?.SelectMany(a => a.Colors).FirstOrDefault(item => item.Key == key).Value : null
                                };

                                // Fallback color "#RRGGBB". Each channel is NextDouble() * 255
                                // cast to byte, so it ranges 0 to 254; for example 0.5 gives
                                // 127.5, which becomes 127, written "7F".
                                if (newVar.Color is null)
                                    newVar.Color = $"#{(byte)(gen.NextDouble() * 255):X2}{(byte)(gen.NextDouble() * 255):X2}{(byte)(gen.NextDouble() * 255):X2}";

                                return newVar;
                            }).ToList()
                        });
                    });

                // Logs with no remaining variables are dropped. Each group gets OnToggle so it can
                // re-check the limit when an item changes.
                LogCollection = new ObservableCollection<FilterLogViewModel>(tmp.Where(f => f.Variables.Count > 0).Select(t => new FilterLogViewModel(t, OnToggle)));
            }
            catch
            {
                // Any failure while building leaves an empty collection, which the check below
                // turns into the error path.
                LogCollection = new ObservableCollection<FilterLogViewModel>();
            }

            // An empty collection closes the view with an error; otherwise the visibility and
            // flattened lists are built.
            if (LogCollection.FirstOrDefault() is null)
                CannotLoadFilters();
            else
                Update();
        }
        private void LoadDataForLive()
        {
            try
            {
                var tmp = new List<FilterLog>();
                // Subset entries from all associations are merged into one dictionary. A key that
                // appears in two associations makes ToDictionary throw, so loading falls into the
                // catch and ends with the error.
                var subset = SelectedDataFilter?.DataAssociation?.SelectMany(y => y.SubsetVars).Where(y => !string.IsNullOrWhiteSpace(y.Value)).ToDictionary(s => s.Key, s => s.Value); //Spread all subsetvars of all log and remove empty values

                // The LIVE view always has a single group named after the first association's log.
                // MeaningfulName must be non-blank, or ExecuteSaveFilter would skip the group.
                var logVars = new FilterLog
                {
                    Name = SelectedDataFilter.DataAssociation.FirstOrDefault()?.LogName,
                    MeaningfulName = CommissioningStrings.Parameters,
                    Variables = new List<FilterVariable>()
                };

                // Null when there is no active profile. AddRange below then receives null and
                // throws, which leads to the error path.
                var allParams = MobileWorkspace.Current.ActiveProfile?.Parameters.ToList();
                if (subset != null && subset.Count > 0)
                {
                    if (subset.Any(s => !string.IsNullOrWhiteSpace(s.Value)))
                    {
                        // Same keep rule as the log path: a subset value, or a name found in any
                        // association's Vars.
                        allParams = allParams?.Where(param =>
                        {

                            if (!subset.ContainsValue(param.Name))
                                return SelectedDataFilter.DataAssociation?.SelectMany(a => a.Vars).Any(p => p.Value == param.Name) ?? false;
                            else
                                return true;
                        }).ToList();
                    }
                }

                logVars.Variables.AddRange(allParams?.Select(CreateFilterVariable));

                tmp.Add(logVars);
                // Unlike the log path, the group is kept even when it has no variables, so LIVE
                // loading fails only through an exception.
                LogCollection = new ObservableCollection<FilterLogViewModel>(tmp.Select(t => new FilterLogViewModel(t, OnToggle)).ToList());
            }
            catch
            {
                LogCollection = new ObservableCollection<FilterLogViewModel>();
            }

            if (LogCollection.FirstOrDefault() is null)
                CannotLoadFilters();
            else
                Update();
        }

        /// <summary>
        /// Unlike the log path, this searches Vars, VarsMod, VarsDesc and Colors across all
        /// associations and ignores blank values. The custom description defaults to an empty
        /// string, not null.
        /// </summary>
        private FilterVariable CreateFilterVariable(ProfileParameter param)
        {
            var gen = colorGenerator;
            var key = SelectedDataFilter?.DataAssociation?.SelectMany(a => a.Vars).Where(y => !string.IsNullOrWhiteSpace(y.Value)).FirstOrDefault(item => item.Value == param.Name).Key;
            var descKey = SelectedDataFilter?.DataAssociation?.SelectMany(a => a.VarsMod).Where(y => !string.IsNullOrWhiteSpace(y.Value)).FirstOrDefault(item => item.Value == param.Name).Key;

            var newVar = new FilterVariable()
            {
                VariableName = param.Name,
                IsSelected = !string.IsNullOrWhiteSpace(key),
                LogName = CommissioningStrings.Parameters,
                VariableDescription = param.Description,
                VariableDescriptionCustom = SelectedDataFilter?.DataAssociation?.SelectMany(a => a.VarsDesc).Where(y => !string.IsNullOrWhiteSpace(y.Value)).FirstOrDefault(item => item.Key == descKey).Value ?? string.Empty,
                Color = SelectedDataFilter?.DataAssociation?.SelectMany(a => a.Colors).Where(y => !string.IsNullOrWhiteSpace(y.Value)).FirstOrDefault(item => item.Key == key).Value
            };

            if (newVar.Color is null)
                newVar.Color = $"#{(byte)(gen.NextDouble() * 255):X2}{(byte)(gen.NextDouble() * 255):X2}{(byte)(gen.NextDouble() * 255):X2}";

            return newVar;
        }

        public void Update()
        {
            // For LIVE, a variable is visible only if the workspace's VisibleParameters holds its
            // exact name and the search text is empty or matches its name, description or custom
            // description, ignoring case. A null field makes IndexOf yield null, and null >= 0 is
            // false.
            LogCollection.ForEach(l =>
            {
                if (SelectedDataFilter.VisualizationType == VisualizationType.LIVE)
                {
                    l.Variables.ForEach(v =>
                    {
                        v.IsVisibile = MobileWorkspace.Current.VisibleParameters.Any(p => p.Name.Equals(v.VariableName)) && 
                                       (string.IsNullOrWhiteSpace(SearchText) || 
                                       v.VariableName?.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                       v.VariableDescription?.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                       v.VariableDescriptionCustom?.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0);
                    });
                }
                else
                {
                    l.Variables.ForEach(v => v.IsVisibile = true);
                }
                // Lets the group refresh its own state after the visibility flags change.
                l.Update();
            });

             // Re-applies the selection limit, since a reload may preselect enough variables to
             // reach it.
             OnToggle();

            //Flatten the list so appropriate cell binding can apply
            List<object> newUiCollection = new List<object>();

            // Both lists are built fresh and assigned whole, so the setters raise one change for
            // the rebuilt content.
            if(SelectedDataFilter.VisualizationType == VisualizationType.LIVE)
            {
                for (int i = 0; i < LogCollection.Count; i++)
                {
                    newUiCollection.AddRange(LogCollection[i].ToList());
                }
                LiveCollection = newUiCollection;

            }
            else
            {
                for (int i = 0; i < LogCollection.Count; i++)
                {
                    newUiCollection.Add(LogCollection[i]);
                    newUiCollection.AddRange(LogCollection[i].ToList());
                }
                UICollection = newUiCollection;
            }
        }

        /// <summary>
        /// Asks for confirmation first; any answer other than Yes leaves everything as it is. On
        /// Yes it resets the presets for this filter's key, reports completion, calls OnSave and
        /// closes.
        /// </summary>
        private void ExecuteResetFilter()
        {
            TaskUtils.DoAction(() =>
            {
                var response = IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(
                    ApplicaStrings.LogFeatureRestoreCurrentFilter, ApplicaStrings.AreYouSure, DialogMessageType.Success, DialogButton.YesNo));

                if (response != DialogResult.Yes) return;

                MobileWorkspace.Current.ResetLogPresets(new string[] { SelectedDataFilter.FilterKey });
                IoC.Instance.Resolve<IDialogService>().ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.OperationComplete, DialogMessageType.Success, DialogButton.OK), 2000);
                OnSave?.Invoke();
                Disappear();

            }, nameof(ExecuteResetFilter));
        }

        /// <summary>
        /// A blank name makes the command return silently, with no message and no save.
        /// </summary>
        private void ExecuteSaveFilter()
        {
            if (string.IsNullOrWhiteSpace(IniMeaningfulName))
            {
                return;
            }

            TaskUtils.DoAction(() =>
            {
                // EVENT filters skip the selection limit; every other type is refused above
                // PRESET_GRAPH_LIMIT with a warning.
                if (SelectedDataFilter.VisualizationType != VisualizationType.EVENT)
                {
                    var checkedVariables = LogCollection.SelectMany(g => g.Variables).Count(item => item.IsSelected);

                    if (checkedVariables > Constants.PRESET_GRAPH_LIMIT)
                    {
                        IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(string.Format(ApplicaStrings.MaxPresetLimitExceeded_0, Constants.PRESET_GRAPH_LIMIT), ApplicaStrings.Warning));
                        return;
                    }
                }

                var personalDataIniFile = new INIFile(PathUtils.Combine(MobileWorkspace.Current.PersonalPaths.DataPresentationFolder, Constants.DATA_INI_FILE_NAME)) { Encoding = System.Text.Encoding.UTF8 };
                var personalDescIniFile = new INIFile(PathUtils.Combine(MobileWorkspace.Current.PersonalPaths.DataPresentationFolder, Constants.DESCR_INI_FILE_NAME)) { Encoding = System.Text.Encoding.UTF8 };

                // The folder must exist before the files below are saved into it.
                Directory.CreateDirectory(MobileWorkspace.Current.PersonalPaths.DataPresentationFolder);

                if (personalDataIniFile.SectionExists(SelectedDataFilter.FilterKey))
                {
                    personalDataIniFile.Remove(SelectedDataFilter.FilterKey);
                }

                if (personalDescIniFile.SectionExists(SelectedDataFilter.FilterKey))
                {
                    personalDescIniFile.Remove(SelectedDataFilter.FilterKey);
                }

                // Header entries: the visualization type in lower case and a flag marking the
                // preset as custom. The description file maps the section's own name to the
                // display name.
                personalDataIniFile.Add(PersonalIniSectionName, "type", SelectedDataFilter.VisualizationType.ToString().ToLower());
                personalDataIniFile.Add(PersonalIniSectionName, "isCustom", "true");
                personalDescIniFile.Add(PersonalIniSectionName, PersonalIniSectionName, IniMeaningfulName);


                // i counts only the groups that are written, so indices stay contiguous from 0
                // even when groups with a blank MeaningfulName are skipped.
                var i = 0;
                LogCollection.ForEach(log =>
                {
                    if (!string.IsNullOrWhiteSpace(log.MeaningfulName))
                    {
                        // LIVE presets store the literal "Parameters" as the log name instead of
                        // the group's Name.
                        personalDataIniFile.Add(PersonalIniSectionName, $"{i}.log", SelectedDataFilter.VisualizationType == VisualizationType.LIVE ? "Parameters" : log.Name);
                        // vars and colors both take the selected variables in the same order, so
                        // the nth color belongs to the nth variable. For example, vars "a,b" go
                        // with colors "#112233,#445566".
                        personalDataIniFile.Add(PersonalIniSectionName, $"{i}.vars", string.Join(",", log.Variables.Where(var => var.IsSelected).Select(var => var.VariableName)));
                        personalDataIniFile.Add(PersonalIniSectionName, $"{i}.colors", string.Join(",", log.Variables.Where(var => var.IsSelected).Select(var => var.Color)));
                        // Subset values are copied unchanged from the association whose LogName
                        // matches this group, or written empty if there is none.
                        personalDataIniFile.Add(PersonalIniSectionName, $"{i}.subsetvars", string.Join(",", SelectedDataFilter.DataAssociation?.FirstOrDefault(da => da?.LogName == log?.Name)?.SubsetVars?.Select(s => s.Value) ?? new string[] { }));
                        // varsmodified and varsdesc are paired by position in the same way: each
                        // variable name with a non-blank custom description, then those
                        // descriptions in the same order.
                        personalDataIniFile.Add(PersonalIniSectionName, $"{i}.varsmodified", string.Join(",", log.Variables.Where(var => !string.IsNullOrWhiteSpace(var.VariableDescriptionCustom)).Select(var => var.VariableName)));
                        personalDataIniFile.Add(PersonalIniSectionName, $"{i}.varsdesc", string.Join(",", log.Variables.Where(var => !string.IsNullOrWhiteSpace(var.VariableDescriptionCustom)).Select(var => var.VariableDescriptionCustom)));
                        personalDescIniFile.Add(PersonalIniSectionName, $"{i}.log", SelectedDataFilter.VisualizationType == VisualizationType.LIVE ? "Parameters" : log.Name);
                        ++i;
                    }
                });

                personalDataIniFile.Save();
                personalDescIniFile.Save();

                // Logged as the bool's text, "True" or "False": whether any item's color was
                // edited in this session.
                var isColorEdited = LogCollection.SelectMany(g => g).Count(item => item.IsColorEdited) > 0;
                // The analytics calls are skipped when the resolved service is null.
                var firebaseAnalytics = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
                firebaseAnalytics?.PutString("pribero_LogsPresetEdit_palette", $"{isColorEdited}");
                firebaseAnalytics?.LogEvent("Action_LogsPresetEdit");

                OnSave?.Invoke();
                Disappear();

            }, nameof(ExecuteSaveFilter));
        }

        /// <summary>
        /// Closes the view first, then shows the missing-data error for 2000.
        /// </summary>
        private void CannotLoadFilters()  
        { 
            Disappear();
            IoC.Instance.Resolve<IDialogService>().ShowMessageAsync(new DialogMessageSettings(
                ApplicaStrings.NeededDataMissing, ApplicaStrings.Error), 2000);
        }

        #endregion

        #region Event handlers
        /// <summary>
        /// Re-runs Update only when items are added, deleted, moved or reset; other change types
        /// are ignored. LogCollection must already be built, because Update walks it.
        /// </summary>
        private void VisibleParameters_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
                {
                case ListChangedType.Reset:
                case ListChangedType.ItemAdded:
                case ListChangedType.ItemDeleted:
                case ListChangedType.ItemMoved:
                    Update();
                    break;
            }
        }
        #endregion
    }
}
