using System.Collections.ObjectModel;
using System.ComponentModel;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Parameter linked to a workspace parameter: it shares the definition, the device watch, the description and the
    /// limits of the linked parameter, and keeps its own value, attributes and validation errors. The property changes
    /// of the linked parameter are raised again by this one
    /// </summary>
    public class LinkedParameter : Parameter
    {
        private ParameterAttributes[] attributes;
        private LegacyParameterAttributes[] legacyAttributes;

        /// <summary>
        /// Linked parameter
        /// </summary>
        public Parameter Parameter { get; }

        #region Properties override

        /// <summary>
        /// Parameter name
        /// </summary>
        public override string Name => Parameter.Name;

        /// <summary>
        /// Data kind of the value
        /// </summary>
        public override DataKind DataKind => Parameter.DataKind;

        /// <summary>
        /// Description of the linked parameter
        /// </summary>
        public override string Description
        {
            get => Parameter.Description;
            set => Parameter.Description = value;
        }

        /// <summary>
        /// Default value of the linked parameter
        /// </summary>
        public override string DefaultValue => Parameter.DefaultValue;

        /// <summary>
        /// Unit of measure of the linked parameter
        /// </summary>
        public override string UoM => Parameter.UoM;

        /// <summary>
        /// Unit of measure symbol of the linked parameter
        /// </summary>
        public override string UoMSymbol => Parameter.UoMSymbol;

        /// <summary>
        /// ISAI unit of measure code of the linked parameter
        /// </summary>
        public override int ISAI_UoM => Parameter.ISAI_UoM;

        /// <summary>
        /// Watch of the linked parameter
        /// </summary>
        public override IWatch Watch
        {
            get => Parameter.Watch;
            set => Parameter.Watch = value;
        }

        /// <summary>
        /// Read only state of the linked parameter
        /// </summary>
        public override bool ReadOnly
        {
            get => Parameter.ReadOnly;
            set => Parameter.ReadOnly = value;
        }

        /// <summary>
        /// Favourite mark of the linked parameter
        /// </summary>
        public override bool IsStarred
        {
            get => Parameter.IsStarred;
            set => Parameter.IsStarred = value;
        }

        /// <summary>
        /// Tags of the linked parameter
        /// </summary>
        public override ObservableCollection<ParameterTag> Tags => Parameter.Tags;

        /// <summary>
        /// Own target attributes, or those of the linked parameter while none are set
        /// </summary>
        public override ParameterAttributes[] Attributes
        {
            get => attributes ?? Parameter.Attributes;
            set => SetProperty(ref attributes, value);
        }

        /// <summary>
        /// Own legacy attributes, or those of the linked parameter while none are set
        /// </summary>
        public override LegacyParameterAttributes[] LegacyAttributes
        {
            get => legacyAttributes ?? Parameter.LegacyAttributes;
            set => SetProperty(ref legacyAttributes, value);
        }

        /// <summary>
        /// Lower limit of the linked parameter
        /// </summary>
        public override ParameterLimit Min
        {
            get => Parameter.Min;
            set => Parameter.Min = value;
        }

        /// <summary>
        /// Upper limit of the linked parameter
        /// </summary>
        public override ParameterLimit Max
        {
            get => Parameter.Max;
            set => Parameter.Max = value;
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parameter">Linked parameter</param>
        public LinkedParameter(Parameter parameter) : base(parameter.Data)
        {
            Parameter = parameter;
            Parameter.PropertyChanged += OnLinkedParameterPropertyChanged;
        }

        /// <summary>
        /// Reads the value from the device through the linked parameter
        /// </summary>
        /// <param name="value">Value read</param>
        /// <returns>True if the value was read</returns>
        public override bool ReadWatchValue(out ValueUnion? value)
        {
            return Parameter.ReadWatchValue(out value);
        }

        /// <summary>
        /// Writes the value of the linked parameter to the device
        /// </summary>
        /// <returns>True if the device holds the value</returns>
        public override bool UpdateWatchValue()
        {
            return Parameter.UpdateWatchValue();
        }

        /// <summary>
        /// Raises again the property changes of the linked parameter
        /// </summary>
        private void OnLinkedParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Stops following the linked parameter
        /// </summary>
        protected override void OnDispose()
        {
            Parameter.PropertyChanged -= OnLinkedParameterPropertyChanged;
            base.OnDispose();
        }
    }
}
