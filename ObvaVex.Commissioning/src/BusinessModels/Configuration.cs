using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Configuration business model: a named set of parameter values to apply to a device
    /// </summary>
    public class Configuration : ParametersManager<ConfigurationParameter>
    {
        private string name;
        private ConfigurationType type;
        private ApplicationInfo info;
        private readonly Dictionary<string, string> loadedValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Configuration name
        /// </summary>
        public string Name
        {
            get { return name; }
            set { SetPropertyModified(ref name, value); }
        }

        /// <summary>
        /// Configuration type
        /// </summary>
        public ConfigurationType Type
        {
            get { return type; }
            set { SetPropertyModified(ref type, value); }
        }

        /// <summary>
        /// Application the values belong to (a clone needs it: application, firmware and bootloader versions)
        /// </summary>
        public ApplicationInfo Info
        {
            get { return info; }
            set { SetPropertyModified(ref info, value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configurationData">Configuration data model</param>
        /// <param name="workspace">Workspace whose parameters the values are linked to (null: parameters built from the data)</param>
        public Configuration(ConfigurationData configurationData, Workspace workspace)
        {
            Name = configurationData.Name;
            Type = configurationData.Type;
            Info = configurationData.Info;

            foreach (ParameterData item in configurationData.Parameters ?? Enumerable.Empty<ParameterData>())
            {
                Parameter basicParameter = workspace?.GetParameter(item.Name);
                if (basicParameter == null)
                    basicParameter = new Parameter(item);
                ConfigurationParameter parameter = new ConfigurationParameter(basicParameter);
                parameter.Value = item.Value;
                if (item.Name != null)
                    loadedValues[item.Name] = item.Value;
                AddParameter(parameter);
            }
        }

        /// <summary>
        /// Save the configuration model (a value that was loaded but is not valid for its parameter is saved as it was read)
        /// </summary>
        /// <returns>Configuration data model</returns>
        public ConfigurationData Save()
        {
            List<ParameterData> parameters = new List<ParameterData>();
            foreach (ConfigurationParameter item in Parameters)
                parameters.Add(new ParameterData()
                {
                    Name = item.Name,
                    Value = item.Value ?? (item.ValueUnion == null && loadedValues.TryGetValue(item.Name, out string text) ? text : null),
                });
            return new ConfigurationData(Name)
            {
                Type = Type,
                Info = Info,
                Parameters = parameters.ToArray()
            };
        }
    }
}
