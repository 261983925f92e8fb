namespace ObvaVex.Commissioning.DataModels {
    using System.Collections.Generic;
    using System.Linq;
    using ObvaVex.Targeting;

    /// <summary>
    /// Builds the data a workspace loads from an application's commissioning info.
    /// </summary>
    public static class WorkspaceConverter {

        /// <summary>
        /// Converts a commissioning info, with the languages, profiles and configurations that go with it, to workspace data.
        /// </summary>
        /// <param name="commissioningInfo">The application's commissioning info.</param>
        /// <param name="name">The workspace name (null: the application name).</param>
        /// <param name="languages">The languages, or null for none.</param>
        /// <param name="profiles">The profiles, or null for none.</param>
        /// <param name="configurations">The configurations, or null for none.</param>
        /// <returns>The workspace data.</returns>
        public static WorkspaceData ToWorkspaceData(CommissioningInfo commissioningInfo, string name = null, LanguageData[] languages = null,
            ProfileData[] profiles = null, ConfigurationData[] configurations = null) {
            return new WorkspaceData() {
                Name = name ?? commissioningInfo.Info?.Name,
                Info = commissioningInfo.Info,
                Parameters = (commissioningInfo.Parameters ?? new ParameterInfo[0]).Select(ToParameterData).ToArray(),
                Layouts = commissioningInfo.Layouts ?? new CommissioningLayoutInfo[0],
                Alarms = (commissioningInfo.Alarms ?? new ParametersAlarmInfo[0]).Select(item => new AlarmData(item.Name)).ToArray(),
                AlarmsActive = (commissioningInfo.AlarmsActive ?? new ParametersAlarmActiveInfo[0]).Select(item => new AlarmActiveData(item.Name, item.Code)).ToArray(),
                Languages = languages ?? new LanguageData[0],
                Profiles = profiles ?? new ProfileData[0],
                Configurations = configurations ?? new ConfigurationData[0],
            };
        }

        /// <summary>
        /// Converts a parameter of the commissioning info to parameter data; its value is the default value.
        /// </summary>
        /// <param name="info">The parameter info.</param>
        /// <returns>The parameter data.</returns>
        private static ParameterData ToParameterData(ParameterInfo info) {
            return new ParameterData(info.Name) {
                Value = info.DefaultValue,
                DataKind = info.DataKind,
                Attributes = ToAttributes(info),
                TagsString = info.TagsString,
                ReadOnly = info.ReadOnly,
                ReadOnlySpecified = info.ReadOnly,
                Description = info.Description,
                DefaultValue = info.DefaultValue,
                UoM = info.UoM,
                UoMSymbol = info.UomSymbol,
                ISAI_UoM = info.ISAI_UoM,
                MinLimit = info.Min,
                MaxLimit = info.Max,
            };
        }

        /// <summary>
        /// Splits the attribute bit mask of a parameter info into attributes (with Alarm when the info flags an alarm).
        /// </summary>
        /// <param name="info">The parameter info.</param>
        /// <returns>The attributes, one per bit set.</returns>
        private static ParameterAttributes[] ToAttributes(ParameterInfo info) {
            ulong mask = info.Attributes;
            if (info.Alarm)
                mask |= (ulong)ParameterAttributes.Alarm;

            List<ParameterAttributes> attributes = new List<ParameterAttributes>();
            for (int bit = 0; bit < 64; bit++) {
                if ((mask & (1UL << bit)) != 0)
                    attributes.Add((ParameterAttributes)(1UL << bit));
            }
            return attributes.ToArray();
        }
    }
}
