/*
 * Presents a shared Parameter inside a profile. Configuration value, value, saved value, modified
 * state and multistate text are forwarded to the wrapped Parameter, so editing them through a
 * profile changes that Parameter. ReadOnly and Visibility are kept on the wrapper and differ per
 * profile.
 */
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Profile parameter
    /// </summary>
    public class ProfileParameter : LinkedParameter
    {
        private bool readOnly;
        private string visibility;

        #region Properties override
        public override string ConfigurationValue
        {
            get => Parameter.ConfigurationValue;
            // After forwarding, the wrapped parameter's validation error for this property is
            // copied here, so anything bound to the wrapper sees the same error.
            set { Parameter.ConfigurationValue = value; SetPropertyError(nameof(ConfigurationValue), Parameter.GetPropertyError(nameof(ConfigurationValue))); }
        }

        public override bool IsModified { get => Parameter.IsModified; set => Parameter.IsModified = value; }

        public override bool ReadOnly
        {
            // The profile can only add restriction. If the base is read-only, setting false here
            // still leaves ReadOnly true.
            get { return base.ReadOnly || readOnly; }
            set { SetProperty(ref readOnly, value); }
        }

        public override string Value
        {
            get { return Parameter.Value; }
            set { Parameter.Value = value; SetPropertyError(nameof(Value), Parameter.GetPropertyError(nameof(Value))); }
        }

        public override ValueUnion? ValueUnion { get => Parameter.ValueUnion; set => Parameter.ValueUnion = value; }
        public override ValueUnion? SavedValue { get => Parameter.SavedValue; set => Parameter.SavedValue = value; }

        /// <summary>
        /// Visibility is held on the wrapper and is not forwarded to the wrapped parameter.
        /// </summary>
        public override string Visibility
        {
            get { return visibility; }
            set { SetProperty(ref visibility, value); }
        }

        public override string MultistateValue => Parameter.MultistateValue;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parameter">Basic parameter</param>
        public ProfileParameter(Parameter parameter) : base(parameter) { }
    }
}
