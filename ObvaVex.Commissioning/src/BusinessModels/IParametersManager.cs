using System;
using System.Collections.Generic;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// A collection of parameters
    /// </summary>
    public interface IParametersManager
    {
        /// <summary>
        /// Parameters
        /// </summary>
        IEnumerable<Parameter> Parameters { get; }

        /// <summary>
        /// Event triggered when the parameter collection changed
        /// </summary>
        event EventHandler ParametersChanged;
    }
}
