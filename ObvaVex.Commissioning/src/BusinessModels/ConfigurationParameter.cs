using System;
using System.ComponentModel;
using ObvaVex.Components.Entities;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Representa un parámetro de un archivo de configuración
    /// </summary>
    public class ConfigurationParameter : LinkedParameter
    {
        /// <summary>
        /// Obtiene o establece el valor guardado del parámetro en el dispositivo
        /// </summary>
        public override ValueUnion? SavedValue
        {
            get { return this.Parameter.SavedValue; }
            set { this.Parameter.SavedValue = value; }
        }
        /// <summary>
        /// Obtiene o establece el valor del parámetro en el archivo de configuración
        /// </summary>
        public override string Value
        {
            get { return ConvertAndFormatValue(ValueUnion); }
            set { ValueUnion = ParseAndConvertValue(nameof(ConfigurationParameter.Value), value, true); }
        }

        /// <summary>
        /// Crea una instancia de la clase ConfigurationParameter
        /// </summary>
        /// <param name="parameter">Parámetro</param>
        public ConfigurationParameter(Parameter parameter) : base(parameter)
        {
            this.Parameter.PropertyChanged += OnParameterPropertyChanged;
        }
        /// <summary>
        /// Atiende a los cambios de propiedad en la definición del parámetro y lanza los cambios correspondientes en los campos del archivo de configuración
        /// </summary>
        private void OnParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Lanzar evento foward
            this.OnPropertyChanged(e.PropertyName);
            // Sincronización de valores
            if (e.PropertyName == nameof(ConfigurationParameter.SavedValue))
                IsModified = !this.ValueUnion.Equals(this.SavedValue);
        }
    }
}
