using System;
using System.Globalization;

namespace ObvaVex.Commissioning
{
    /// <summary>
    /// A limit (minimum or maximum) of a parameter: a constant, or another parameter whose value gives it
    /// </summary>
    public class ParameterLimit
    {
        private readonly double? constant;

        /// <summary>
        /// Name of the parameter that gives the limit (null for a constant)
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Parameter that gives the limit, once linked (null for a constant or an unknown parameter)
        /// </summary>
        public Parameter Parameter { get; internal set; }

        /// <summary>
        /// Current value of the limit: the constant, or the value of the linked parameter (its configuration value when
        /// it has one, else its device value); null when unknown
        /// </summary>
        public double? Value
        {
            get
            {
                if (Name == null)
                    return constant;
                ValueUnion? value = Parameter?.ConfigurationValueUnion ?? Parameter?.ValueUnion;
                return value?.LREAL;
            }
        }

        /// <summary>
        /// Constructor of a constant limit
        /// </summary>
        /// <param name="value">Limit value</param>
        public ParameterLimit(double value)
        {
            constant = value;
        }

        /// <summary>
        /// Constructor of a limit given by another parameter
        /// </summary>
        /// <param name="name">Name of the parameter</param>
        public ParameterLimit(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        /// <summary>
        /// Reads a limit from the text of a parameter definition: a number is a constant, any other text names a parameter
        /// </summary>
        /// <param name="text">Limit text</param>
        /// <returns>Limit (null for an empty text)</returns>
        public static ParameterLimit Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                return new ParameterLimit(value);
            return new ParameterLimit(text.Trim());
        }

        /// <summary>
        /// Current value of the limit
        /// </summary>
        /// <param name="limit">Limit</param>
        public static implicit operator double?(ParameterLimit limit)
        {
            return limit?.Value;
        }

        /// <summary>
        /// Text of the limit: the name of its parameter or its constant
        /// </summary>
        /// <returns>Text</returns>
        public override string ToString()
        {
            return Name ?? constant?.ToString(CultureInfo.InvariantCulture);
        }
    }
}
