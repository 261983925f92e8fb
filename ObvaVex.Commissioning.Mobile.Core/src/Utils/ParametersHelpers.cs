using System;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    /// <summary>
    /// Helper methods to work with parameters.
    /// </summary>
    public static class ParametersHelpers
    {
        /// <summary>
        /// Validates the inserted parameter value of a variable
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="parameterValue"></param>
        /// <param name="conversionZoneUomApplied">Specifies if the uom conversion has been applied to the new value.</param>
        /// <param name="validationError"></param>
        /// <returns></returns>
        public static bool IsValidValueForVariable(Parameter parameter, string parameterValue, bool conversionZoneUomApplied, out string validationError)
        {
            // Check for empty/null value
            if ((parameterValue == null || !parameter.DataKind.MatchWith(DataKind.STRING | DataKind.WSTRING)) && string.IsNullOrEmpty(parameterValue))
            {
                validationError = ApplicaStrings.EmptyValueIsInvalid;
                return false;
            }

            validationError = null;

            // check proper formatting
            if (!string.IsNullOrWhiteSpace(parameterValue.TryParseValue(parameter.DataKind, out var newValueToValidate)))
            {
                validationError = ApplicaStrings.InsertedValueIsNotValid;
            }

            // Validate
            var error = newValueToValidate.ValidateValue(parameter.DataKind, parameter.Min?.Value, parameter.Max?.Value, parameter.Watch?.Capacity ?? int.MaxValue);

            // Normalize validation error message
            validationError = !string.IsNullOrWhiteSpace(validationError) ? validationError : error;
            return string.IsNullOrWhiteSpace(validationError);
        }

    }
}
