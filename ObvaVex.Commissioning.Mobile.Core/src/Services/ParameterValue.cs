namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// A parameter value read from an ISAI project file: its text and the type it is written in. Stored where a
    /// parameter keeps its value as text (<see cref="ObvaVex.Targeting.ParameterInfo.DefaultValue"/>), it gives <see cref="Value"/>.
    /// </summary>
    public class ParameterValue
    {
        /// <summary>The value, as text.</summary>
        public string Value { get; set; }

        /// <summary>The type name of the value.</summary>
        public string Type { get; set; }

        /// <summary>The text of <paramref name="value"/>.</summary>
        public static implicit operator string(ParameterValue value) => value?.Value;

        /// <inheritdoc/>
        public override string ToString() => Value;
    }
}
