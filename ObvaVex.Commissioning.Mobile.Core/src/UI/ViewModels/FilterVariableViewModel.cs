/*
 * Wraps one FilterVariable as a selectable list entry, writing selection, colour and custom
 * description straight into the wrapped object. Selection goes through IsSelected, which checks
 * CanBeToggled and then either applies the change and calls the shared OnToggle callback or shows
 * a limit warning. Commands run popups on a background task and hand results back to the UI thread
 * through the dispatcher service, where property setters raise the change notifications that
 * refresh bound views.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using ObvaVex.IoC;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class FilterVariableViewModel : NotificableEntity
    {
        #region Properties

        FilterVariable data;

        public string VarName
        {
            get
            {
                // A non-blank custom description replaces the variable's own name.
                if (!string.IsNullOrWhiteSpace(data.VariableDescriptionCustom))
                    return data.VariableDescriptionCustom;
                return data.VariableName;
            }
        }

        public string VariableDescription => data.VariableDescription;

        public string LogName => data.LogName;

        public string LogMeaningfulName => data.LogMeaningfulName;

        public bool IsVariableDescriptionEdited => !string.IsNullOrWhiteSpace(data.VariableDescriptionCustom);

        static readonly Random random = new Random();

        public string Color
        {
            get
            {
                // A missing colour gets a random one, stored back into data so later reads return
                // the same value. Each channel is NextDouble() times 0xff truncated to a byte, so
                // 0 to 254; 0.5 gives 127.5, truncated to 127, written 7F.
                data.Color = string.IsNullOrWhiteSpace(data.Color) ? $"#{(byte)(random.NextDouble() * 0xff):X2}{(byte)(random.NextDouble() * 0xff):X2}{(byte)(random.NextDouble() * 0xff):X2}" : data.Color;
                return data.Color;
            }
            set
            {
                data.Color = value;
                OnPropertyChanged(nameof(Color));

                // Marks the colour as a user choice; reading the property alone never sets this
                // flag.
                IsColorEdited = true;
            }
        }

        public string VarDesc
        {
            get
            {
                return data.VariableDescriptionCustom;
            }
            set
            {
                data.VariableDescriptionCustom = value;
                // VarName and IsVariableDescriptionEdited depend on the custom description, so
                // they are notified too.
                OnPropertyChanged(nameof(VarDesc));
                OnPropertyChanged(nameof(VarName));
                OnPropertyChanged(nameof(IsVariableDescriptionEdited));
            }
        }

        public bool IsSelected
        {
            get => data.IsSelected;
            set
            {
                if (data.IsSelected != value)
                {
                    // A refused change leaves data unchanged but still raises the notifications
                    // below, so a bound checkbox flips back to the stored value.
                    if (CanBeToggled)
                    {
                        data.IsSelected = value;
                        OnToggle?.Invoke();
                    }
                    else
                    {
                        // The warning runs on a background task, so this setter returns without
                        // waiting for the dialog.
                        Task.Run(() =>
                        {
                            IoC
                                .Instance
                                .Resolve<IDialogService>()
                                .ShowMessage(new DialogMessageSettings(string.Format(ApplicaStrings.MaxPresetLimitExceeded_0, Constants.PRESET_GRAPH_LIMIT), ApplicaStrings.Warning, DialogMessageType.Warning, DialogButton.OK));
                        });
                    }
                
                    OnPropertyChanged(nameof(IsSelected));
                    OnPropertyChanged(nameof(IsNotSelected));
                    OnPropertyChanged(nameof(Color));
                }
            }
        }
        Action OnToggle { get; }

        public bool IsNotSelected => !data.IsSelected;

        bool canBeToggled;
        public bool CanBeToggled
        {
            // A selected variable always counts as toggleable, so it can be deselected even when
            // no more selections are allowed.
            get => canBeToggled || IsSelected;
            set
            {
                SetProperty(ref canBeToggled, value);
                OnPropertyChanged(nameof(CantBeToggled));
            }
        }

        /// <summary>
        /// Built from the field and IsSelected directly, so it stays the negation of CanBeToggled.
        /// </summary>
        public bool CantBeToggled => !canBeToggled && !IsSelected;

        public bool IsVisible
        {
            get => data.IsVisibile;
            set
            {
                if (data.IsVisibile != value)
                {
                    data.IsVisibile = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }

        public bool IsColorEdited { get; set; }
        #endregion Properties

        #region Commands

        ICommand cmdPickColor;
        public ICommand CmdPickColor => cmdPickColor ?? (cmdPickColor = new DelegateCommand<FilterVariableViewModel>(PickColor));

        ICommand cmdSetVariableDescription;
        public ICommand CmdSetVariableDescription => cmdSetVariableDescription ?? (cmdSetVariableDescription = new DelegateCommand<FilterVariableViewModel>(SetVariableDescription));

        private ICommand cmdSelect;
        public ICommand CmdSelect => cmdSelect ?? (cmdSelect = new DelegateCommand<FilterVariableViewModel>(Select));

        #endregion Commands

        #region Constructors

        public FilterVariableViewModel(FilterVariable data, Action onToggle)
        {
            // A null data object is rejected here, so every property can read data without checks.
            this.data = data ?? throw new ArgumentNullException(nameof(data));
            OnToggle = onToggle;
        }

        #endregion Constructors

        #region Methods

        public void PickColor(FilterVariableViewModel item)
        {
            Task.Run(async () =>
            {
                // Only selected variables can have their colour changed; a null picker result
                // leaves the colour unchanged.
                if (!item.IsSelected)
                    return;

                string color = await IoC.Instance.Resolve<IPopupService>().ShowHSLSliders(item.VarName, item.Color, false);
                if (color != null)
                    IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() => Color = color);
            });
        }

        public void SetVariableDescription(FilterVariableViewModel item)
        {
            Task.Run(async () =>
            {
                bool success = false;

                string varDesc = await IoC.Instance.Resolve<IPopupService>().RequestInput(new DialogInputSettings(
                    string.Empty,
                    ApplicaStrings.ChangeDescription,
                    item.VarName,
                    nameValidator => nameValidator.Length > 30 ? ApplicaStrings.NameTooLong : null));

                // A null result leaves the description unchanged and is reported as failure in the
                // analytics below.
                if (varDesc != null)
                {
                    IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() => VarDesc = varDesc);
                    success = true;
                }

                IFirebaseAnalyticsService firebaseAnalyticsService = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
                // Logged whether or not the edit happened, with success as "True" or "False";
                // nothing is sent when the analytics service resolves to null.
                firebaseAnalyticsService?.PutString("pribero_LogsPresetEdit_names", success.ToString());
                firebaseAnalyticsService?.LogEvent("Action_LogsPresetEdit");
            });
        }

        public void Select(FilterVariableViewModel item)
        {
            Task.Run(() =>
            {
                IoC
                    .Instance
                    .Resolve<IDispatcherService>()
                    .ExecuteOnUiThread(() =>
                    {
                        // Goes through the IsSelected setter, so the limit check and OnToggle
                        // apply just as for a checkbox tap.
                        item.IsSelected = !item.IsSelected;
                    });
            });
        }

        #endregion Methods
    }
}
