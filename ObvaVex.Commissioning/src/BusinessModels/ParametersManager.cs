using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Components.Entities;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Generic class which abstract the management of a collection of parameters
    /// </summary>
    /// <typeparam name="TParameter">Parameter type</typeparam>
    public class ParametersManager<TParameter> : NotificableEntity, IParametersManager
        where TParameter : Parameter
    {
        /// <summary>
        /// Parameters
        /// </summary>
        public IEnumerable<TParameter> Parameters
        {
            get { return parameters.Values.OrderBy(item => item.OrdinableName); }
        }
        private readonly Dictionary<string, TParameter> parameters = new Dictionary<string, TParameter>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Parameter manager constructor
        /// </summary>
        public ParametersManager() { }

        #region Events

        /// <summary>
        /// Event triggered when the parameter collection changed
        /// </summary>
        public event EventHandler ParametersChanged;

        /// <summary>
        /// Event triggered when the parameter collection changed
        /// </summary>
        void OnParametersChanged()
        {
            OnModified();
            ParametersChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Parameters management

        /// <summary>
        /// Parameters
        /// </summary>
        IEnumerable<Parameter> IParametersManager.Parameters { get { return parameters.Values; } }

        /// <summary>
        /// Get a parameter by its name
        /// </summary>
        /// <param name="name">Name of the parameter</param>
        /// <returns>Parameter instance (null if not found)</returns>
        public TParameter GetParameter(string name)
        {
            TParameter parameter = default(TParameter);
            if (!string.IsNullOrEmpty(name))
                parameters.TryGetValue(name, out parameter);
            return parameter;
        }

        /// <summary>
        /// Try to get a parameter by its name
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="parameter">Parameter object</param>
        /// <returns></returns>
        public bool TryGetParameter(string name, out TParameter parameter)
        {
            return parameters.TryGetValue(name, out parameter);
        }

        /// <summary>
        /// Search the first parameter with the specified attribute (target parameter attribute)
        /// </summary>
        /// <param name="attribute">Parameter attribute</param>
        /// <returns>First parameter with the provided attribute</returns>
        public TParameter GetParameterWithAttribute(ParameterAttributes attribute)
        {
            return parameters.Values.FirstOrDefault(item => item.HasAttribute(attribute));
        }

        /// <summary>
        /// Search the parameters with the specified attribute (target parameter attribute)
        /// </summary>
        /// <param name="attribute">Parameter attribute</param>
        /// <returns>Parameters with the provided attribute</returns>
        public TParameter[] GetParametersWithAttribute(ParameterAttributes attribute)
        {
            return parameters.Values.Where(item => item.HasAttribute(attribute)).ToArray();
        }

        /// <summary>
        /// Search the first parameter with the specified attribute (legacy parameter attribute)
        /// </summary>
        /// <param name="attribute">Legacy parameter attribute</param>
        /// <returns>First parameter with the provided attribute</returns>
        public TParameter GetParameterWithAttribute(LegacyParameterAttributes attribute)
        {
            return parameters.Values.FirstOrDefault(item => item.HasAttribute(attribute));
        }

        /// <summary>
        /// Search the parameters by the type
        /// </summary>
        /// <param name="datakind">Datakind of the parameter</param>
        /// <returns>Parameters matching the provided data type</returns>
        public List<TParameter> GetParametersByDataKind(DataKind datakind)
        {
            return parameters.Values.Where(item => item.DataKind.MatchWith(datakind)).ToList();
        }

        /// <summary>
        /// Add a new parameter
        /// </summary>
        /// <param name="parameter">New parameter</param>
        /// <returns></returns>
        public virtual bool AddParameter(TParameter parameter)
        {
            if (!parameters.ContainsKey(parameter.Name))
            {
                parameters.Add(parameter.Name, parameter);
                OnParametersChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clear all parameters
        /// </summary>
        public virtual void ClearParameters()
        {
            parameters.Clear();
            OnParametersChanged();
        }

        /// <summary>
        /// Method called when a managed parameter is modified
        /// </summary>
        /// <param name="parameter">Parameter that was modified</param>
        public virtual void OnParameterModified(Parameter parameter)
        {
            OnModified();
        }

        /// <summary>
        /// Remove an existing parameter by its name.
        /// If the parameter does not exists nothing happens
        /// </summary>
        /// <param name="name">Parameter name to remove</param>
        /// <returns></returns>
        public virtual bool RemoveParameter(string name)
        {
            if (parameters.ContainsKey(name))
            {
                parameters.Remove(name);
                OnParametersChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Method executed when the parameters changed
        /// </summary>
        private void OnParametersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnModified();
        }
        #endregion
    }
}
