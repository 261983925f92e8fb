using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Components.Entities;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Commissioning
{
    /// <summary>
    /// Parameter of a workspace: its definition (<see cref="Data"/>), its value on the device (read and written through
    /// its <see cref="Watch"/>), its value in the active configuration, and the validation errors of each value
    /// </summary>
    public class Parameter : ValidationEntity
    {
        #region Variables

        private static readonly Regex digitsRegex = new Regex(@"\d+");

        private readonly Dictionary<string, string> errors = new Dictionary<string, string>();
        private readonly ObservableCollection<ParameterTag> tags = new ObservableCollection<ParameterTag>();
        private IWatch watch;
        private ValueUnion? watchValue;
        private ValueUnion? valueUnion;
        private ValueUnion? savedValue;
        private ValueUnion? configurationValueUnion;
        private bool isModified;
        private bool readOnly;
        private bool isStarred;
        private bool? uiVisibility;
        private string visibility;
        private Parameter visibilityParameter;
        private string description;
        private string multistateValue;
        private ParameterAttributes[] attributes;
        private LegacyParameterAttributes[] legacyAttributes;
        private ParameterLimit min;
        private ParameterLimit max;
        #endregion

        #region Properties

        /// <summary>
        /// Parameter data model (definition)
        /// </summary>
        public ParameterData Data { get; }

        /// <summary>
        /// Parameter name
        /// </summary>
        public virtual string Name => Data.Name;

        /// <summary>
        /// Name used to sort the parameters: the numbers in the name are padded, so that P2 comes before P10
        /// </summary>
        public string OrdinableName => Name == null ? string.Empty : digitsRegex.Replace(Name, match => match.Value.PadLeft(10, '0'));

        /// <summary>
        /// Data kind of the value
        /// </summary>
        public virtual DataKind DataKind => Data.DataKind;

        /// <summary>
        /// Description (in the active language)
        /// </summary>
        public virtual string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        /// <summary>
        /// Default value, as text
        /// </summary>
        public virtual string DefaultValue => Data.DefaultValue;

        /// <summary>
        /// Unit of measure identifier
        /// </summary>
        public virtual string UoM => Data.UoM;

        /// <summary>
        /// Unit of measure symbol shown to the user
        /// </summary>
        public virtual string UoMSymbol => Data.UoMSymbol;

        /// <summary>
        /// ISAI unit of measure code
        /// </summary>
        public virtual int ISAI_UoM => Data.ISAI_UoM;

        /// <summary>
        /// Watch that reads and writes the value on the device (null while not connected)
        /// </summary>
        public virtual IWatch Watch
        {
            get { return watch; }
            set
            {
                IWatch old = watch;
                if (SetProperty(ref watch, value))
                {
                    if (old is object)
                        old.ValueChanged -= OnWatchValueChanged;
                    watchValue = null;
                    if (value is object)
                    {
                        value.ValueChanged += OnWatchValueChanged;
                        // A watch monitored as it is made may have read the value before this parameter followed it.
                        if (value.Values.LastOrDefault() is WatchValue read)
                            OnWatchValueChanged(value, read);
                    }
                }
            }
        }

        /// <summary>
        /// Value on the device
        /// </summary>
        public virtual ValueUnion? ValueUnion
        {
            get { return valueUnion; }
            set
            {
                if (SetProperty(ref valueUnion, value))
                    OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Value on the device, as text. Setting it validates the text (see <see cref="GetPropertyError"/>) and, when
        /// valid, changes <see cref="ValueUnion"/>; <see cref="UpdateWatchValue"/> then writes it to the device
        /// </summary>
        public virtual string Value
        {
            get { return ConvertAndFormatValue(ValueUnion); }
            set
            {
                ValueUnion? parsed = ParseAndConvertValue(nameof(Value), value, true);
                if (PropertyHasError(nameof(Value)))
                    OnPropertyChanged(nameof(Value));
                else
                    ValueUnion = parsed;
            }
        }

        /// <summary>
        /// Value last read back from the device after writing it
        /// </summary>
        public virtual ValueUnion? SavedValue
        {
            get { return savedValue; }
            set { SetProperty(ref savedValue, value); }
        }

        /// <summary>
        /// Value in the active configuration (null when the configuration does not hold the parameter)
        /// </summary>
        public ValueUnion? ConfigurationValueUnion
        {
            get { return configurationValueUnion; }
            set
            {
                if (SetProperty(ref configurationValueUnion, value))
                    OnPropertyChanged(nameof(ConfigurationValue));
            }
        }

        /// <summary>
        /// Value in the active configuration, as text (empty when the configuration does not hold the parameter).
        /// Setting an invalid text keeps the previous value and sets the property error
        /// </summary>
        public virtual string ConfigurationValue
        {
            get { return ConvertAndFormatValue(ConfigurationValueUnion) ?? string.Empty; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SetPropertyError(nameof(ConfigurationValue), null);
                    ConfigurationValueUnion = null;
                    return;
                }
                ValueUnion? parsed = ParseAndConvertValue(nameof(ConfigurationValue), value, true);
                if (PropertyHasError(nameof(ConfigurationValue)))
                    OnPropertyChanged(nameof(ConfigurationValue));
                else
                    ConfigurationValueUnion = parsed;
            }
        }

        /// <summary>
        /// Text of the value in the multistate table of the parameter (the value itself when the parameter has no table)
        /// </summary>
        public virtual string MultistateValue
        {
            get { return multistateValue ?? MultistateText(); }
            set { SetProperty(ref multistateValue, value); }
        }

        private string MultistateText()
        {
            var service = IoC.Instance.Resolve<Services.MultistateService>();
            return service != null && service.HasMultistate(Name) ? service.GetEnumFromValue(Name, Value, DataKind) : Value;
        }

        /// <summary>
        /// Indicates whether the value was modified and not yet saved
        /// </summary>
        public virtual bool IsModified
        {
            get { return isModified; }
            set { SetProperty(ref isModified, value); }
        }

        /// <summary>
        /// Indicates whether the parameter can only be read
        /// </summary>
        public virtual bool ReadOnly
        {
            get { return readOnly; }
            set { SetProperty(ref readOnly, value); }
        }

        /// <summary>
        /// Indicates whether the user marked the parameter as a favourite
        /// </summary>
        public virtual bool IsStarred
        {
            get { return isStarred; }
            set { SetProperty(ref isStarred, value); }
        }

        /// <summary>
        /// Name of the parameter that shows or hides this one
        /// </summary>
        public virtual string Visibility
        {
            get { return visibility; }
            set { SetProperty(ref visibility, value); }
        }

        /// <summary>
        /// Parameter that shows or hides this one
        /// </summary>
        public virtual Parameter VisibilityParameter
        {
            get { return visibilityParameter; }
            set { SetProperty(ref visibilityParameter, value); }
        }

        /// <summary>
        /// Visibility in the user interface decided by the UI profile and the active configuration (null: unknown)
        /// </summary>
        public bool? UIVisibility
        {
            get { return uiVisibility; }
            set { SetProperty(ref uiVisibility, value); }
        }

        /// <summary>
        /// Tags (categories) of the parameter
        /// </summary>
        public virtual ObservableCollection<ParameterTag> Tags => tags;

        /// <summary>
        /// Target attributes
        /// </summary>
        public virtual ParameterAttributes[] Attributes
        {
            get { return attributes; }
            set { SetProperty(ref attributes, value ?? new ParameterAttributes[0]); }
        }

        /// <summary>
        /// Legacy attributes
        /// </summary>
        public virtual LegacyParameterAttributes[] LegacyAttributes
        {
            get { return legacyAttributes; }
            set { SetProperty(ref legacyAttributes, value ?? new LegacyParameterAttributes[0]); }
        }

        /// <summary>
        /// Lower limit of the value (null: none)
        /// </summary>
        public virtual ParameterLimit Min
        {
            get { return min; }
            set { SetProperty(ref min, value); }
        }

        /// <summary>
        /// Upper limit of the value (null: none)
        /// </summary>
        public virtual ParameterLimit Max
        {
            get { return max; }
            set { SetProperty(ref max, value); }
        }

        /// <summary>
        /// Limits as text, "min..max" (null when the parameter has no limit)
        /// </summary>
        public string Limits => Min is null && Max is null ? null : $"{Min?.Value}..{Max?.Value}";

        /// <summary>
        /// First validation error of the parameter (null when there is none)
        /// </summary>
        public string Error
        {
            get
            {
                lock (errors)
                    return errors.Values.FirstOrDefault();
            }
        }

        /// <summary>
        /// Indicates whether any property of the parameter has a validation error
        /// </summary>
        public bool ObjectHasErrors
        {
            get
            {
                lock (errors)
                    return errors.Count != 0;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">Parameter data model</param>
        public Parameter(ParameterData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            readOnly = data.ReadOnly;
            visibility = data.Visibility;
            description = data.Description;
            attributes = data.Attributes ?? new ParameterAttributes[0];
            legacyAttributes = data.LegacyAttributes ?? new LegacyParameterAttributes[0];
            min = ParameterLimit.Parse(data.MinLimit);
            max = ParameterLimit.Parse(data.MaxLimit);
        }
        #endregion

        #region Attributes

        /// <summary>
        /// Indicates whether the parameter has a target attribute
        /// </summary>
        /// <param name="attribute">Attribute</param>
        /// <returns>True if it has it</returns>
        public bool HasAttribute(ParameterAttributes attribute)
        {
            return Attributes?.Contains(attribute) == true;
        }

        /// <summary>
        /// Indicates whether the parameter has a legacy attribute
        /// </summary>
        /// <param name="attribute">Legacy attribute</param>
        /// <returns>True if it has it</returns>
        public bool HasAttribute(LegacyParameterAttributes attribute)
        {
            return LegacyAttributes?.Contains(attribute) == true;
        }

        /// <summary>
        /// Indicates whether the parameter is copied into a cloned configuration (it has <see cref="ParameterAttributes.Cloneable"/>)
        /// </summary>
        public bool Cloneable => HasAttribute(ParameterAttributes.Cloneable);

        /// <summary>
        /// Indicates whether the parameter has the tag (category) named <paramref name="tag"/>
        /// </summary>
        /// <param name="tag">Tag name</param>
        /// <returns>True if it has it</returns>
        public bool HasTag(string tag)
        {
            return Tags.Any(item => item?.Name?.Invoke() == tag);
        }

        /// <summary>
        /// Links the limits given by other parameters to those parameters
        /// </summary>
        /// <param name="getParameter">Returns a parameter by its name</param>
        internal void LinkLimits(Func<string, Parameter> getParameter)
        {
            if (Min?.Name != null)
                Min.Parameter = getParameter(Min.Name);
            if (Max?.Name != null)
                Max.Parameter = getParameter(Max.Name);
        }
        #endregion

        #region Validation errors

        /// <summary>
        /// Sets (or clears, with a null or empty error) the validation error of a property
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <param name="error">Error message</param>
        public void SetPropertyError(string propertyName, string error)
        {
            bool changed;
            lock (errors)
            {
                if (string.IsNullOrEmpty(error))
                    changed = errors.Remove(propertyName);
                else
                {
                    changed = !errors.TryGetValue(propertyName, out string old) || old != error;
                    errors[propertyName] = error;
                }
            }
            if (changed)
            {
                OnPropertyChanged(nameof(Error));
                OnPropertyChanged(nameof(ObjectHasErrors));
            }
        }

        /// <summary>
        /// Validation error of a property
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <returns>Error message (null when the property is valid)</returns>
        public string GetPropertyError(string propertyName)
        {
            lock (errors)
                return errors.TryGetValue(propertyName, out string error) ? error : null;
        }

        /// <summary>
        /// Indicates whether a property has a validation error
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <returns>True if it has an error</returns>
        public bool PropertyHasError(string propertyName)
        {
            return !string.IsNullOrEmpty(GetPropertyError(propertyName));
        }
        #endregion

        #region Value conversion

        /// <summary>
        /// Formats a value of a data kind as text
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="dataKind">Data kind</param>
        /// <returns>Text</returns>
        public static string FormatValue(ValueUnion value, DataKind dataKind)
        {
            return value.ToText(dataKind);
        }

        /// <summary>
        /// Formats a value of the parameter as text
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Text (null for a null value)</returns>
        public string ConvertAndFormatValue(ValueUnion? value)
        {
            return value.HasValue ? FormatValue(value.Value, DataKind) : null;
        }

        /// <summary>
        /// Parses a text as a value of the parameter and validates it (data kind, limits, capacity)
        /// </summary>
        /// <param name="propertyName">Property whose error is set or cleared</param>
        /// <param name="text">Text</param>
        /// <param name="setError">True to set the property error</param>
        /// <returns>Value (null when the text is null or not valid)</returns>
        public ValueUnion? ParseAndConvertValue(string propertyName, string text, bool setError)
        {
            string error = null;
            ValueUnion? result = null;
            if (text != null)
            {
                error = Validate(text, out ValueUnion value);
                if (string.IsNullOrEmpty(error))
                    result = value;
            }
            if (setError)
                SetPropertyError(propertyName, error);
            return result;
        }

        /// <summary>
        /// Parses a text as a value of the parameter and validates it (data kind, limits, capacity)
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="value">Value</param>
        /// <returns>Error message (null when the text is valid)</returns>
        public string ParseAndConvertValue(string text, out ValueUnion value)
        {
            return ParseAndConvertValue(text, false, out value);
        }

        /// <summary>
        /// Parses a text as a value of the parameter and validates it (data kind, limits, capacity)
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="setError">True to set the error of the <see cref="Value"/> property</param>
        /// <param name="value">Value</param>
        /// <returns>Error message (null when the text is valid)</returns>
        public string ParseAndConvertValue(string text, bool setError, out ValueUnion value)
        {
            string error = Validate(text, out value);
            if (setError)
                SetPropertyError(nameof(Value), error);
            return error;
        }

        /// <summary>
        /// Parses and validates a text
        /// </summary>
        private string Validate(string text, out ValueUnion value)
        {
            string error = text.TryParseValue(DataKind, out value);
            if (!string.IsNullOrEmpty(error))
                return error;
            int capacity = Watch?.Capacity ?? int.MaxValue;
            return value.ValidateValue(DataKind, Min?.Value, Max?.Value, capacity);
        }
        #endregion

        #region Device value

        /// <summary>
        /// Reads the value from the device through the watch; a value read updates <see cref="ValueUnion"/>
        /// </summary>
        /// <param name="value">Value read</param>
        /// <returns>True if the value was read</returns>
        public virtual bool ReadWatchValue(out ValueUnion? value)
        {
            value = null;
            IWatch current = Watch;
            if (current is null || !current.Read(out value))
                return false;
            watchValue = value;
            SetPropertyError(nameof(Value), null);
            ValueUnion = value;
            return true;
        }

        /// <summary>
        /// Writes <see cref="ValueUnion"/> to the device through the watch, when it is valid and differs from the value
        /// last read; a failed write sets the error of <see cref="Value"/>
        /// </summary>
        /// <returns>True if the device holds the value</returns>
        public virtual bool UpdateWatchValue()
        {
            IWatch current = Watch;
            ValueUnion? value = ValueUnion;
            if (current is null || !value.HasValue || PropertyHasError(nameof(Value)))
                return false;
            if (watchValue.HasValue && watchValue.Value.Equals(value.Value))
                return true;
            if (!current.Write(value.Value))
            {
                SetPropertyError(nameof(Value), string.Format(CommissioningStrings.UnableToSetParameter_0, Name));
                return false;
            }
            watchValue = value;
            return true;
        }

        /// <summary>
        /// Method executed when the watch reads a new value from the device
        /// </summary>
        private void OnWatchValueChanged(object sender, WatchValue e)
        {
            if (!ReferenceEquals(sender, watch))
                return;
            watchValue = e.Value;
            ValueUnion = e.Value;
        }
        #endregion

        /// <summary>
        /// Parameter name
        /// </summary>
        /// <returns>Name</returns>
        public override string ToString()
        {
            return Name;
        }
    }
}
