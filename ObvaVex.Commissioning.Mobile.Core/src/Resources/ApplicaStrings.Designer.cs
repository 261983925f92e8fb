namespace ObvaVex.Commissioning.Mobile.Resources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strings read from the embedded ApplicaStrings resources in the current UI culture.
    /// </summary>
    public class ApplicaStrings
    {
        private static ResourceManager resourceMan;

        internal ApplicaStrings()
        {
        }

        /// <summary>
        /// The ResourceManager that reads these strings.
        /// </summary>
        public static ResourceManager ResourceManager => resourceMan ?? (resourceMan = new ResourceManager("ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings", typeof(ApplicaStrings).Assembly));

        /// <summary>
        /// The culture to read the strings in; null for the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>Looks up a localized string similar to A firmware version.</summary>
        public static string AFirmwareVersion => ResourceManager.GetString("AFirmwareVersion", Culture);

        /// <summary>Looks up a localized string similar to A new read is rquired.</summary>
        public static string ANewReadIsRquired => ResourceManager.GetString("ANewReadIsRquired", Culture);

        /// <summary>Looks up a localized string similar to Active alarms.</summary>
        public static string ActiveAlarms => ResourceManager.GetString("ActiveAlarms", Culture);

        /// <summary>Looks up a localized string similar to Active alarms mail subject.</summary>
        public static string ActiveAlarmsMailSubject => ResourceManager.GetString("ActiveAlarmsMailSubject", Culture);

        /// <summary>Looks up a localized string similar to Add mail request.</summary>
        public static string AddMailRequest => ResourceManager.GetString("AddMailRequest", Culture);

        /// <summary>Looks up a localized string similar to Add manually.</summary>
        public static string AddManually => ResourceManager.GetString("AddManually", Culture);

        /// <summary>Looks up a localized string similar to Add new.</summary>
        public static string AddNew => ResourceManager.GetString("AddNew", Culture);

        /// <summary>Looks up a localized string similar to Address.</summary>
        public static string Address => ResourceManager.GetString("Address", Culture);

        /// <summary>Looks up a localized string similar to After.</summary>
        public static string After => ResourceManager.GetString("After", Culture);

        /// <summary>Looks up a localized string similar to Alarm history.</summary>
        public static string AlarmHistory => ResourceManager.GetString("AlarmHistory", Culture);

        /// <summary>Looks up a localized string similar to Alarm history mail subject.</summary>
        public static string AlarmHistoryMailSubject => ResourceManager.GetString("AlarmHistoryMailSubject", Culture);

        /// <summary>Looks up a localized string similar to Alarm time start.</summary>
        public static string AlarmTimeStart => ResourceManager.GetString("AlarmTimeStart", Culture);

        /// <summary>Looks up a localized string similar to Alarm time stop.</summary>
        public static string AlarmTimeStop => ResourceManager.GetString("AlarmTimeStop", Culture);

        /// <summary>Looks up a localized string similar to Alarms.</summary>
        public static string Alarms => ResourceManager.GetString("Alarms", Culture);

        /// <summary>Looks up a localized string similar to Appearance.</summary>
        public static string Appearance => ResourceManager.GetString("Appearance", Culture);

        /// <summary>Looks up a localized string similar to Application info.</summary>
        public static string ApplicationInfo => ResourceManager.GetString("ApplicationInfo", Culture);

        /// <summary>Looks up a localized string similar to Application settings.</summary>
        public static string ApplicationSettings => ResourceManager.GetString("ApplicationSettings", Culture);

        /// <summary>Looks up a localized string similar to Apply.</summary>
        public static string Apply => ResourceManager.GetString("Apply", Culture);

        /// <summary>Looks up a localized string similar to Apply this {0} to the device?.</summary>
        public static string ApplyConfigurationRequest => ResourceManager.GetString("ApplyConfigurationRequest", Culture);

        /// <summary>Looks up a localized string similar to Applying {0}....</summary>
        public static string ApplyingConfiguration => ResourceManager.GetString("ApplyingConfiguration", Culture);

        /// <summary>Looks up a localized string similar to Approach NFC to read.</summary>
        public static string ApproachNFCToRead => ResourceManager.GetString("ApproachNFCToRead", Culture);

        /// <summary>Looks up a localized string similar to Approach NFC to write.</summary>
        public static string ApproachNFCToWrite => ResourceManager.GetString("ApproachNFCToWrite", Culture);

        /// <summary>Looks up a localized string similar to Are you sure.</summary>
        public static string AreYouSure => ResourceManager.GetString("AreYouSure", Culture);

        /// <summary>Looks up a localized string similar to Attention.</summary>
        public static string Attention => ResourceManager.GetString("Attention", Culture);

        /// <summary>Looks up a localized string similar to Auth error.</summary>
        public static string AuthError => ResourceManager.GetString("AuthError", Culture);

        /// <summary>Looks up a localized string similar to Auto connect.</summary>
        public static string AutoConnect => ResourceManager.GetString("AutoConnect", Culture);

        /// <summary>Looks up a localized string similar to Auto connect subtitle.</summary>
        public static string AutoConnectSubtitle => ResourceManager.GetString("AutoConnectSubtitle", Culture);

        /// <summary>Looks up a localized string similar to Auto connect timeout.</summary>
        public static string AutoConnectTimeout => ResourceManager.GetString("AutoConnectTimeout", Culture);

        /// <summary>Looks up a localized string similar to Auto packet update.</summary>
        public static string AutoPacketUpdate => ResourceManager.GetString("AutoPacketUpdate", Culture);

        /// <summary>Looks up a localized string similar to B firmware version.</summary>
        public static string BFirmwareVersion => ResourceManager.GetString("BFirmwareVersion", Culture);

        /// <summary>Looks up a localized string similar to BLE firmware.</summary>
        public static string BLEFirmware => ResourceManager.GetString("BLEFirmware", Culture);

        /// <summary>Looks up a localized string similar to BLE hardware.</summary>
        public static string BLEHardware => ResourceManager.GetString("BLEHardware", Culture);

        /// <summary>Looks up a localized string similar to BLE manufacturer.</summary>
        public static string BLEManufacturer => ResourceManager.GetString("BLEManufacturer", Culture);

        /// <summary>Looks up a localized string similar to BLE model.</summary>
        public static string BLEModel => ResourceManager.GetString("BLEModel", Culture);

        /// <summary>Looks up a localized string similar to BLE password.</summary>
        public static string BLEPassword => ResourceManager.GetString("BLEPassword", Culture);

        /// <summary>Looks up a localized string similar to BLE serial.</summary>
        public static string BLESerial => ResourceManager.GetString("BLESerial", Culture);

        /// <summary>Looks up a localized string similar to Back.</summary>
        public static string Back => ResourceManager.GetString("Back", Culture);

        /// <summary>Looks up a localized string similar to Backup data.</summary>
        public static string BackupData => ResourceManager.GetString("BackupData", Culture);

        /// <summary>Looks up a localized string similar to Backup data confirm message.</summary>
        public static string BackupDataConfirmMessage => ResourceManager.GetString("BackupDataConfirmMessage", Culture);

        /// <summary>Looks up a localized string similar to Backup data description.</summary>
        public static string BackupDataDescription => ResourceManager.GetString("BackupDataDescription", Culture);

        /// <summary>Looks up a localized string similar to Backup failed.</summary>
        public static string BackupFailed => ResourceManager.GetString("BackupFailed", Culture);

        /// <summary>Looks up a localized string similar to Backup incompatible.</summary>
        public static string BackupIncompatible => ResourceManager.GetString("BackupIncompatible", Culture);

        /// <summary>Looks up a localized string similar to Backup setting description.</summary>
        public static string BackupSettingDescription => ResourceManager.GetString("BackupSettingDescription", Culture);

        /// <summary>Looks up a localized string similar to Backup setting title.</summary>
        public static string BackupSettingTitle => ResourceManager.GetString("BackupSettingTitle", Culture);

        /// <summary>Looks up a localized string similar to Baudrate.</summary>
        public static string Baudrate => ResourceManager.GetString("Baudrate", Culture);

        /// <summary>Looks up a localized string similar to Before.</summary>
        public static string Before => ResourceManager.GetString("Before", Culture);

        /// <summary>Looks up a localized string similar to Bluetooth.</summary>
        public static string Bluetooth => ResourceManager.GetString("Bluetooth", Culture);

        /// <summary>Looks up a localized string similar to Boot version.</summary>
        public static string BootVersion => ResourceManager.GetString("BootVersion", Culture);

        /// <summary>Looks up a localized string similar to Bootloader.</summary>
        public static string Bootloader => ResourceManager.GetString("Bootloader", Culture);

        /// <summary>Looks up a localized string similar to Both values error.</summary>
        public static string BothValuesError => ResourceManager.GetString("BothValuesError", Culture);

        /// <summary>Looks up a localized string similar to Browse.</summary>
        public static string Browse => ResourceManager.GetString("Browse", Culture);

        /// <summary>Looks up a localized string similar to CCV.</summary>
        public static string CCV => ResourceManager.GetString("CCV", Culture);

        /// <summary>Looks up a localized string similar to Cancel.</summary>
        public static string Cancel => ResourceManager.GetString("Cancel", Culture);

        /// <summary>Looks up a localized string similar to Cancellation.</summary>
        public static string Cancellation => ResourceManager.GetString("Cancellation", Culture);

        /// <summary>Looks up a localized string similar to Category apps.</summary>
        public static string CategoryApps => ResourceManager.GetString("CategoryApps", Culture);

        /// <summary>Looks up a localized string similar to Category maintenance.</summary>
        public static string CategoryMaintenance => ResourceManager.GetString("CategoryMaintenance", Culture);

        /// <summary>Looks up a localized string similar to Category products.</summary>
        public static string CategoryProducts => ResourceManager.GetString("CategoryProducts", Culture);

        /// <summary>Looks up a localized string similar to Category unread.</summary>
        public static string CategoryUnread => ResourceManager.GetString("CategoryUnread", Culture);

        /// <summary>Looks up a localized string similar to Change description.</summary>
        public static string ChangeDescription => ResourceManager.GetString("ChangeDescription", Culture);

        /// <summary>Looks up a localized string similar to Change language app restart message.</summary>
        public static string ChangeLanguageAppRestartMessage => ResourceManager.GetString("ChangeLanguageAppRestartMessage", Culture);

        /// <summary>Looks up a localized string similar to Changes.</summary>
        public static string Changes => ResourceManager.GetString("Changes", Culture);

        /// <summary>Looks up a localized string similar to Check pairing notify.</summary>
        public static string CheckPairingNotify => ResourceManager.GetString("CheckPairingNotify", Culture);

        /// <summary>Looks up a localized string similar to Checking auth.</summary>
        public static string CheckingAuth => ResourceManager.GetString("CheckingAuth", Culture);

        /// <summary>Looks up a localized string similar to Choose profile.</summary>
        public static string ChooseProfile => ResourceManager.GetString("ChooseProfile", Culture);

        /// <summary>Looks up a localized string similar to Clear logs.</summary>
        public static string ClearLogs => ResourceManager.GetString("ClearLogs", Culture);

        /// <summary>Looks up a localized string similar to Clone.</summary>
        public static string Clone => ResourceManager.GetString("Clone", Culture);

        /// <summary>Looks up a localized string similar to Clone machine.</summary>
        public static string CloneMachine => ResourceManager.GetString("CloneMachine", Culture);

        /// <summary>Looks up a localized string similar to Clone mismatching version.</summary>
        public static string CloneMismatchingVersion => ResourceManager.GetString("CloneMismatchingVersion", Culture);

        /// <summary>Looks up a localized string similar to Cloud.</summary>
        public static string Cloud => ResourceManager.GetString("Cloud", Culture);

        /// <summary>Looks up a localized string similar to Cloud login.</summary>
        public static string CloudLogin => ResourceManager.GetString("CloudLogin", Culture);

        /// <summary>Looks up a localized string similar to Communication error.</summary>
        public static string CommunicationError => ResourceManager.GetString("CommunicationError", Culture);

        /// <summary>Looks up a localized string similar to Compare action.</summary>
        public static string CompareAction => ResourceManager.GetString("CompareAction", Culture);

        /// <summary>Looks up a localized string similar to Compare configuration.</summary>
        public static string CompareConfiguration => ResourceManager.GetString("CompareConfiguration", Culture);

        /// <summary>Looks up a localized string similar to Compare parameters.</summary>
        public static string CompareParameters => ResourceManager.GetString("CompareParameters", Culture);

        /// <summary>Looks up a localized string similar to Compressing.</summary>
        public static string Compressing => ResourceManager.GetString("Compressing", Culture);

        /// <summary>Looks up a localized string similar to {0} imported successfully.</summary>
        public static string ConfClone0_ImportSucceded => ResourceManager.GetString("ConfClone0_ImportSucceded", Culture);

        /// <summary>Looks up a localized string similar to Configuration wizard.</summary>
        public static string ConfigurationWizard => ResourceManager.GetString("ConfigurationWizard", Culture);

        /// <summary>Looks up a localized string similar to Configurations.</summary>
        public static string Configurations => ResourceManager.GetString("Configurations", Culture);

        /// <summary>Looks up a localized string similar to Connect.</summary>
        public static string Connect => ResourceManager.GetString("Connect", Culture);

        /// <summary>Looks up a localized string similar to Connecting.</summary>
        public static string Connecting => ResourceManager.GetString("Connecting", Culture);

        /// <summary>Looks up a localized string similar to Connecting.</summary>
        public static string Connecting_ => ResourceManager.GetString("Connecting_", Culture);

        /// <summary>Looks up a localized string similar to Connection lost.</summary>
        public static string ConnectionLost => ResourceManager.GetString("ConnectionLost", Culture);

        /// <summary>Looks up a localized string similar to Content manager.</summary>
        public static string ContentManager => ResourceManager.GetString("ContentManager", Culture);

        /// <summary>Looks up a localized string similar to Continue.</summary>
        public static string Continue => ResourceManager.GetString("Continue", Culture);

        /// <summary>Looks up a localized string similar to Continue anyway question.</summary>
        public static string ContinueAnywayQuestion => ResourceManager.GetString("ContinueAnywayQuestion", Culture);

        /// <summary>Looks up a localized string similar to Create configuration.</summary>
        public static string CreateConfiguration => ResourceManager.GetString("CreateConfiguration", Culture);

        /// <summary>Looks up a localized string similar to Dark.</summary>
        public static string Dark => ResourceManager.GetString("Dark", Culture);

        /// <summary>Looks up a localized string similar to Dark theme.</summary>
        public static string DarkTheme => ResourceManager.GetString("DarkTheme", Culture);

        /// <summary>Looks up a localized string similar to Data export mail subject.</summary>
        public static string DataExportMailSubject => ResourceManager.GetString("DataExportMailSubject", Culture);

        /// <summary>Looks up a localized string similar to Data has changed.</summary>
        public static string DataHasChanged => ResourceManager.GetString("DataHasChanged", Culture);

        /// <summary>Looks up a localized string similar to Date time.</summary>
        public static string DateTime => ResourceManager.GetString("DateTime", Culture);

        /// <summary>Looks up a localized string similar to Day.</summary>
        public static string Day => ResourceManager.GetString("Day", Culture);

        /// <summary>Looks up a localized string similar to Delete.</summary>
        public static string Delete => ResourceManager.GetString("Delete", Culture);

        /// <summary>Looks up a localized string similar to Delete configuration request.</summary>
        public static string DeleteConfigurationRequest => ResourceManager.GetString("DeleteConfigurationRequest", Culture);

        /// <summary>Looks up a localized string similar to Delete confirmation.</summary>
        public static string DeleteConfirmation => ResourceManager.GetString("DeleteConfirmation", Culture);

        /// <summary>Looks up a localized string similar to Description.</summary>
        public static string Description => ResourceManager.GetString("Description", Culture);

        /// <summary>Looks up a localized string similar to Details.</summary>
        public static string Details => ResourceManager.GetString("Details", Culture);

        /// <summary>Looks up a localized string similar to Developer.</summary>
        public static string Developer => ResourceManager.GetString("Developer", Culture);

        /// <summary>Looks up a localized string similar to Developer info.</summary>
        public static string DeveloperInfo => ResourceManager.GetString("DeveloperInfo", Culture);

        /// <summary>Looks up a localized string similar to Device.</summary>
        public static string Device => ResourceManager.GetString("Device", Culture);

        /// <summary>Looks up a localized string similar to Device date.</summary>
        public static string DeviceDate => ResourceManager.GetString("DeviceDate", Culture);

        /// <summary>Looks up a localized string similar to Device info.</summary>
        public static string DeviceInfo => ResourceManager.GetString("DeviceInfo", Culture);

        /// <summary>Looks up a localized string similar to Device listing failed.</summary>
        public static string DeviceListingFailed => ResourceManager.GetString("DeviceListingFailed", Culture);

        /// <summary>Looks up a localized string similar to Device offline.</summary>
        public static string DeviceOffline => ResourceManager.GetString("DeviceOffline", Culture);

        /// <summary>Looks up a localized string similar to Device settings.</summary>
        public static string DeviceSettings => ResourceManager.GetString("DeviceSettings", Culture);

        /// <summary>Looks up a localized string similar to Devices.</summary>
        public static string Devices => ResourceManager.GetString("Devices", Culture);

        /// <summary>Looks up a localized string similar to Diagnostic mode.</summary>
        public static string DiagnosticMode => ResourceManager.GetString("DiagnosticMode", Culture);

        /// <summary>Looks up a localized string similar to Diagnostic upload message.</summary>
        public static string DiagnosticUploadMessage => ResourceManager.GetString("DiagnosticUploadMessage", Culture);

        /// <summary>Looks up a localized string similar to Digit modbus node.</summary>
        public static string DigitModbusNode => ResourceManager.GetString("DigitModbusNode", Culture);

        /// <summary>Looks up a localized string similar to Disclaimer text.</summary>
        public static string DisclaimerText => ResourceManager.GetString("DisclaimerText", Culture);

        /// <summary>Looks up a localized string similar to Disclaimer title.</summary>
        public static string DisclaimerTitle => ResourceManager.GetString("DisclaimerTitle", Culture);

        /// <summary>Looks up a localized string similar to Disconnect.</summary>
        public static string Disconnect => ResourceManager.GetString("Disconnect", Culture);

        /// <summary>Looks up a localized string similar to Disconnect request.</summary>
        public static string DisconnectRequest => ResourceManager.GetString("DisconnectRequest", Culture);

        /// <summary>Looks up a localized string similar to Disconnecting.</summary>
        public static string Disconnecting => ResourceManager.GetString("Disconnecting", Culture);

        /// <summary>Looks up a localized string similar to Dont show this message.</summary>
        public static string DontShowThisMessage => ResourceManager.GetString("DontShowThisMessage", Culture);

        /// <summary>Looks up a localized string similar to Download.</summary>
        public static string Download => ResourceManager.GetString("Download", Culture);

        /// <summary>Looks up a localized string similar to Download failed.</summary>
        public static string DownloadFailed => ResourceManager.GetString("DownloadFailed", Culture);

        /// <summary>Looks up a localized string similar to Edit.</summary>
        public static string Edit => ResourceManager.GetString("Edit", Culture);

        /// <summary>Looks up a localized string similar to Empty value is invalid.</summary>
        public static string EmptyValueIsInvalid => ResourceManager.GetString("EmptyValueIsInvalid", Culture);

        /// <summary>Looks up a localized string similar to Enable NFC message.</summary>
        public static string EnableNFCMessage => ResourceManager.GetString("EnableNFCMessage", Culture);

        /// <summary>Looks up a localized string similar to Enable test notifications.</summary>
        public static string EnableTestNotifications => ResourceManager.GetString("EnableTestNotifications", Culture);

        /// <summary>Looks up a localized string similar to Environment.</summary>
        public static string Environment => ResourceManager.GetString("Environment", Culture);

        /// <summary>Looks up a localized string similar to Error.</summary>
        public static string Error => ResourceManager.GetString("Error", Culture);

        /// <summary>Looks up a localized string similar to Error modbus code.</summary>
        public static string ErrorModbusCode => ResourceManager.GetString("ErrorModbusCode", Culture);

        /// <summary>Looks up a localized string similar to Error parameters data parsing.</summary>
        public static string ErrorParametersDataParsing => ResourceManager.GetString("ErrorParametersDataParsing", Culture);

        /// <summary>Looks up a localized string similar to Export.</summary>
        public static string Export => ResourceManager.GetString("Export", Culture);

        /// <summary>Looks up a localized string similar to Export options.</summary>
        public static string ExportOptions => ResourceManager.GetString("ExportOptions", Culture);

        /// <summary>Looks up a localized string similar to Extracting file.</summary>
        public static string ExtractingFile => ResourceManager.GetString("ExtractingFile", Culture);

        /// <summary>Looks up a localized string similar to File not found.</summary>
        public static string FileNotFound => ResourceManager.GetString("FileNotFound", Culture);

        /// <summary>Looks up a localized string similar to Fill all fields.</summary>
        public static string FillAllFields => ResourceManager.GetString("FillAllFields", Culture);

        /// <summary>Looks up a localized string similar to Finish setup.</summary>
        public static string FinishSetup => ResourceManager.GetString("FinishSetup", Culture);

        /// <summary>Looks up a localized string similar to Firmware a.</summary>
        public static string FirmwareA => ResourceManager.GetString("FirmwareA", Culture);

        /// <summary>Looks up a localized string similar to Firmware b.</summary>
        public static string FirmwareB => ResourceManager.GetString("FirmwareB", Culture);

        /// <summary>Looks up a localized string similar to From.</summary>
        public static string From => ResourceManager.GetString("From", Culture);

        /// <summary>Looks up a localized string similar to Gateway added successfully.</summary>
        public static string GatewayAddedSuccessfully => ResourceManager.GetString("GatewayAddedSuccessfully", Culture);

        /// <summary>Looks up a localized string similar to Gateway detail.</summary>
        public static string GatewayDetail => ResourceManager.GetString("GatewayDetail", Culture);

        /// <summary>Looks up a localized string similar to Gateways.</summary>
        public static string Gateways => ResourceManager.GetString("Gateways", Culture);

        /// <summary>Looks up a localized string similar to General.</summary>
        public static string General => ResourceManager.GetString("General", Culture);

        /// <summary>Looks up a localized string similar to Geometry match error.</summary>
        public static string GeometryMatchError => ResourceManager.GetString("GeometryMatchError", Culture);

        /// <summary>Looks up a localized string similar to Get parameters metadata error.</summary>
        public static string GetParametersMetadataError => ResourceManager.GetString("GetParametersMetadataError", Culture);

        /// <summary>Looks up a localized string similar to Guest.</summary>
        public static string Guest => ResourceManager.GetString("Guest", Culture);

        /// <summary>Looks up a localized string similar to Help.</summary>
        public static string Help => ResourceManager.GetString("Help", Culture);

        /// <summary>Looks up a localized string similar to Hour.</summary>
        public static string Hour => ResourceManager.GetString("Hour", Culture);

        /// <summary>Looks up a localized string similar to Import.</summary>
        public static string Import => ResourceManager.GetString("Import", Culture);

        /// <summary>Looks up a localized string similar to Import configuration.</summary>
        public static string ImportConfiguration => ResourceManager.GetString("ImportConfiguration", Culture);

        /// <summary>Looks up a localized string similar to Error importing configuration {0}.</summary>
        public static string ImportConfigurationErrorEmailSubject => ResourceManager.GetString("ImportConfigurationErrorEmailSubject", Culture);

        /// <summary>Looks up a localized string similar to Import failed.</summary>
        public static string ImportFailed => ResourceManager.GetString("ImportFailed", Culture);

        /// <summary>Looks up a localized string similar to Import logs.</summary>
        public static string ImportLogs => ResourceManager.GetString("ImportLogs", Culture);

        /// <summary>Looks up a localized string similar to Info.</summary>
        public static string Info => ResourceManager.GetString("Info", Culture);

        /// <summary>Looks up a localized string similar to Initializing parameters.</summary>
        public static string InitializingParameters => ResourceManager.GetString("InitializingParameters", Culture);

        /// <summary>Looks up a localized string similar to Insert bluetooth password request.</summary>
        public static string InsertBluetoothPasswordRequest => ResourceManager.GetString("InsertBluetoothPasswordRequest", Culture);

        /// <summary>Looks up a localized string similar to Insert the {0} name.</summary>
        public static string InsertConfigurationName => ResourceManager.GetString("InsertConfigurationName", Culture);

        /// <summary>Looks up a localized string similar to Insert profile password request.</summary>
        public static string InsertProfilePasswordRequest => ResourceManager.GetString("InsertProfilePasswordRequest", Culture);

        /// <summary>Looks up a localized string similar to Insert text.</summary>
        public static string InsertText => ResourceManager.GetString("InsertText", Culture);

        /// <summary>Looks up a localized string similar to Inserted value is not valid.</summary>
        public static string InsertedValueIsNotValid => ResourceManager.GetString("InsertedValueIsNotValid", Culture);

        /// <summary>Looks up a localized string similar to Invalid {0} name.</summary>
        public static string InvalidConfigurationName => ResourceManager.GetString("InvalidConfigurationName", Culture);

        /// <summary>Looks up a localized string similar to Invalid file format: a {0} file is expected.</summary>
        public static string InvalidFileFormatVerbose => ResourceManager.GetString("InvalidFileFormatVerbose", Culture);

        /// <summary>Looks up a localized string similar to Invalid QR.</summary>
        public static string InvalidQR => ResourceManager.GetString("InvalidQR", Culture);

        /// <summary>Looks up a localized string similar to Invalid url.</summary>
        public static string InvalidUrl => ResourceManager.GetString("InvalidUrl", Culture);

        /// <summary>Looks up a localized string similar to Invalid value.</summary>
        public static string InvalidValue => ResourceManager.GetString("InvalidValue", Culture);

        /// <summary>Looks up a localized string similar to Invalid zip file.</summary>
        public static string InvalidZipFile => ResourceManager.GetString("InvalidZipFile", Culture);

        /// <summary>Looks up a localized string similar to Ip address.</summary>
        public static string IpAddress => ResourceManager.GetString("IpAddress", Culture);

        /// <summary>Looks up a localized string similar to Label missing version.</summary>
        public static string LabelMissingVersion => ResourceManager.GetString("LabelMissingVersion", Culture);

        /// <summary>Looks up a localized string similar to Language.</summary>
        public static string Language => ResourceManager.GetString("Language", Culture);

        /// <summary>Looks up a localized string similar to Light.</summary>
        public static string Light => ResourceManager.GetString("Light", Culture);

        /// <summary>Looks up a localized string similar to Loading.</summary>
        public static string Loading => ResourceManager.GetString("Loading", Culture);

        /// <summary>Looks up a localized string similar to A local {0} named {1} already exists..</summary>
        public static string LocalConfigurationAlreadyExist => ResourceManager.GetString("LocalConfigurationAlreadyExist", Culture);

        /// <summary>Looks up a localized string similar to Location get failed.</summary>
        public static string LocationGetFailed => ResourceManager.GetString("LocationGetFailed", Culture);

        /// <summary>Looks up a localized string similar to Location permission needed.</summary>
        public static string LocationPermissionNeeded => ResourceManager.GetString("LocationPermissionNeeded", Culture);

        /// <summary>Looks up a localized string similar to Log events export csv.</summary>
        public static string LogEventsExportCsv => ResourceManager.GetString("LogEventsExportCsv", Culture);

        /// <summary>Looks up a localized string similar to Log export feature send email.</summary>
        public static string LogExportFeatureSendEmail => ResourceManager.GetString("LogExportFeatureSendEmail", Culture);

        /// <summary>Looks up a localized string similar to Log export feature share with.</summary>
        public static string LogExportFeatureShareWith => ResourceManager.GetString("LogExportFeatureShareWith", Culture);

        /// <summary>Looks up a localized string similar to Log feature ask to send export.</summary>
        public static string LogFeatureAskToSendExport => ResourceManager.GetString("LogFeatureAskToSendExport", Culture);

        /// <summary>Looks up a localized string similar to Log feature automatic export period.</summary>
        public static string LogFeatureAutomaticExportPeriod => ResourceManager.GetString("LogFeatureAutomaticExportPeriod", Culture);

        /// <summary>Looks up a localized string similar to Log feature checking for new logs.</summary>
        public static string LogFeatureCheckingForNewLogs => ResourceManager.GetString("LogFeatureCheckingForNewLogs", Culture);

        /// <summary>Looks up a localized string similar to Log feature clear stored logs.</summary>
        public static string LogFeatureClearStoredLogs => ResourceManager.GetString("LogFeatureClearStoredLogs", Culture);

        /// <summary>Looks up a localized string similar to Log feature clear stored logs subtitle.</summary>
        public static string LogFeatureClearStoredLogsSubtitle => ResourceManager.GetString("LogFeatureClearStoredLogsSubtitle", Culture);

        /// <summary>Looks up a localized string similar to Log feature default file name.</summary>
        public static string LogFeatureDefaultFileName => ResourceManager.GetString("LogFeatureDefaultFileName", Culture);

        /// <summary>Looks up a localized string similar to Log feature default receiver mail.</summary>
        public static string LogFeatureDefaultReceiverMail => ResourceManager.GetString("LogFeatureDefaultReceiverMail", Culture);

        /// <summary>Looks up a localized string similar to Log feature default receiver mail message.</summary>
        public static string LogFeatureDefaultReceiverMailMessage => ResourceManager.GetString("LogFeatureDefaultReceiverMailMessage", Culture);

        /// <summary>Looks up a localized string similar to Log feature download on connection subtitle.</summary>
        public static string LogFeatureDownloadOnConnectionSubtitle => ResourceManager.GetString("LogFeatureDownloadOnConnectionSubtitle", Culture);

        /// <summary>Looks up a localized string similar to Log feature download on demand subtitle.</summary>
        public static string LogFeatureDownloadOnDemandSubtitle => ResourceManager.GetString("LogFeatureDownloadOnDemandSubtitle", Culture);

        /// <summary>Looks up a localized string similar to Log feature download period.</summary>
        public static string LogFeatureDownloadPeriod => ResourceManager.GetString("LogFeatureDownloadPeriod", Culture);

        /// <summary>Looks up a localized string similar to Log feature download title.</summary>
        public static string LogFeatureDownloadTitle => ResourceManager.GetString("LogFeatureDownloadTitle", Culture);

        /// <summary>Looks up a localized string similar to Log feature events.</summary>
        public static string LogFeatureEvents => ResourceManager.GetString("LogFeatureEvents", Culture);

        /// <summary>Looks up a localized string similar to Log feature export event logs.</summary>
        public static string LogFeatureExportEventLogs => ResourceManager.GetString("LogFeatureExportEventLogs", Culture);

        /// <summary>Looks up a localized string similar to Log feature export live data.</summary>
        public static string LogFeatureExportLiveData => ResourceManager.GetString("LogFeatureExportLiveData", Culture);

        /// <summary>Looks up a localized string similar to Log feature export periodical logs.</summary>
        public static string LogFeatureExportPeriodicalLogs => ResourceManager.GetString("LogFeatureExportPeriodicalLogs", Culture);

        /// <summary>Looks up a localized string similar to Log feature extension subtitle.</summary>
        public static string LogFeatureExtensionSubtitle => ResourceManager.GetString("LogFeatureExtensionSubtitle", Culture);

        /// <summary>Looks up a localized string similar to Log feature extension title.</summary>
        public static string LogFeatureExtensionTitle => ResourceManager.GetString("LogFeatureExtensionTitle", Culture);

        /// <summary>Looks up a localized string similar to Log feature live trend.</summary>
        public static string LogFeatureLiveTrend => ResourceManager.GetString("LogFeatureLiveTrend", Culture);

        /// <summary>Looks up a localized string similar to Log feature logs will be deleted description.</summary>
        public static string LogFeatureLogsWillBeDeletedDescription => ResourceManager.GetString("LogFeatureLogsWillBeDeletedDescription", Culture);

        /// <summary>Looks up a localized string similar to Log feature logs will be deleted question.</summary>
        public static string LogFeatureLogsWillBeDeletedQuestion => ResourceManager.GetString("LogFeatureLogsWillBeDeletedQuestion", Culture);

        /// <summary>Looks up a localized string similar to Log feature mail not valid.</summary>
        public static string LogFeatureMailNotValid => ResourceManager.GetString("LogFeatureMailNotValid", Culture);

        /// <summary>Looks up a localized string similar to Log feature manage settings.</summary>
        public static string LogFeatureManageSettings => ResourceManager.GetString("LogFeatureManageSettings", Culture);

        /// <summary>Looks up a localized string similar to Log feature management.</summary>
        public static string LogFeatureManagement => ResourceManager.GetString("LogFeatureManagement", Culture);

        /// <summary>Looks up a localized string similar to {0} presets restored.</summary>
        public static string LogFeatureNPresetRestored => ResourceManager.GetString("LogFeatureNPresetRestored", Culture);

        /// <summary>Looks up a localized string similar to Log feature new logs found.</summary>
        public static string LogFeatureNewLogsFound => ResourceManager.GetString("LogFeatureNewLogsFound", Culture);

        /// <summary>Looks up a localized string similar to Log feature no default mail set.</summary>
        public static string LogFeatureNoDefaultMailSet => ResourceManager.GetString("LogFeatureNoDefaultMailSet", Culture);

        /// <summary>Looks up a localized string similar to Log feature periodical.</summary>
        public static string LogFeaturePeriodical => ResourceManager.GetString("LogFeaturePeriodical", Culture);

        /// <summary>Looks up a localized string similar to Log feature reset filter.</summary>
        public static string LogFeatureResetFilter => ResourceManager.GetString("LogFeatureResetFilter", Culture);

        /// <summary>Looks up a localized string similar to Log feature restore current filter.</summary>
        public static string LogFeatureRestoreCurrentFilter => ResourceManager.GetString("LogFeatureRestoreCurrentFilter", Culture);

        /// <summary>Looks up a localized string similar to Log feature restore event presets.</summary>
        public static string LogFeatureRestoreEventPresets => ResourceManager.GetString("LogFeatureRestoreEventPresets", Culture);

        /// <summary>Looks up a localized string similar to Log feature restore filters defaults.</summary>
        public static string LogFeatureRestoreFiltersDefaults => ResourceManager.GetString("LogFeatureRestoreFiltersDefaults", Culture);

        /// <summary>Looks up a localized string similar to Log feature restore filters defaults description.</summary>
        public static string LogFeatureRestoreFiltersDefaultsDescription => ResourceManager.GetString("LogFeatureRestoreFiltersDefaultsDescription", Culture);

        /// <summary>Looks up a localized string similar to Log feature restore live presets.</summary>
        public static string LogFeatureRestoreLivePresets => ResourceManager.GetString("LogFeatureRestoreLivePresets", Culture);

        /// <summary>Looks up a localized string similar to Log feature restore log presets.</summary>
        public static string LogFeatureRestoreLogPresets => ResourceManager.GetString("LogFeatureRestoreLogPresets", Culture);

        /// <summary>Looks up a localized string similar to Log feature retrieving logs from device.</summary>
        public static string LogFeatureRetrievingLogsFromDevice => ResourceManager.GetString("LogFeatureRetrievingLogsFromDevice", Culture);

        /// <summary>Looks up a localized string similar to Log feature send logs on connection description.</summary>
        public static string LogFeatureSendLogsOnConnectionDescription => ResourceManager.GetString("LogFeatureSendLogsOnConnectionDescription", Culture);

        /// <summary>Looks up a localized string similar to Log feature send logs on connection title.</summary>
        public static string LogFeatureSendLogsOnConnectionTitle => ResourceManager.GetString("LogFeatureSendLogsOnConnectionTitle", Culture);

        /// <summary>Looks up a localized string similar to Log feature splitted bool description.</summary>
        public static string LogFeatureSplittedBoolDescription => ResourceManager.GetString("LogFeatureSplittedBoolDescription", Culture);

        /// <summary>Looks up a localized string similar to Log feature splitted bool title.</summary>
        public static string LogFeatureSplittedBoolTitle => ResourceManager.GetString("LogFeatureSplittedBoolTitle", Culture);

        /// <summary>Looks up a localized string similar to Log feature unit data.</summary>
        public static string LogFeatureUnitData => ResourceManager.GetString("LogFeatureUnitData", Culture);

        /// <summary>Looks up a localized string similar to Log file error.</summary>
        public static string LogFileError => ResourceManager.GetString("LogFileError", Culture);

        /// <summary>Looks up a localized string similar to Log length daily.</summary>
        public static string LogLengthDaily => ResourceManager.GetString("LogLengthDaily", Culture);

        /// <summary>Looks up a localized string similar to Log length montly.</summary>
        public static string LogLengthMontly => ResourceManager.GetString("LogLengthMontly", Culture);

        /// <summary>Looks up a localized string similar to Log length six months.</summary>
        public static string LogLengthSixMonths => ResourceManager.GetString("LogLengthSixMonths", Culture);

        /// <summary>Looks up a localized string similar to Log length weekly.</summary>
        public static string LogLengthWeekly => ResourceManager.GetString("LogLengthWeekly", Culture);

        /// <summary>Looks up a localized string similar to Log periodical export csv.</summary>
        public static string LogPeriodicalExportCsv => ResourceManager.GetString("LogPeriodicalExportCsv", Culture);

        /// <summary>Looks up a localized string similar to Log periodical export image.</summary>
        public static string LogPeriodicalExportImage => ResourceManager.GetString("LogPeriodicalExportImage", Culture);

        /// <summary>Looks up a localized string similar to Log no alarms history.</summary>
        public static string Log_NoAlarmsHistory => ResourceManager.GetString("Log_NoAlarmsHistory", Culture);

        /// <summary>Looks up a localized string similar to Logged in as {0}.</summary>
        public static string LoggedInAs => ResourceManager.GetString("LoggedInAs", Culture);

        /// <summary>Looks up a localized string similar to Login.</summary>
        public static string Login => ResourceManager.GetString("Login", Culture);

        /// <summary>Looks up a localized string similar to Login fail.</summary>
        public static string LoginFail => ResourceManager.GetString("LoginFail", Culture);

        /// <summary>Looks up a localized string similar to Login succeeded.</summary>
        public static string LoginSucceeded => ResourceManager.GetString("LoginSucceeded", Culture);

        /// <summary>Looks up a localized string similar to Logout.</summary>
        public static string Logout => ResourceManager.GetString("Logout", Culture);

        /// <summary>Looks up a localized string similar to Logout request.</summary>
        public static string LogoutRequest => ResourceManager.GetString("LogoutRequest", Culture);

        /// <summary>Looks up a localized string similar to Machine type.</summary>
        public static string MachineType => ResourceManager.GetString("MachineType", Culture);

        /// <summary>Looks up a localized string similar to Manuals.</summary>
        public static string Manuals => ResourceManager.GetString("Manuals", Culture);

        /// <summary>Looks up a localized string similar to Max devices error.</summary>
        public static string MaxDevicesError => ResourceManager.GetString("MaxDevicesError", Culture);

        /// <summary>Looks up a localized string similar to A preset can hold at most {0} variables.</summary>
        public static string MaxPresetLimitExceeded_0 => ResourceManager.GetString("MaxPresetLimitExceeded_0", Culture);

        /// <summary>Looks up a localized string similar to Max value error.</summary>
        public static string MaxValueError => ResourceManager.GetString("MaxValueError", Culture);

        /// <summary>Looks up a localized string similar to Meaningful name.</summary>
        public static string MeaningfulName => ResourceManager.GetString("MeaningfulName", Culture);

        /// <summary>Looks up a localized string similar to Memory layout mismatch.</summary>
        public static string MemoryLayoutMismatch => ResourceManager.GetString("MemoryLayoutMismatch", Culture);

        /// <summary>Looks up a localized string similar to Metric listing failed.</summary>
        public static string MetricListingFailed => ResourceManager.GetString("MetricListingFailed", Culture);

        /// <summary>Looks up a localized string similar to Min lesser max error.</summary>
        public static string MinLesserMaxError => ResourceManager.GetString("MinLesserMaxError", Culture);

        /// <summary>Looks up a localized string similar to Min value error.</summary>
        public static string MinValueError => ResourceManager.GetString("MinValueError", Culture);

        /// <summary>Looks up a localized string similar to Missing profiles.</summary>
        public static string MissingProfiles => ResourceManager.GetString("MissingProfiles", Culture);

        /// <summary>Looks up a localized string similar to Model.</summary>
        public static string Model => ResourceManager.GetString("Model", Culture);

        /// <summary>Looks up a localized string similar to Model listing failed.</summary>
        public static string ModelListingFailed => ResourceManager.GetString("ModelListingFailed", Culture);

        /// <summary>Looks up a localized string similar to Month.</summary>
        public static string Month => ResourceManager.GetString("Month", Culture);

        /// <summary>Looks up a localized string similar to NFC password place holder.</summary>
        public static string NFCPasswordPlaceHolder => ResourceManager.GetString("NFCPasswordPlaceHolder", Culture);

        /// <summary>Looks up a localized string similar to NFC write notify message.</summary>
        public static string NFCWriteNotifyMessage => ResourceManager.GetString("NFCWriteNotifyMessage", Culture);

        /// <summary>Looks up a localized string similar to NFC write notify message1.</summary>
        public static string NFCWriteNotifyMessage1 => ResourceManager.GetString("NFCWriteNotifyMessage1", Culture);

        /// <summary>Looks up a localized string similar to NFC write notify message2.</summary>
        public static string NFCWriteNotifyMessage2 => ResourceManager.GetString("NFCWriteNotifyMessage2", Culture);

        /// <summary>Looks up a localized string similar to Name.</summary>
        public static string Name => ResourceManager.GetString("Name", Culture);

        /// <summary>Looks up a localized string similar to Name too long.</summary>
        public static string NameTooLong => ResourceManager.GetString("NameTooLong", Culture);

        /// <summary>Looks up a localized string similar to Nameless device.</summary>
        public static string NamelessDevice => ResourceManager.GetString("NamelessDevice", Culture);

        /// <summary>Looks up a localized string similar to Needed data missing.</summary>
        public static string NeededDataMissing => ResourceManager.GetString("NeededDataMissing", Culture);

        /// <summary>Looks up a localized string similar to New device name request.</summary>
        public static string NewDeviceNameRequest => ResourceManager.GetString("NewDeviceNameRequest", Culture);

        /// <summary>Looks up a localized string similar to New gateway.</summary>
        public static string NewGateway => ResourceManager.GetString("NewGateway", Culture);

        /// <summary>Looks up a localized string similar to New plant.</summary>
        public static string NewPlant => ResourceManager.GetString("NewPlant", Culture);

        /// <summary>Looks up a localized string similar to New unit.</summary>
        public static string NewUnit => ResourceManager.GetString("NewUnit", Culture);

        /// <summary>Looks up a localized string similar to A new version of {0} is available.</summary>
        public static string NewVersionAvailable => ResourceManager.GetString("NewVersionAvailable", Culture);

        /// <summary>Looks up a localized string similar to News.</summary>
        public static string News => ResourceManager.GetString("News", Culture);

        /// <summary>Looks up a localized string similar to News about {0}.</summary>
        public static string NewsDescription => ResourceManager.GetString("NewsDescription", Culture);

        /// <summary>Looks up a localized string similar to Next.</summary>
        public static string Next => ResourceManager.GetString("Next", Culture);

        /// <summary>Looks up a localized string similar to Loading configuration {0}.</summary>
        public static string NfcStatusLoadConfiguration => ResourceManager.GetString("NfcStatusLoadConfiguration", Culture);

        /// <summary>Looks up a localized string similar to Nfc status mem read.</summary>
        public static string NfcStatusMemRead => ResourceManager.GetString("NfcStatusMemRead", Culture);

        /// <summary>Looks up a localized string similar to Nfc status mem write.</summary>
        public static string NfcStatusMemWrite => ResourceManager.GetString("NfcStatusMemWrite", Culture);

        /// <summary>Looks up a localized string similar to No.</summary>
        public static string No => ResourceManager.GetString("No", Culture);

        /// <summary>Looks up a localized string similar to No application available to open {0} files.</summary>
        public static string NoApplicationsAvailableForTYPE => ResourceManager.GetString("NoApplicationsAvailableForTYPE", Culture);

        /// <summary>Looks up a localized string similar to No configuration saved.</summary>
        public static string NoConfigurationSaved => ResourceManager.GetString("NoConfigurationSaved", Culture);

        /// <summary>Looks up a localized string similar to No data received.</summary>
        public static string NoDataReceived => ResourceManager.GetString("NoDataReceived", Culture);

        /// <summary>Looks up a localized string similar to No exportable files.</summary>
        public static string NoExportableFiles => ResourceManager.GetString("NoExportableFiles", Culture);

        /// <summary>Looks up a localized string similar to No logs to export.</summary>
        public static string NoLogsToExport => ResourceManager.GetString("NoLogsToExport", Culture);

        /// <summary>Looks up a localized string similar to No packets available.</summary>
        public static string NoPacketsAvailable => ResourceManager.GetString("NoPacketsAvailable", Culture);

        /// <summary>Looks up a localized string similar to None.</summary>
        public static string None => ResourceManager.GetString("None", Culture);

        /// <summary>Looks up a localized string similar to Not enough data received.</summary>
        public static string NotEnoughDataReceived => ResourceManager.GetString("NotEnoughDataReceived", Culture);

        /// <summary>Looks up a localized string similar to Not supported.</summary>
        public static string NotSupported => ResourceManager.GetString("NotSupported", Culture);

        /// <summary>Looks up a localized string similar to Notification key apps.</summary>
        public static string NotificationKeyApps => ResourceManager.GetString("NotificationKeyApps", Culture);

        /// <summary>Looks up a localized string similar to Notification key maintenance.</summary>
        public static string NotificationKeyMaintenance => ResourceManager.GetString("NotificationKeyMaintenance", Culture);

        /// <summary>Looks up a localized string similar to Notification key marketing.</summary>
        public static string NotificationKeyMarketing => ResourceManager.GetString("NotificationKeyMarketing", Culture);

        /// <summary>Looks up a localized string similar to Notification settings subtitle.</summary>
        public static string NotificationSettingsSubtitle => ResourceManager.GetString("NotificationSettingsSubtitle", Culture);

        /// <summary>Looks up a localized string similar to Notification settings title.</summary>
        public static string NotificationSettingsTitle => ResourceManager.GetString("NotificationSettingsTitle", Culture);

        /// <summary>Looks up a localized string similar to Notify uo m message.</summary>
        public static string NotifyUoMMessage => ResourceManager.GetString("NotifyUoMMessage", Culture);

        /// <summary>Looks up a localized string similar to Oem field.</summary>
        public static string OemField => ResourceManager.GetString("OemField", Culture);

        /// <summary>Looks up a localized string similar to Ok.</summary>
        public static string Ok => ResourceManager.GetString("Ok", Culture);

        /// <summary>Looks up a localized string similar to Open configuration request.</summary>
        public static string OpenConfigurationRequest => ResourceManager.GetString("OpenConfigurationRequest", Culture);

        /// <summary>Looks up a localized string similar to Open configurations.</summary>
        public static string OpenConfigurations => ResourceManager.GetString("OpenConfigurations", Culture);

        /// <summary>Looks up a localized string similar to Operation complete.</summary>
        public static string OperationComplete => ResourceManager.GetString("OperationComplete", Culture);

        /// <summary>Looks up a localized string similar to Operation failed.</summary>
        public static string OperationFailed => ResourceManager.GetString("OperationFailed", Culture);

        /// <summary>Looks up a localized string similar to Overwrite configuration.</summary>
        public static string OverwriteConfiguration => ResourceManager.GetString("OverwriteConfiguration", Culture);

        /// <summary>Looks up a localized string similar to Packets manager.</summary>
        public static string PacketsManager => ResourceManager.GetString("PacketsManager", Culture);

        /// <summary>Looks up a localized string similar to Parameter.</summary>
        public static string Parameter => ResourceManager.GetString("Parameter", Culture);

        /// <summary>Looks up a localized string similar to Parameter compare title.</summary>
        public static string ParameterCompareTitle => ResourceManager.GetString("ParameterCompareTitle", Culture);

        /// <summary>Looks up a localized string similar to Parameter digits subtitle.</summary>
        public static string ParameterDigitsSubtitle => ResourceManager.GetString("ParameterDigitsSubtitle", Culture);

        /// <summary>Looks up a localized string similar to Parameter digits title.</summary>
        public static string ParameterDigitsTitle => ResourceManager.GetString("ParameterDigitsTitle", Culture);

        /// <summary>Looks up a localized string similar to Parameter list.</summary>
        public static string ParameterList => ResourceManager.GetString("ParameterList", Culture);

        /// <summary>Looks up a localized string similar to Parameter list empty message.</summary>
        public static string ParameterListEmptyMessage => ResourceManager.GetString("ParameterListEmptyMessage", Culture);

        /// <summary>Looks up a localized string similar to Parameters state title.</summary>
        public static string ParametersStateTitle => ResourceManager.GetString("ParametersStateTitle", Culture);

        /// <summary>Looks up a localized string similar to Part number.</summary>
        public static string PartNumber => ResourceManager.GetString("PartNumber", Culture);

        /// <summary>Looks up a localized string similar to Password.</summary>
        public static string Password => ResourceManager.GetString("Password", Culture);

        /// <summary>Looks up a localized string similar to The password must be {0} characters long.</summary>
        public static string PasswordMustBeOfNCharacters => ResourceManager.GetString("PasswordMustBeOfNCharacters", Culture);

        /// <summary>Looks up a localized string similar to Plant.</summary>
        public static string Plant => ResourceManager.GetString("Plant", Culture);

        /// <summary>Looks up a localized string similar to Plant description.</summary>
        public static string PlantDescription => ResourceManager.GetString("PlantDescription", Culture);

        /// <summary>Looks up a localized string similar to Plant listing failed.</summary>
        public static string PlantListingFailed => ResourceManager.GetString("PlantListingFailed", Culture);

        /// <summary>Looks up a localized string similar to Please apply or revert changes.</summary>
        public static string PleaseApplyOrRevertChanges => ResourceManager.GetString("PleaseApplyOrRevertChanges", Culture);

        /// <summary>Looks up a localized string similar to Please retry.</summary>
        public static string PleaseRetry => ResourceManager.GetString("PleaseRetry", Culture);

        /// <summary>Looks up a localized string similar to Please select firmware.</summary>
        public static string PleaseSelectFirmware => ResourceManager.GetString("PleaseSelectFirmware", Culture);

        /// <summary>Looks up a localized string similar to Please wait.</summary>
        public static string PleaseWait => ResourceManager.GetString("PleaseWait", Culture);

        /// <summary>Looks up a localized string similar to Port.</summary>
        public static string Port => ResourceManager.GetString("Port", Culture);

        /// <summary>Looks up a localized string similar to Position.</summary>
        public static string Position => ResourceManager.GetString("Position", Culture);

        /// <summary>Looks up a localized string similar to Preset picker title.</summary>
        public static string PresetPickerTitle => ResourceManager.GetString("PresetPickerTitle", Culture);

        /// <summary>Looks up a localized string similar to Press again to exit.</summary>
        public static string PressAgainToExit => ResourceManager.GetString("PressAgainToExit", Culture);

        /// <summary>Looks up a localized string similar to Production date.</summary>
        public static string ProductionDate => ResourceManager.GetString("ProductionDate", Culture);

        /// <summary>Looks up a localized string similar to Profile.</summary>
        public static string Profile => ResourceManager.GetString("Profile", Culture);

        /// <summary>Looks up a localized string similar to Project changed.</summary>
        public static string ProjectChanged => ResourceManager.GetString("ProjectChanged", Culture);

        /// <summary>Looks up a localized string similar to Project ID match error.</summary>
        public static string ProjectIDMatchError => ResourceManager.GetString("ProjectIDMatchError", Culture);

        /// <summary>Looks up a localized string similar to RED UNKNOWN.</summary>
        public static string RED_UNKNOWN => ResourceManager.GetString("RED_UNKNOWN", Culture);

        /// <summary>Looks up a localized string similar to RED apierrorplantcommunitiesincompatible.</summary>
        public static string RED_apierrorplantcommunitiesincompatible => ResourceManager.GetString("RED_apierrorplantcommunitiesincompatible", Culture);

        /// <summary>Looks up a localized string similar to RED apierrorserviceinstancenotfound.</summary>
        public static string RED_apierrorserviceinstancenotfound => ResourceManager.GetString("RED_apierrorserviceinstancenotfound", Culture);

        /// <summary>Looks up a localized string similar to RED apierrorusercommunitiescannotbeempty.</summary>
        public static string RED_apierrorusercommunitiescannotbeempty => ResourceManager.GetString("RED_apierrorusercommunitiescannotbeempty", Culture);

        /// <summary>Looks up a localized string similar to RED cgateccvnotcorrect.</summary>
        public static string RED_cgateccvnotcorrect => ResourceManager.GetString("RED_cgateccvnotcorrect", Culture);

        /// <summary>Looks up a localized string similar to RED errorslistbase.</summary>
        public static string RED_errorslistbase => ResourceManager.GetString("RED_errorslistbase", Culture);

        /// <summary>Looks up a localized string similar to RED globalerrorcodefieldformat.</summary>
        public static string RED_globalerrorcodefieldformat => ResourceManager.GetString("RED_globalerrorcodefieldformat", Culture);

        /// <summary>Looks up a localized string similar to RED invalidlineconfigurationexception.</summary>
        public static string RED_invalidlineconfigurationexception => ResourceManager.GetString("RED_invalidlineconfigurationexception", Culture);

        /// <summary>Looks up a localized string similar to RED supervisorsipinvalid.</summary>
        public static string RED_supervisorsipinvalid => ResourceManager.GetString("RED_supervisorsipinvalid", Culture);

        /// <summary>Looks up a localized string similar to RED validationfieldlength.</summary>
        public static string RED_validationfieldlength => ResourceManager.GetString("RED_validationfieldlength", Culture);

        /// <summary>Looks up a localized string similar to RED validationfieldmaxlength CUSTOM.</summary>
        public static string RED_validationfieldmaxlength_CUSTOM => ResourceManager.GetString("RED_validationfieldmaxlength_CUSTOM", Culture);

        /// <summary>Looks up a localized string similar to RED validationinvalidline CUSTOM.</summary>
        public static string RED_validationinvalidline_CUSTOM => ResourceManager.GetString("RED_validationinvalidline_CUSTOM", Culture);

        /// <summary>Looks up a localized string similar to RED validationinvalidserialnumber.</summary>
        public static string RED_validationinvalidserialnumber => ResourceManager.GetString("RED_validationinvalidserialnumber", Culture);

        /// <summary>Looks up a localized string similar to RED validationmandatoryfield CUSTOM.</summary>
        public static string RED_validationmandatoryfield_CUSTOM => ResourceManager.GetString("RED_validationmandatoryfield_CUSTOM", Culture);

        /// <summary>Looks up a localized string similar to Read.</summary>
        public static string Read => ResourceManager.GetString("Read", Culture);

        /// <summary>Looks up a localized string similar to Read completed.</summary>
        public static string ReadCompleted => ResourceManager.GetString("ReadCompleted", Culture);

        /// <summary>Looks up a localized string similar to Reading.</summary>
        public static string Reading => ResourceManager.GetString("Reading", Culture);

        /// <summary>Looks up a localized string similar to Refresh.</summary>
        public static string Refresh => ResourceManager.GetString("Refresh", Culture);

        /// <summary>Looks up a localized string similar to Register user request.</summary>
        public static string RegisterUserRequest => ResourceManager.GetString("RegisterUserRequest", Culture);

        /// <summary>Looks up a localized string similar to Release notes.</summary>
        public static string ReleaseNotes => ResourceManager.GetString("ReleaseNotes", Culture);

        /// <summary>Looks up a localized string similar to Remind me later.</summary>
        public static string RemindMeLater => ResourceManager.GetString("RemindMeLater", Culture);

        /// <summary>Looks up a localized string similar to Remote.</summary>
        public static string Remote => ResourceManager.GetString("Remote", Culture);

        /// <summary>Looks up a localized string similar to Remove cached presets.</summary>
        public static string RemoveCachedPresets => ResourceManager.GetString("RemoveCachedPresets", Culture);

        /// <summary>Looks up a localized string similar to Rename configuration.</summary>
        public static string RenameConfiguration => ResourceManager.GetString("RenameConfiguration", Culture);

        /// <summary>Looks up a localized string similar to Replace request.</summary>
        public static string ReplaceRequest => ResourceManager.GetString("ReplaceRequest", Culture);

        /// <summary>Looks up a localized string similar to Reset alarms.</summary>
        public static string ResetAlarms => ResourceManager.GetString("ResetAlarms", Culture);

        /// <summary>Looks up a localized string similar to Restore data.</summary>
        public static string RestoreData => ResourceManager.GetString("RestoreData", Culture);

        /// <summary>Looks up a localized string similar to Restore data aborted.</summary>
        public static string RestoreDataAborted => ResourceManager.GetString("RestoreDataAborted", Culture);

        /// <summary>Looks up a localized string similar to Restore data confirm message.</summary>
        public static string RestoreDataConfirmMessage => ResourceManager.GetString("RestoreDataConfirmMessage", Culture);

        /// <summary>Looks up a localized string similar to Restore data confirm message2.</summary>
        public static string RestoreDataConfirmMessage2 => ResourceManager.GetString("RestoreDataConfirmMessage2", Culture);

        /// <summary>Looks up a localized string similar to Restore data description.</summary>
        public static string RestoreDataDescription => ResourceManager.GetString("RestoreDataDescription", Culture);

        /// <summary>Looks up a localized string similar to Restore data failed.</summary>
        public static string RestoreDataFailed => ResourceManager.GetString("RestoreDataFailed", Culture);

        /// <summary>Looks up a localized string similar to Restore data succeded.</summary>
        public static string RestoreDataSucceded => ResourceManager.GetString("RestoreDataSucceded", Culture);

        /// <summary>Looks up a localized string similar to Restore default presets.</summary>
        public static string RestoreDefaultPresets => ResourceManager.GetString("RestoreDefaultPresets", Culture);

        /// <summary>Looks up a localized string similar to Retrieving informations.</summary>
        public static string RetrievingInformations => ResourceManager.GetString("RetrievingInformations", Culture);

        /// <summary>Looks up a localized string similar to Retry.</summary>
        public static string Retry => ResourceManager.GetString("Retry", Culture);

        /// <summary>Looks up a localized string similar to Save {0}.</summary>
        public static string SaveConfiguration => ResourceManager.GetString("SaveConfiguration", Culture);

        /// <summary>Looks up a localized string similar to Saved.</summary>
        public static string Saved => ResourceManager.GetString("Saved", Culture);

        /// <summary>Looks up a localized string similar to Saving.</summary>
        public static string Saving => ResourceManager.GetString("Saving", Culture);

        /// <summary>Looks up a localized string similar to Saving failed.</summary>
        public static string SavingFailed => ResourceManager.GetString("SavingFailed", Culture);

        /// <summary>Looks up a localized string similar to Scan QR code.</summary>
        public static string ScanQRCode => ResourceManager.GetString("ScanQRCode", Culture);

        /// <summary>Looks up a localized string similar to Select file.</summary>
        public static string SelectFile => ResourceManager.GetString("SelectFile", Culture);

        /// <summary>Looks up a localized string similar to Select or create plant message.</summary>
        public static string SelectOrCreatePlantMessage => ResourceManager.GetString("SelectOrCreatePlantMessage", Culture);

        /// <summary>Looks up a localized string similar to Send report.</summary>
        public static string SendReport => ResourceManager.GetString("SendReport", Culture);

        /// <summary>Looks up a localized string similar to Serial number.</summary>
        public static string SerialNumber => ResourceManager.GetString("SerialNumber", Culture);

        /// <summary>Looks up a localized string similar to Serial number acu.</summary>
        public static string SerialNumberAcu => ResourceManager.GetString("SerialNumberAcu", Culture);

        /// <summary>Looks up a localized string similar to Set date notify message1.</summary>
        public static string SetDateNotifyMessage1 => ResourceManager.GetString("SetDateNotifyMessage1", Culture);

        /// <summary>Looks up a localized string similar to Set date notify message2.</summary>
        public static string SetDateNotifyMessage2 => ResourceManager.GetString("SetDateNotifyMessage2", Culture);

        /// <summary>Looks up a localized string similar to Set date notify message warning.</summary>
        public static string SetDateNotifyMessageWarning => ResourceManager.GetString("SetDateNotifyMessageWarning", Culture);

        /// <summary>Looks up a localized string similar to Set plant location message.</summary>
        public static string SetPlantLocationMessage => ResourceManager.GetString("SetPlantLocationMessage", Culture);

        /// <summary>Looks up a localized string similar to Set time.</summary>
        public static string SetTime => ResourceManager.GetString("SetTime", Culture);

        /// <summary>Looks up a localized string similar to Set time request.</summary>
        public static string SetTimeRequest => ResourceManager.GetString("SetTimeRequest", Culture);

        /// <summary>Looks up a localized string similar to Settings.</summary>
        public static string Settings => ResourceManager.GetString("Settings", Culture);

        /// <summary>Looks up a localized string similar to Share.</summary>
        public static string Share => ResourceManager.GetString("Share", Culture);

        /// <summary>Looks up a localized string similar to Share configuration.</summary>
        public static string ShareConfiguration => ResourceManager.GetString("ShareConfiguration", Culture);

        /// <summary>Looks up a localized string similar to Share position.</summary>
        public static string SharePosition => ResourceManager.GetString("SharePosition", Culture);

        /// <summary>Looks up a localized string similar to Signed.</summary>
        public static string Signed => ResourceManager.GetString("Signed", Culture);

        /// <summary>Looks up a localized string similar to Skip setup.</summary>
        public static string SkipSetup => ResourceManager.GetString("SkipSetup", Culture);

        /// <summary>Looks up a localized string similar to Status offline.</summary>
        public static string StatusOffline => ResourceManager.GetString("StatusOffline", Culture);

        /// <summary>Looks up a localized string similar to Status online.</summary>
        public static string StatusOnline => ResourceManager.GetString("StatusOnline", Culture);

        /// <summary>Looks up a localized string similar to Status pending.</summary>
        public static string StatusPending => ResourceManager.GetString("StatusPending", Culture);

        /// <summary>Looks up a localized string similar to Status unknown.</summary>
        public static string StatusUnknown => ResourceManager.GetString("StatusUnknown", Culture);

        /// <summary>Looks up a localized string similar to Sync packets.</summary>
        public static string SyncPackets => ResourceManager.GetString("SyncPackets", Culture);

        /// <summary>Looks up a localized string similar to Tap to login.</summary>
        public static string TapToLogin => ResourceManager.GetString("TapToLogin", Culture);

        /// <summary>Looks up a localized string similar to Tenant.</summary>
        public static string Tenant => ResourceManager.GetString("Tenant", Culture);

        /// <summary>Looks up a localized string similar to To.</summary>
        public static string To => ResourceManager.GetString("To", Culture);

        /// <summary>Looks up a localized string similar to Troubleshooting.</summary>
        public static string Troubleshooting => ResourceManager.GetString("Troubleshooting", Culture);

        /// <summary>Looks up a localized string similar to Troubleshooting cause.</summary>
        public static string TroubleshootingCause => ResourceManager.GetString("TroubleshootingCause", Culture);

        /// <summary>Looks up a localized string similar to Troubleshooting suggestion.</summary>
        public static string TroubleshootingSuggestion => ResourceManager.GetString("TroubleshootingSuggestion", Culture);

        /// <summary>Looks up a localized string similar to Type to search.</summary>
        public static string TypeToSearch => ResourceManager.GetString("TypeToSearch", Culture);

        /// <summary>Looks up a localized string similar to UUID.</summary>
        public static string UUID => ResourceManager.GetString("UUID", Culture);

        /// <summary>Looks up a localized string similar to Unable to complete operation.</summary>
        public static string UnableToCompleteOperation => ResourceManager.GetString("UnableToCompleteOperation", Culture);

        /// <summary>Looks up a localized string similar to Unable to connect.</summary>
        public static string UnableToConnect => ResourceManager.GetString("UnableToConnect", Culture);

        /// <summary>Looks up a localized string similar to Unable to load workspace.</summary>
        public static string UnableToLoadWorkspace => ResourceManager.GetString("UnableToLoadWorkspace", Culture);

        /// <summary>Looks up a localized string similar to Unable to retrieve file from device.</summary>
        public static string UnableToRetrieveFileFromDevice => ResourceManager.GetString("UnableToRetrieveFileFromDevice", Culture);

        /// <summary>Looks up a localized string similar to Uncompressing.</summary>
        public static string Uncompressing => ResourceManager.GetString("Uncompressing", Culture);

        /// <summary>Looks up a localized string similar to Units.</summary>
        public static string Units => ResourceManager.GetString("Units", Culture);

        /// <summary>Looks up a localized string similar to Unknown error.</summary>
        public static string UnknownError => ResourceManager.GetString("UnknownError", Culture);

        /// <summary>Looks up a localized string similar to Unsigned.</summary>
        public static string Unsigned => ResourceManager.GetString("Unsigned", Culture);

        /// <summary>Looks up a localized string similar to Unsupported data types found.</summary>
        public static string UnsupportedDataTypesFound => ResourceManager.GetString("UnsupportedDataTypesFound", Culture);

        /// <summary>Looks up a localized string similar to Uo m.</summary>
        public static string UoM => ResourceManager.GetString("UoM", Culture);

        /// <summary>Looks up a localized string similar to Update.</summary>
        public static string Update => ResourceManager.GetString("Update", Culture);

        /// <summary>Looks up a localized string similar to Update aborted.</summary>
        public static string UpdateAborted => ResourceManager.GetString("UpdateAborted", Culture);

        /// <summary>Looks up a localized string similar to Update available.</summary>
        public static string UpdateAvailable => ResourceManager.GetString("UpdateAvailable", Culture);

        /// <summary>Looks up a localized string similar to Update failed.</summary>
        public static string UpdateFailed => ResourceManager.GetString("UpdateFailed", Culture);

        /// <summary>Looks up a localized string similar to Update file corrupted or not valid.</summary>
        public static string UpdateFileCorruptedOrNotValid => ResourceManager.GetString("UpdateFileCorruptedOrNotValid", Culture);

        /// <summary>Looks up a localized string similar to Update firmware.</summary>
        public static string UpdateFirmware => ResourceManager.GetString("UpdateFirmware", Culture);

        /// <summary>Looks up a localized string similar to Update firmware message.</summary>
        public static string UpdateFirmwareMessage => ResourceManager.GetString("UpdateFirmwareMessage", Culture);

        /// <summary>Looks up a localized string similar to Update info.</summary>
        public static string UpdateInfo => ResourceManager.GetString("UpdateInfo", Culture);

        /// <summary>Looks up a localized string similar to Update successfull.</summary>
        public static string UpdateSuccessfull => ResourceManager.GetString("UpdateSuccessfull", Culture);

        /// <summary>Looks up a localized string similar to Updating.</summary>
        public static string Updating => ResourceManager.GetString("Updating", Culture);

        /// <summary>Looks up a localized string similar to Upload.</summary>
        public static string Upload => ResourceManager.GetString("Upload", Culture);

        /// <summary>Looks up a localized string similar to User.</summary>
        public static string User => ResourceManager.GetString("User", Culture);

        /// <summary>Looks up a localized string similar to User access.</summary>
        public static string UserAccess => ResourceManager.GetString("UserAccess", Culture);

        /// <summary>Looks up a localized string similar to User storage.</summary>
        public static string UserStorage => ResourceManager.GetString("UserStorage", Culture);

        /// <summary>Looks up a localized string similar to Value.</summary>
        public static string Value => ResourceManager.GetString("Value", Culture);

        /// <summary>Looks up a localized string similar to The value must be between {0} and {1}.</summary>
        public static string ValueMustBeBetween => ResourceManager.GetString("ValueMustBeBetween", Culture);

        /// <summary>Looks up a localized string similar to Version.</summary>
        public static string Version => ResourceManager.GetString("Version", Culture);

        /// <summary>Looks up a localized string similar to View.</summary>
        public static string View => ResourceManager.GetString("View", Culture);

        /// <summary>Looks up a localized string similar to Warning.</summary>
        public static string Warning => ResourceManager.GetString("Warning", Culture);

        /// <summary>Looks up a localized string similar to Warning missing version.</summary>
        public static string WarningMissingVersion => ResourceManager.GetString("WarningMissingVersion", Culture);

        /// <summary>Looks up a localized string similar to Warning: too many parameters ({0}).</summary>
        public static string WarningTooMuchParameters => ResourceManager.GetString("WarningTooMuchParameters", Culture);

        /// <summary>Looks up a localized string similar to Week.</summary>
        public static string Week => ResourceManager.GetString("Week", Culture);

        /// <summary>Looks up a localized string similar to Welcome to {0}.</summary>
        public static string WelcomeTitle => ResourceManager.GetString("WelcomeTitle", Culture);

        /// <summary>Looks up a localized string similar to Welsalia auth.</summary>
        public static string WelsaliaAuth => ResourceManager.GetString("WelsaliaAuth", Culture);

        /// <summary>Looks up a localized string similar to Welsalia environment.</summary>
        public static string WelsaliaEnvironment => ResourceManager.GetString("WelsaliaEnvironment", Culture);

        /// <summary>Looks up a localized string similar to Wizard advanced title.</summary>
        public static string WizardAdvancedTitle => ResourceManager.GetString("WizardAdvancedTitle", Culture);

        /// <summary>Looks up a localized string similar to Wizard auto packet update description.</summary>
        public static string WizardAutoPacketUpdateDescription => ResourceManager.GetString("WizardAutoPacketUpdateDescription", Culture);

        /// <summary>Looks up a localized string similar to Wizard data management title.</summary>
        public static string WizardDataManagementTitle => ResourceManager.GetString("WizardDataManagementTitle", Culture);

        /// <summary>Looks up a localized string similar to Wizard log download description.</summary>
        public static string WizardLogDownloadDescription => ResourceManager.GetString("WizardLogDownloadDescription", Culture);

        /// <summary>Looks up a localized string similar to Wizard log download period description.</summary>
        public static string WizardLogDownloadPeriodDescription => ResourceManager.GetString("WizardLogDownloadPeriodDescription", Culture);

        /// <summary>Looks up a localized string similar to Wizard log download title.</summary>
        public static string WizardLogDownloadTitle => ResourceManager.GetString("WizardLogDownloadTitle", Culture);

        /// <summary>Looks up a localized string similar to Wizard packet update title.</summary>
        public static string WizardPacketUpdateTitle => ResourceManager.GetString("WizardPacketUpdateTitle", Culture);

        /// <summary>Looks up a localized string similar to Wizard welcome description.</summary>
        public static string WizardWelcomeDescription => ResourceManager.GetString("WizardWelcomeDescription", Culture);

        /// <summary>Looks up a localized string similar to Write.</summary>
        public static string Write => ResourceManager.GetString("Write", Culture);

        /// <summary>Looks up a localized string similar to Write completed.</summary>
        public static string WriteCompleted => ResourceManager.GetString("WriteCompleted", Culture);

        /// <summary>Looks up a localized string similar to Writing.</summary>
        public static string Writing => ResourceManager.GetString("Writing", Culture);

        /// <summary>Looks up a localized string similar to Wrong data CRC.</summary>
        public static string WrongDataCRC => ResourceManager.GetString("WrongDataCRC", Culture);

        /// <summary>Looks up a localized string similar to Wrong length exception.</summary>
        public static string WrongLengthException => ResourceManager.GetString("WrongLengthException", Culture);

        /// <summary>Looks up a localized string similar to Yes.</summary>
        public static string Yes => ResourceManager.GetString("Yes", Culture);

        /// <summary>Looks up a localized string similar to The file was uploaded successfully.</summary>
        public static string UploadFileSucceded => ResourceManager.GetString("UploadFileSucceded", Culture);

        /// <summary>Looks up a localized string similar to Error uploading the zip file.</summary>
        public static string ErrorUploadZipFile => ResourceManager.GetString("ErrorUploadZipFile", Culture);

        /// <summary>Looks up a localized string similar to Deleting the old folder.</summary>
        public static string DeletingOldFolder => ResourceManager.GetString("DeletingOldFolder", Culture);

        /// <summary>Looks up a localized string similar to The file was downloaded successfully.</summary>
        public static string DownloadFileSucceded => ResourceManager.GetString("DownloadFileSucceded", Culture);

        /// <summary>Looks up a localized string similar to Error downloading the zip file.</summary>
        public static string ErrorDownloadZipFile => ResourceManager.GetString("ErrorDownloadZipFile", Culture);
    }
}
