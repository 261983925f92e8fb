namespace ObvaVex.Commissioning.DataModels {
    using ObvaVex.Targeting;

    /// <summary>
    /// The data a workspace loads: the application's parameters and layouts (from the commissioning info), with the
    /// languages, profiles and configurations that go with it.
    /// </summary>
    public class WorkspaceData {

        /// <summary>
        /// The workspace name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The application the parameters belong to.
        /// </summary>
        public ApplicationInfo Info { get; set; }

        /// <summary>
        /// The parameters.
        /// </summary>
        public ParameterData[] Parameters { get; set; } = new ParameterData[0];

        /// <summary>
        /// The parameter layouts (tables of parameters with their place in the device memory).
        /// </summary>
        public CommissioningLayoutInfo[] Layouts { get; set; } = new CommissioningLayoutInfo[0];

        /// <summary>
        /// The alarm log groups.
        /// </summary>
        public AlarmData[] Alarms { get; set; } = new AlarmData[0];

        /// <summary>
        /// The active alarms.
        /// </summary>
        public AlarmActiveData[] AlarmsActive { get; set; } = new AlarmActiveData[0];

        /// <summary>
        /// The languages.
        /// </summary>
        public LanguageData[] Languages { get; set; } = new LanguageData[0];

        /// <summary>
        /// The profiles.
        /// </summary>
        public ProfileData[] Profiles { get; set; } = new ProfileData[0];

        /// <summary>
        /// The configurations.
        /// </summary>
        public ConfigurationData[] Configurations { get; set; } = new ConfigurationData[0];

        /// <summary>
        /// The Modbus commands the device supports (all, unless the workspace says otherwise).
        /// </summary>
        public ModbusCommandsInfo ModbusCommandsInfo { get; set; } = new ModbusCommandsInfo();
    }
}
