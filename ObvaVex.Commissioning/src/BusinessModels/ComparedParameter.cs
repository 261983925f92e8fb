using ObvaVex.Components.Entities;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Representa la comparación de un parámetro en dos archivos de configuración
    /// </summary>
    public class ComparedParameter : ConfigurationParameter
    {
        /// <summary>
        /// Parámetro de configuración del archivo de configuración A
        /// </summary>
        public ConfigurationParameter ParameterA { get; private set; }
        /// <summary>
        /// Parámetro de configuración del archivo de configuración B
        /// </summary>
        public ConfigurationParameter ParameterB { get; private set; }
        /// <summary>
        /// Valor del parámetro en archivo de configuracion A
        /// </summary>
        public string ValueA
        {
            get { return ParameterA?.Value; }
            set
            {
                if (ParameterA != null)
                {
                    // Validar valor del parámetro
                    ParameterA.Value = value;
                    SetPropertyError(nameof(ValueA), ParameterA.GetPropertyError(nameof(ParameterA.Value)));
                }
            }
        }
        /// <summary>
        /// Valor del parámetro en archivo de configuracion B
        /// </summary>
        public string ValueB
        {
            get { return ParameterB?.Value; }
            set
            {
                if (ParameterB != null)
                {
                    // Validar valor del parámmetro
                    ParameterB.Value = value;
                    SetPropertyError(nameof(ValueB), ParameterB.GetPropertyError(nameof(ParameterB.Value)));
                }
            }
        }
        /// <summary>
        /// Obtiene si el parámetro A es de sólo lectura y no permite modificaciones
        /// </summary>
        public bool IsReadOnlyA { get; private set; }
        /// <summary>
        /// Obtiene si el parámetro B es de sólo lectura y no permite modificaciones
        /// </summary>
        public bool IsReadOnlyB { get; private set; }
        /// <summary>
        /// Obtiene el estado de comparación del parámetro
        /// </summary>
        public ParameterCompareStatus Status { get; private set; }
        /// <summary>
        /// Crea una instancia de la clase ComparedParameter
        /// </summary>
        /// <param name="parA">Parámetro A</param>
        /// <param name="parB">Parámetro B</param>
        public ComparedParameter(ConfigurationParameter parA, ConfigurationParameter parB) : base(parA ?? parB)
        {
            ParameterA = parA;
            ParameterB = parB;
            // Comparar valores
            if (parA == null && parB == null) Status = ParameterCompareStatus.Match;
            else if (parA == null) Status = ParameterCompareStatus.OnlyB;
            else if (parB == null) Status = ParameterCompareStatus.OnlyA;
            else if (parA.Value == parB.Value) Status = ParameterCompareStatus.Match;
            else Status = ParameterCompareStatus.Unmatch;
        }
        /// <summary>
        /// Crea una instancia de la clase ComparedParameter
        /// </summary>
        /// <param name="parA">Parámetro A</param>
        /// <param name="parB">Parámetro B</param>
        /// <param name="isReadOnlyA">Indica si el parámetro A es de sólo lectura</param>
        /// <param name="isReadOnlyB">Indica si el parámetro B es de sólo lectura</param>
        public ComparedParameter(ConfigurationParameter parA, ConfigurationParameter parB, bool isReadOnlyA = false, bool isReadOnlyB = false) : this(parA, parB)
        {
            IsReadOnlyA = isReadOnlyA;
            IsReadOnlyB = isReadOnlyB;
        }
    }
}
