/*
 * String constants naming invoked commands, requested parameter-info fields and export sections;
 * each value is the literal text used on the wire, so changing a value changes what is sent or
 * matched, not just a label.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public static class InvokedCommand
    {
        public const string NFC_WRITE = "nfcWrite";
        public const string NFC_READ = "nfcRead";
        public const string EXPORT_ALARMS_LOG = "exportAlarmsLog";
        public const string EXPORT_ALARMS_LOG_HISTORY = "exportAlarmsLogHistory";
    }

    public static class ParameterInfoRequested
    {
        public const string ACRONYM = "acronym";
        /// <summary>
        /// The constant's name and its value differ: the key on the wire is dataType.
        /// </summary>
        public const string DATA_KIND = "dataType";
        public const string UOM_SYMBOL = "uomSymbol";
        /// <summary>
        /// The value is the short key descr.
        /// </summary>
        public const string DESCRITPION = "descr";
        public const string MIN = "min";
        public const string MAX = "max";
        public const string IS_DIRTY = "isDirty";
        public const string VALUE = "value";
        public const string DEFUALT_VALUE = "defValue";
        public const string IS_READ_ONLY = "isReadOnly";
        public const string IS_VISIBLE = "isVisible";
    }

    public static class ExportDeviceConstants
    {
        public const string PARAMETERS_LIST = "parametersList";
        public const string ACTIVE_ALARMS = "activeAlarms";
        public const string HISTORY_ALARMS = "historyAlarms";
        public const string LOGS = "logs";
        public const string INFO = "info";
    }
}
