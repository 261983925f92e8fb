using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Components.Resources;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning
{
    /// <summary>
    /// Workspace: the parameters of the application of a device
    /// </summary>
    public class Workspace : ParametersManager<Parameter>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Workspace()
        {
            Modified += (s, e) => IsModified = true;
        }

        /// <summary>
        /// Workspace name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Information on the application the workspace belongs to (null when the data had none)
        /// </summary>
        public ApplicationInfo Info { get; private set; }

        /// <summary>
        /// True between <see cref="Load"/> and <see cref="Unload"/>
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// True when something changed since the workspace was loaded
        /// </summary>
        public bool IsModified { get; private set; }

        /// <summary>
        /// Languages of the workspace (the default language has an empty name)
        /// </summary>
        public List<Language> Languages { get; } = new List<Language>();

        /// <summary>
        /// Profiles of the workspace
        /// </summary>
        public List<Profile> Profiles { get; } = new List<Profile>();

        /// <summary>
        /// Configurations of the workspace
        /// </summary>
        public List<Configuration> Configurations { get; } = new List<Configuration>();

        /// <summary>
        /// Names of the alarm groups
        /// </summary>
        public List<string> Alarms { get; } = new List<string>();

        /// <summary>
        /// Active alarms: parameter name and alarm code
        /// </summary>
        public List<AlarmActiveData> AlarmsActive { get; } = new List<AlarmActiveData>();

        /// <summary>
        /// Commissioning layouts (where each parameter lives in the device memory)
        /// </summary>
        public List<CommissioningLayoutInfo> Layouts { get; } = new List<CommissioningLayoutInfo>();

        /// <summary>
        /// Replaces the parameters with those of <paramref name="workspaceData"/>
        /// </summary>
        /// <param name="workspaceData">Data of the application</param>
        /// <returns><see cref="Errs.Ok"/>, or <see cref="Errs.InvalidData"/> when there is no data</returns>
        public Errs Load(WorkspaceData workspaceData)
        {
            if (workspaceData?.Parameters == null)
                return Errs.InvalidData;

            ClearParameters();
            Name = workspaceData.Name;
            foreach (ParameterData data in workspaceData.Parameters)
                AddParameter(new Parameter(data));

            Clear();
            Info = workspaceData.Info;
            Layouts.AddRange(workspaceData.Layouts ?? Enumerable.Empty<CommissioningLayoutInfo>());
            Alarms.AddRange((workspaceData.Alarms ?? Enumerable.Empty<AlarmData>()).Where(a => a?.Name != null).Select(a => a.Name));
            AlarmsActive.AddRange((workspaceData.AlarmsActive ?? Enumerable.Empty<AlarmActiveData>()).Where(a => a != null));
            foreach (LanguageData data in workspaceData.Languages ?? Enumerable.Empty<LanguageData>())
                if (data != null && GetLanguage(data.Name) is null)
                {
                    Language language = Language.Parse(data);
                    language.ValueChanged += OnLanguageValueChanged;
                    Languages.Add(language);
                }
            foreach (ProfileData data in workspaceData.Profiles ?? Enumerable.Empty<ProfileData>())
                if (data != null)
                    Profiles.Add(new Profile(data, this));
            foreach (ConfigurationData data in workspaceData.Configurations ?? Enumerable.Empty<ConfigurationData>())
                if (data != null && GetConfiguration(data.Name) is null)
                    Configurations.Add(new Configuration(data, this));

            IsOpen = true;
            IsModified = false;
            return Errs.Ok;
        }

        /// <summary>
        /// Closes the workspace: removes the parameters and everything <see cref="Load"/> read
        /// </summary>
        public void Unload()
        {
            ClearParameters();
            Clear();
            Name = null;
            IsOpen = false;
            IsModified = false;
        }

        /// <summary>
        /// The language named <paramref name="name"/> (case-insensitive; null or empty: the default language), or null
        /// </summary>
        public Language GetLanguage(string name)
        {
            name ??= string.Empty;
            return Languages.FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds a language, unless one with its name exists
        /// </summary>
        /// <returns>True if it was added</returns>
        public bool AddLanguage(Language language)
        {
            if (language is null || GetLanguage(language.Name) is not null)
                return false;

            Languages.Add(language);
            language.ValueChanged += OnLanguageValueChanged;
            OnModified();
            return true;
        }

        /// <summary>
        /// Removes a language
        /// </summary>
        /// <returns>True if it was there</returns>
        public bool RemoveLanguage(Language language)
        {
            if (language is null || !Languages.Remove(language))
                return false;

            language.ValueChanged -= OnLanguageValueChanged;
            OnModified();
            return true;
        }

        /// <summary>
        /// The configuration named <paramref name="name"/>, or null
        /// </summary>
        public Configuration GetConfiguration(string name)
        {
            return Configurations.FirstOrDefault(item => item.Name == name);
        }

        /// <summary>
        /// Adds a configuration, unless one with its name exists
        /// </summary>
        /// <returns>True if it was added</returns>
        public bool AddConfiguration(Configuration configuration)
        {
            if (configuration is null || GetConfiguration(configuration.Name) is not null)
                return false;

            Configurations.Add(configuration);
            OnModified();
            return true;
        }

        /// <summary>
        /// Removes a configuration
        /// </summary>
        /// <returns>True if it was there</returns>
        public bool RemoveConfiguration(Configuration configuration)
        {
            if (configuration is null || !Configurations.Remove(configuration))
                return false;

            OnModified();
            return true;
        }

        /// <summary>
        /// The data of <paramref name="configuration"/> to save in a file; it carries the workspace application info when it has none
        /// </summary>
        public ConfigurationData ExportConfiguration(Configuration configuration)
        {
            if (configuration is null)
                throw new ArgumentNullException(nameof(configuration));

            ConfigurationData data = configuration.Save();
            data.Info ??= Info;
            return data;
        }

        /// <summary>
        /// The commissioning layout named <paramref name="name"/>, or null
        /// </summary>
        public CommissioningLayoutInfo GetLayout(string name)
        {
            return Layouts.FirstOrDefault(item => item.Name == name);
        }

        /// <summary>
        /// Gives <paramref name="attribute"/> to the parameters named in <paramref name="parameterNames"/>, and takes it from all the others
        /// </summary>
        public void UpdateParametersAttribute(ParameterAttributes attribute, IEnumerable<string> parameterNames)
        {
            var names = new HashSet<string>((parameterNames ?? Enumerable.Empty<string>()).Where(n => !string.IsNullOrEmpty(n)));
            bool changed = false;
            foreach (Parameter parameter in Parameters)
            {
                bool has = parameter.HasAttribute(attribute);
                bool wanted = names.Contains(parameter.Name);
                if (has == wanted)
                    continue;

                ParameterAttributes[] attributes = wanted
                    ? (parameter.Attributes ?? new ParameterAttributes[0]).Concat(new[] { attribute }).ToArray()
                    : parameter.Attributes.Where(a => a != attribute).ToArray();
                parameter.Attributes = attributes;
                parameter.Data.Attributes = attributes;
                changed = true;
            }

            if (changed)
                OnModified();
        }

        /// <summary>
        /// Tells the parameters that the unit-of-measure conversion zone changed, so that their shown values and units are read again
        /// </summary>
        public void OnConversionZoneChanged()
        {
            foreach (Parameter parameter in Parameters)
            {
                parameter.OnPropertyChanged(nameof(Parameter.Value));
                parameter.OnPropertyChanged(nameof(Parameter.ConfigurationValue));
                parameter.OnPropertyChanged(nameof(Parameter.UoM));
                parameter.OnPropertyChanged(nameof(Parameter.UoMSymbol));
                parameter.OnPropertyChanged(nameof(Parameter.Limits));
            }
        }

        /// <summary>
        /// The data of the workspace as it is now, to save: the reverse of <see cref="Load"/>
        /// </summary>
        public WorkspaceData Save()
        {
            return new WorkspaceData
            {
                Name = Name,
                Info = Info,
                Parameters = Parameters.Select(item => item.Data).ToArray(),
                Layouts = Layouts.ToArray(),
                Alarms = Alarms.Select(item => new AlarmData(item)).ToArray(),
                AlarmsActive = AlarmsActive.ToArray(),
                Languages = Languages.Select(item => item.ToData()).ToArray(),
                Profiles = Profiles.Select(item => item.Save()).ToArray(),
                Configurations = Configurations.Select(item => item.Save()).ToArray(),
            };
        }

        private void Clear()
        {
            foreach (Language language in Languages)
                language.ValueChanged -= OnLanguageValueChanged;
            Info = null;
            Languages.Clear();
            Profiles.Clear();
            Configurations.Clear();
            Alarms.Clear();
            AlarmsActive.Clear();
            Layouts.Clear();
        }

        private void OnLanguageValueChanged(object sender, LanguageValue e)
        {
            OnModified();
        }

        /// <summary>
        /// Adds a parameter and links the limits given by other parameters, in both directions
        /// </summary>
        /// <param name="parameter">New parameter</param>
        /// <returns>True if it was added (no parameter had its name)</returns>
        public override bool AddParameter(Parameter parameter)
        {
            if (!base.AddParameter(parameter))
                return false;

            parameter.LinkLimits(GetParameter);
            foreach (Parameter item in Parameters)
                if (item.Min?.Parameter is null && item.Min?.Name == parameter.Name || item.Max?.Parameter is null && item.Max?.Name == parameter.Name)
                    item.LinkLimits(GetParameter);
            return true;
        }
    }
}
