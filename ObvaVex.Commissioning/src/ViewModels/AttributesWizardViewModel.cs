/*
 * Edits which workspace parameters carry each parameter attribute. At construction, Initialize
 * reads the workspace once. It builds plain name lists for the pickers and checkable lists in
 * which each entry starts checked if its parameter already has the attribute. Single-role
 * attributes such as DateSet each become one chosen parameter name. Finish reads the checks and
 * chosen names back and writes each attribute to the workspace through UpdateParametersAttribute,
 * so the workspace changes only when Finish runs.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace ObvaVex.Commissioning.ViewModels
{
    public class AttributesWizardViewModel : BaseDialogViewModel
    {
        #region Fields

        /// <summary>
        /// Both the source that Initialize reads and the target that Finish writes.
        /// </summary>
        private Workspace workspace;

        #endregion

        #region Properties

        /// <summary>
        /// Name of the one parameter with AlarmMasterReset, or null when none has it. Finish sends
        /// it back as a one-element array; the other single-role strings work the same way.
        /// </summary>
        public string AlarmMasterReset
        {
            get { return alarmMasterReset; }
            set { SetProperty(ref alarmMasterReset, value); }
        }
        private string alarmMasterReset;

        /// <summary>
        /// Names of the BOOL parameters, offered as plain choices; Finish does not read this list.
        /// </summary>
        public IEnumerable<string> BoolParameters
        {
            get { return boolParameters; }
        }
        private ObservableCollection<string> boolParameters;

        public string DateSet
        {
            get { return dateSet; }
            set { SetProperty(ref dateSet, value); }
        }
        private string dateSet;

        /// <summary>
        /// All parameters, checked where they already have Cloneable. Initialize copies each
        /// entry's ReadOnly from its parameter.
        /// </summary>
        public IEnumerable<SelectableItemViewModel> CloneableParameters
        {
            get { return cloneableParameters; }
        }
        private ObservableCollection<SelectableItemViewModel> cloneableParameters;

        /// <summary>
        /// Only parameters with the Input attribute are listed, checked where they are already
        /// Configurable.
        /// </summary>
        public IEnumerable<SelectableItemViewModel> ConfigurableParameters
        {
            get { return configurableParameters; }
        }
        private ObservableCollection<SelectableItemViewModel> configurableParameters;

        public IEnumerable<string> DateTimeParameters
        {
            get { return dateTimeParameters; }
        }
        private ObservableCollection<string> dateTimeParameters;

        public string DateTimeZone
        {
            get { return dateTimeZone; }
            set { SetProperty(ref dateTimeZone, value); }
        }
        private string dateTimeZone;

        public string DateTrigger
        {
            get { return dateTrigger; }
            set { SetProperty(ref dateTrigger, value); }
        }
        private string dateTrigger;

        public bool? IsFinishButtonEnabled
        {
            get { return isFinishButtonEnabled; }
            set { SetProperty(ref isFinishButtonEnabled, value); }
        }
        private bool? isFinishButtonEnabled;

        /// <summary>
        /// Filled from LegacyParameterAttributes.UnitOfMeasure rather than from
        /// ParameterAttributes. Finish writes no attribute from it, and the same holds for
        /// LegacyDateTimeGet.
        /// </summary>
        public string LegacyUoM
        {
            get { return legacyUoM; }
            set { SetProperty(ref legacyUoM, value); }
        }
        private string legacyUoM;

        public string LegacyDateTimeGet
        {
            get { return legacyDateTimeGet; }
            set { SetProperty(ref legacyDateTimeGet, value); }
        }
        private string legacyDateTimeGet;

        public string LogAlarmReset
        {
            get { return logAlarmReset; }
            set { SetProperty(ref logAlarmReset, value); }
        }
        private string logAlarmReset;

        /// <summary>
        /// All parameter names, exposed as the collection itself rather than through IEnumerable
        /// like the other lists.
        /// </summary>
        public ObservableCollection<string> Parameters
        {
            get { return parameters; }
        }
        private ObservableCollection<string> parameters;

        /// <summary>
        /// Only UINT parameters, checked where they already have PasswordUser.
        /// </summary>
        public IEnumerable<SelectableItemViewModel> PasswordParameters
        {
            get { return passwordParameters; }
        }
        private ObservableCollection<SelectableItemViewModel> passwordParameters;

        public IEnumerable<string> StringParameters
        {
            get { return stringParameters; }
        }
        private ObservableCollection<string> stringParameters;

        /// <summary>
        /// All parameters, checked where they already carry SystemVariable.
        /// </summary>
        public IEnumerable<SelectableItemViewModel> SystemParameters
        {
            get { return systemParameters; }
        }
        private ObservableCollection<SelectableItemViewModel> systemParameters;

        /// <summary>
        /// Only BOOL parameters, checked where they are already Visible.
        /// </summary>
        public IEnumerable<SelectableItemViewModel> VisibilityParameters
        {
            get { return visibilityParameters; }
        }
        private ObservableCollection<SelectableItemViewModel> visibilityParameters;

        /// <summary>
        /// Command to finish dialog.
        /// </summary>
        public ICommand CmdFinish
        {
            get { return cmdFinish ?? (cmdFinish = new DelegateCommand(Finish)); }
        }
        private ICommand cmdFinish;

        #endregion

        /// <summary>
        /// Builds every list immediately, so a null workspace throws here.
        /// </summary>
        public AttributesWizardViewModel(Workspace workspace)
        {
            this.workspace = workspace;

            Initialize();
        }

        #region Private Methods

        /// <summary>
        /// The list fields are assigned directly instead of through SetProperty. This works because
        /// Initialize runs from the constructor, before a view can bind to them.
        /// </summary>
        private void Initialize()
        {
            this.parameters = GetItemCollection(workspace.Parameters);
            this.boolParameters = GetItemCollection(workspace.GetParametersByDataKind(ObvaVex.Targeting.DataKind.BOOL));  
            this.cloneableParameters = GetSelectableItemCollection(workspace.Parameters, ParameterAttributes.Cloneable);
            foreach(SelectableItemViewModel item in cloneableParameters)
            {
                // An entry's Text is the parameter's Name, taken from GetSelectableItemCollection,
                // so the parameter is found again by name to copy its ReadOnly flag.
                Parameter parameter = workspace.GetParameter(item.Text);
                item.ReadOnly = parameter.ReadOnly;
                
            }
            // Non-input parameters are filtered out before the list is built, so this dialog can
            // never mark them Configurable.
            this.configurableParameters = GetSelectableItemCollection(workspace.Parameters.Where(item => item.HasAttribute(ParameterAttributes.Input)), ParameterAttributes.Configurable);
            foreach (SelectableItemViewModel item in configurableParameters)
            {
                Parameter parameter = workspace.GetParameter(item.Text);
                item.ReadOnly = parameter.ReadOnly;
            }
            this.dateTimeParameters = GetItemCollection(workspace.GetParametersByDataKind(ObvaVex.Targeting.DataKind.TIME));
            this.passwordParameters = GetSelectableItemCollection(workspace.GetParametersByDataKind(ObvaVex.Targeting.DataKind.UINT), ParameterAttributes.PasswordUser);
            this.stringParameters = GetItemCollection(workspace.GetParametersByDataKind(ObvaVex.Targeting.DataKind.STRING));
            this.systemParameters = GetSelectableItemCollection(workspace.Parameters, ParameterAttributes.SystemVariable);
            this.visibilityParameters = GetSelectableItemCollection(workspace.GetParametersByDataKind(ObvaVex.Targeting.DataKind.BOOL), ParameterAttributes.Visible);

            // Each single-role attribute maps to the name of the parameter that
            // GetParameterWithAttribute returns, or to null when it returns null.
            this.DateSet = workspace.GetParameterWithAttribute(ParameterAttributes.DateSet)?.Name;
            this.DateTrigger = workspace.GetParameterWithAttribute(ParameterAttributes.DateTrigger)?.Name;
            this.DateTimeZone = workspace.GetParameterWithAttribute(ParameterAttributes.DateTimeZone)?.Name;
            this.AlarmMasterReset = workspace.GetParameterWithAttribute(ParameterAttributes.AlarmMasterReset)?.Name;
            this.LogAlarmReset = workspace.GetParameterWithAttribute(ParameterAttributes.LogAlarmReset)?.Name;
            this.LegacyUoM = workspace.GetParameterWithAttribute(LegacyParameterAttributes.UnitOfMeasure)?.Name;
            this.LegacyDateTimeGet = workspace.GetParameterWithAttribute(ParameterAttributes.DateTimeGet)?.Name;
        }

        /// <summary>
        /// Each multi-choice attribute is written as the full set of checked names, so an empty
        /// array goes out when nothing is checked. For example, checking A and C under cloneable
        /// sends {A, C} for Cloneable. Single-role attributes go out as one-element arrays holding
        /// the chosen name, which may be null.
        /// </summary>
        private void Finish()
        {
            string[] cloneableParametersNames = cloneableParameters.
                Where(item => item.Selected).Select(item => item.Text).ToArray();
            string[] configurableParametersNames = configurableParameters.
                Where(item => item.Selected).Select(item => item.Text).ToArray();
            string[] passwordParameterNames = passwordParameters.
                Where(item => item.Selected).Select(item => item.Text).ToArray();
            string[] systemParameterNames = systemParameters.
                Where(item => item.Selected).Select(item => item.Text).ToArray();
            string[] visibilityParameterNames = visibilityParameters.
                Where(item => item.Selected).Select(item => item.Text).ToArray();

            workspace.UpdateParametersAttribute(ParameterAttributes.Cloneable, cloneableParametersNames);
            workspace.UpdateParametersAttribute(ParameterAttributes.Configurable, configurableParametersNames);
            workspace.UpdateParametersAttribute(ParameterAttributes.PasswordUser, passwordParameterNames);
            workspace.UpdateParametersAttribute(ParameterAttributes.SystemVariable, systemParameterNames);
            workspace.UpdateParametersAttribute(ParameterAttributes.Visible, visibilityParameterNames);
            workspace.UpdateParametersAttribute(ParameterAttributes.DateSet, new string[] { this.dateSet });
            workspace.UpdateParametersAttribute(ParameterAttributes.DateTrigger, new string[] { this.dateTrigger });
            workspace.UpdateParametersAttribute(ParameterAttributes.DateTimeZone, new string[] { this.dateTimeZone });
            workspace.UpdateParametersAttribute(ParameterAttributes.AlarmMasterReset, new string[] { this.alarmMasterReset });
            workspace.UpdateParametersAttribute(ParameterAttributes.LogAlarmReset, new string[] { this.logAlarmReset });
        }

        /// <summary>
        /// Keeps the order of the input sequence. Each entry's initial check reflects the attribute
        /// when the list is built, not later workspace changes.
        /// </summary>
        private ObservableCollection<SelectableItemViewModel> GetSelectableItemCollection(IEnumerable<Parameter> parameters, ParameterAttributes attribute)
        {
            ObservableCollection<SelectableItemViewModel> collection = new ObservableCollection<SelectableItemViewModel>(parameters.
                Select(item => new SelectableItemViewModel(item.Name, item.HasAttribute(attribute), false)));
            return collection;
        }

        /// <summary>
        /// Names only, in input order; the list does not follow later changes to the workspace.
        /// </summary>
        private ObservableCollection<string> GetItemCollection(IEnumerable<Parameter> parameters)
        {
            ObservableCollection<string> collection = new ObservableCollection<string>(parameters.
                Select(item => item.Name));
            return collection;
        }

        #endregion
    }
}
