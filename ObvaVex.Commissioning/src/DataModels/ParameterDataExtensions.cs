namespace ObvaVex.Commissioning.DataModels {
    using System.Linq;
    using ObvaVex.Targeting;

    /// <summary>
    /// Conversions of workspace parameter data back to the parameter info that targets and watches read.
    /// </summary>
    public static class ParameterDataExtensions {

        /// <summary>
        /// Converts parameter data to a parameter info: the inverse of the conversion that builds workspace data from a
        /// commissioning info (the attributes become one bit mask, the limits the info's Min/Max).
        /// </summary>
        /// <param name="data">The parameter data.</param>
        /// <returns>The parameter info, or null when <paramref name="data"/> is null.</returns>
        public static ParameterInfo ConvertParameter(this ParameterData data) {
            if (data == null)
                return null;

            ParameterAttributes[] attributes = data.Attributes ?? new ParameterAttributes[0];
            ulong mask = attributes.Aggregate(0UL, (bits, attribute) => bits | (ulong)attribute);

            return new ParameterInfo() {
                Name = data.Name,
                Description = data.Description,
                DataKind = data.DataKind,
                TagsString = data.TagsString,
                Attributes = mask,
                Alarm = attributes.Contains(ParameterAttributes.Alarm),
                ReadOnly = data.ReadOnly,
                DefaultValue = data.DefaultValue,
                Min = data.MinLimit,
                Max = data.MaxLimit,
                UoM = data.UoM,
                UomSymbol = data.UoMSymbol,
                ISAI_UoM = data.ISAI_UoM,
            };
        }
    }
}
