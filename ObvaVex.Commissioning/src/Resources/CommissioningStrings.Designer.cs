namespace ObvaVex.Commissioning.Resources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strings read from the embedded CommissioningStrings resources in the current UI culture.
    /// </summary>
    public class CommissioningStrings
    {
        private static ResourceManager resourceMan;

        internal CommissioningStrings()
        {
        }

        /// <summary>
        /// The ResourceManager that reads these strings.
        /// </summary>
        public static ResourceManager ResourceManager => resourceMan ?? (resourceMan = new ResourceManager("ObvaVex.Commissioning.Resources.CommissioningStrings", typeof(CommissioningStrings).Assembly));

        /// <summary>
        /// The culture to read the strings in; null for the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>Looks up a localized string similar to Access denied.</summary>
        public static string AccessDenied => ResourceManager.GetString("AccessDenied", Culture);

        /// <summary>Looks up a localized string similar to Add language.</summary>
        public static string AddLanguage => ResourceManager.GetString("AddLanguage", Culture);

        /// <summary>Looks up a localized string similar to All.</summary>
        public static string All => ResourceManager.GetString("All", Culture);

        /// <summary>Looks up a localized string similar to Apply cfg abort.</summary>
        public static string ApplyCfgAbort => ResourceManager.GetString("ApplyCfgAbort", Culture);

        /// <summary>Looks up a localized string similar to Apply cfg bypass.</summary>
        public static string ApplyCfgBypass => ResourceManager.GetString("ApplyCfgBypass", Culture);

        /// <summary>Looks up a localized string similar to Apply cfg permission denied.</summary>
        public static string ApplyCfgPermissionDenied => ResourceManager.GetString("ApplyCfgPermissionDenied", Culture);

        /// <summary>Looks up a localized string similar to Apply cfg permission denied title.</summary>
        public static string ApplyCfgPermissionDeniedTitle => ResourceManager.GetString("ApplyCfgPermissionDeniedTitle", Culture);

        /// <summary>Looks up a localized string similar to Apply cfg permission wait title.</summary>
        public static string ApplyCfgPermissionWaitTitle => ResourceManager.GetString("ApplyCfgPermissionWaitTitle", Culture);

        /// <summary>Looks up a localized string similar to Apply cfg permission wait: {0}, {1}.</summary>
        public static string ApplyCfgPermissionWait_0_1 => ResourceManager.GetString("ApplyCfgPermissionWait_0_1", Culture);

        /// <summary>Looks up a localized string similar to Apply clone cant get device info.</summary>
        public static string ApplyCloneCantGetDeviceInfo => ResourceManager.GetString("ApplyCloneCantGetDeviceInfo", Culture);

        /// <summary>Looks up a localized string similar to Apply clone cfg select file.</summary>
        public static string ApplyCloneCfgSelectFile => ResourceManager.GetString("ApplyCloneCfgSelectFile", Culture);

        /// <summary>Looks up a localized string similar to Apply clone config.</summary>
        public static string ApplyCloneConfig => ResourceManager.GetString("ApplyCloneConfig", Culture);

        /// <summary>Looks up a localized string similar to Apply clone configuration failed.</summary>
        public static string ApplyCloneConfigurationFailed => ResourceManager.GetString("ApplyCloneConfigurationFailed", Culture);

        /// <summary>Looks up a localized string similar to Apply config aborted.</summary>
        public static string ApplyConfigAborted => ResourceManager.GetString("ApplyConfigAborted", Culture);

        /// <summary>Looks up a localized string similar to Apply configuration.</summary>
        public static string ApplyConfiguration => ResourceManager.GetString("ApplyConfiguration", Culture);

        /// <summary>Looks up a localized string similar to Applying clone cfg.</summary>
        public static string ApplyingCloneCfg => ResourceManager.GetString("ApplyingCloneCfg", Culture);

        /// <summary>Looks up a localized string similar to Auto translate language.</summary>
        public static string AutoTranslateLanguage => ResourceManager.GetString("AutoTranslateLanguage", Culture);

        /// <summary>Looks up a localized string similar to Auto translate language?.</summary>
        public static string AutoTranslateLanguageQ => ResourceManager.GetString("AutoTranslateLanguageQ", Culture);

        /// <summary>Looks up a localized string similar to Checking cloud content.</summary>
        public static string CheckingCloudContent => ResourceManager.GetString("CheckingCloudContent", Culture);

        /// <summary>Looks up a localized string similar to Clone.</summary>
        public static string Clone => ResourceManager.GetString("Clone", Culture);

        /// <summary>Looks up a localized string similar to Cloud cache empty.</summary>
        public static string CloudCacheEmpty => ResourceManager.GetString("CloudCacheEmpty", Culture);

        /// <summary>Looks up a localized string similar to Cloud cache too big.</summary>
        public static string CloudCacheTooBig => ResourceManager.GetString("CloudCacheTooBig", Culture);

        /// <summary>Looks up a localized string similar to Comparing mode.</summary>
        public static string ComparingMode => ResourceManager.GetString("ComparingMode", Culture);

        /// <summary>Looks up a localized string similar to Comparing mode select cfg.</summary>
        public static string ComparingModeSelectCfg => ResourceManager.GetString("ComparingModeSelectCfg", Culture);

        /// <summary>Looks up a localized string similar to Comparison.</summary>
        public static string Comparison => ResourceManager.GetString("Comparison", Culture);

        /// <summary>Looks up a localized string similar to Config imported.</summary>
        public static string ConfigImported => ResourceManager.GetString("ConfigImported", Culture);

        /// <summary>Looks up a localized string similar to Config migrate unable to convert.</summary>
        public static string ConfigMigrateUnableToConvert => ResourceManager.GetString("ConfigMigrateUnableToConvert", Culture);

        /// <summary>Looks up a localized string similar to Config migrate value converted.</summary>
        public static string ConfigMigrateValueConverted => ResourceManager.GetString("ConfigMigrateValueConverted", Culture);

        /// <summary>Looks up a localized string similar to Config not specified.</summary>
        public static string ConfigNotSpecified => ResourceManager.GetString("ConfigNotSpecified", Culture);

        /// <summary>Looks up a localized string similar to Configuration.</summary>
        public static string Configuration => ResourceManager.GetString("Configuration", Culture);

        /// <summary>Looks up a localized string similar to Configuration applied.</summary>
        public static string ConfigurationApplied => ResourceManager.GetString("ConfigurationApplied", Culture);

        /// <summary>Looks up a localized string similar to Configuration applied failed.</summary>
        public static string ConfigurationAppliedFailed => ResourceManager.GetString("ConfigurationAppliedFailed", Culture);

        /// <summary>Looks up a localized string similar to Configuration applied with warnings.</summary>
        public static string ConfigurationAppliedWithWarnings => ResourceManager.GetString("ConfigurationAppliedWithWarnings", Culture);

        /// <summary>Looks up a localized string similar to Configuration extension description.</summary>
        public static string ConfigurationExtensionDescription => ResourceManager.GetString("ConfigurationExtensionDescription", Culture);

        /// <summary>Looks up a localized string similar to Configuration must be clone.</summary>
        public static string ConfigurationMustBeClone => ResourceManager.GetString("ConfigurationMustBeClone", Culture);

        /// <summary>Looks up a localized string similar to Configuration must be factory.</summary>
        public static string ConfigurationMustBeFactory => ResourceManager.GetString("ConfigurationMustBeFactory", Culture);

        /// <summary>Looks up a localized string similar to Continue.</summary>
        public static string Continue => ResourceManager.GetString("Continue", Culture);

        /// <summary>Looks up a localized string similar to Diagnosis info.</summary>
        public static string DiagnosisInfo => ResourceManager.GetString("DiagnosisInfo", Culture);

        /// <summary>Looks up a localized string similar to Disabled.</summary>
        public static string Disabled => ResourceManager.GetString("Disabled", Culture);

        /// <summary>Looks up a localized string similar to Download failed.</summary>
        public static string DownloadFailed => ResourceManager.GetString("DownloadFailed", Culture);

        /// <summary>Looks up a localized string similar to Download smart packet smart packet files.</summary>
        public static string DownloadSmartPacketSmartPacketFiles => ResourceManager.GetString("DownloadSmartPacketSmartPacketFiles", Culture);

        /// <summary>Looks up a localized string similar to Downloading.</summary>
        public static string Downloading => ResourceManager.GetString("Downloading", Culture);

        /// <summary>Looks up a localized string similar to Enabled.</summary>
        public static string Enabled => ResourceManager.GetString("Enabled", Culture);

        /// <summary>Looks up a localized string similar to Enabled only on wi fi.</summary>
        public static string EnabledOnlyOnWiFi => ResourceManager.GetString("EnabledOnlyOnWiFi", Culture);

        /// <summary>Looks up a localized string similar to Error.</summary>
        public static string Error => ResourceManager.GetString("Error", Culture);

        /// <summary>Looks up a localized string similar to Error create zip file.</summary>
        public static string ErrorCreateZipFile => ResourceManager.GetString("ErrorCreateZipFile", Culture);

        /// <summary>Looks up a localized string similar to Error data kind mismatch: {0}, {1}, {2}.</summary>
        public static string ErrorDataKindMismatch_0_1_2 => ResourceManager.GetString("ErrorDataKindMismatch_0_1_2", Culture);

        /// <summary>Looks up a localized string similar to Error importing configuration.</summary>
        public static string ErrorImportingConfiguration => ResourceManager.GetString("ErrorImportingConfiguration", Culture);

        /// <summary>Looks up a localized string similar to Estimated time.</summary>
        public static string EstimatedTime => ResourceManager.GetString("EstimatedTime", Culture);

        /// <summary>Looks up a localized string similar to Export config title.</summary>
        public static string ExportConfigTitle => ResourceManager.GetString("ExportConfigTitle", Culture);

        /// <summary>Looks up a localized string similar to Export configuration.</summary>
        public static string ExportConfiguration => ResourceManager.GetString("ExportConfiguration", Culture);

        /// <summary>Looks up a localized string similar to Export current title.</summary>
        public static string ExportCurrentTitle => ResourceManager.GetString("ExportCurrentTitle", Culture);

        /// <summary>Looks up a localized string similar to Export values log.</summary>
        public static string ExportValuesLog => ResourceManager.GetString("ExportValuesLog", Culture);

        /// <summary>Looks up a localized string similar to Favourites.</summary>
        public static string Favourites => ResourceManager.GetString("Favourites", Culture);

        /// <summary>Looks up a localized string similar to Go to device manager.</summary>
        public static string GoToDeviceManager => ResourceManager.GetString("GoToDeviceManager", Culture);

        /// <summary>Looks up a localized string similar to Import.</summary>
        public static string Import => ResourceManager.GetString("Import", Culture);

        /// <summary>Looks up a localized string similar to Import configuration.</summary>
        public static string ImportConfiguration => ResourceManager.GetString("ImportConfiguration", Culture);

        /// <summary>Looks up a localized string similar to Invalid content.</summary>
        public static string InvalidContent => ResourceManager.GetString("InvalidContent", Culture);

        /// <summary>Looks up a localized string similar to Language already exists.</summary>
        public static string LanguageAlreadyExists => ResourceManager.GetString("LanguageAlreadyExists", Culture);

        /// <summary>Looks up a localized string similar to Live values.</summary>
        public static string LiveValues => ResourceManager.GetString("LiveValues", Culture);

        /// <summary>Looks up a localized string similar to Load workspace title.</summary>
        public static string LoadWorkspaceTitle => ResourceManager.GetString("LoadWorkspaceTitle", Culture);

        /// <summary>Looks up a localized string similar to Local configuration already exist.</summary>
        public static string LocalConfigurationAlreadyExist => ResourceManager.GetString("LocalConfigurationAlreadyExist", Culture);

        /// <summary>Looks up a localized string similar to Login canceled.</summary>
        public static string LoginCanceled => ResourceManager.GetString("LoginCanceled", Culture);

        /// <summary>Looks up a localized string similar to Logs.</summary>
        public static string Logs => ResourceManager.GetString("Logs", Culture);

        /// <summary>Looks up a localized string similar to Missing data for target communication.</summary>
        public static string MissingDataForTargetCommunication => ResourceManager.GetString("MissingDataForTargetCommunication", Culture);

        /// <summary>Looks up a localized string similar to Missing or invalid oem ID error.</summary>
        public static string MissingOrInvalidOemIDError => ResourceManager.GetString("MissingOrInvalidOemIDError", Culture);

        /// <summary>Looks up a localized string similar to More.</summary>
        public static string More => ResourceManager.GetString("More", Culture);

        /// <summary>Looks up a localized string similar to NFC disabled.</summary>
        public static string NFCDisabled => ResourceManager.GetString("NFCDisabled", Culture);

        /// <summary>Looks up a localized string similar to Name cannot be empty.</summary>
        public static string NameCannotBeEmpty => ResourceManager.GetString("NameCannotBeEmpty", Culture);

        /// <summary>Looks up a localized string similar to New configuration.</summary>
        public static string NewConfiguration => ResourceManager.GetString("NewConfiguration", Culture);

        /// <summary>Looks up a localized string similar to No cloneable parameters found.</summary>
        public static string NoCloneableParametersFound => ResourceManager.GetString("NoCloneableParametersFound", Culture);

        /// <summary>Looks up a localized string similar to Ok.</summary>
        public static string Ok => ResourceManager.GetString("Ok", Culture);

        /// <summary>Looks up a localized string similar to Open profile.</summary>
        public static string OpenProfile => ResourceManager.GetString("OpenProfile", Culture);

        /// <summary>Looks up a localized string similar to Open workspace error checksum message.</summary>
        public static string OpenWorkspaceErrorChecksumMessage => ResourceManager.GetString("OpenWorkspaceErrorChecksumMessage", Culture);

        /// <summary>Looks up a localized string similar to Open workspace error device message.</summary>
        public static string OpenWorkspaceErrorDeviceMessage => ResourceManager.GetString("OpenWorkspaceErrorDeviceMessage", Culture);

        /// <summary>Looks up a localized string similar to Open workspace cause no alarms metrics.</summary>
        public static string OpenWorkspace_Cause_NoAlarmsMetrics => ResourceManager.GetString("OpenWorkspace_Cause_NoAlarmsMetrics", Culture);

        /// <summary>Looks up a localized string similar to Opening workspace.</summary>
        public static string OpeningWorkspace => ResourceManager.GetString("OpeningWorkspace", Culture);

        /// <summary>Looks up a localized string similar to Parameter not assume expected: {0}, {1}, {2}, {3}.</summary>
        public static string ParameterNotAssumeExpected_0_1_2_3 => ResourceManager.GetString("ParameterNotAssumeExpected_0_1_2_3", Culture);

        /// <summary>Looks up a localized string similar to Parameters.</summary>
        public static string Parameters => ResourceManager.GetString("Parameters", Culture);

        /// <summary>Looks up a localized string similar to Please check your internet connection.</summary>
        public static string PleaseCheckYourInternetConnection => ResourceManager.GetString("PleaseCheckYourInternetConnection", Culture);

        /// <summary>Looks up a localized string similar to Please wait.</summary>
        public static string PleaseWait => ResourceManager.GetString("PleaseWait", Culture);

        /// <summary>Looks up a localized string similar to Profile.</summary>
        public static string Profile => ResourceManager.GetString("Profile", Culture);

        /// <summary>Looks up a localized string similar to Profile invalid for application.</summary>
        public static string ProfileInvalidForApplication => ResourceManager.GetString("ProfileInvalidForApplication", Culture);

        /// <summary>Looks up a localized string similar to Profile selection.</summary>
        public static string ProfileSelection => ResourceManager.GetString("ProfileSelection", Culture);

        /// <summary>Looks up a localized string similar to Remove.</summary>
        public static string Remove => ResourceManager.GetString("Remove", Culture);

        /// <summary>Looks up a localized string similar to Remove configuration?.</summary>
        public static string RemoveConfigurationQ => ResourceManager.GetString("RemoveConfigurationQ", Culture);

        /// <summary>Looks up a localized string similar to Rename.</summary>
        public static string Rename => ResourceManager.GetString("Rename", Culture);

        /// <summary>Looks up a localized string similar to Retrieve dev info.</summary>
        public static string RetrieveDevInfo => ResourceManager.GetString("RetrieveDevInfo", Culture);

        /// <summary>Looks up a localized string similar to Retrieving device logs.</summary>
        public static string RetrievingDeviceLogs => ResourceManager.GetString("RetrievingDeviceLogs", Culture);

        /// <summary>Looks up a localized string similar to Save workspace text.</summary>
        public static string SaveWorkspaceText => ResourceManager.GetString("SaveWorkspaceText", Culture);

        /// <summary>Looks up a localized string similar to Save workspace title.</summary>
        public static string SaveWorkspaceTitle => ResourceManager.GetString("SaveWorkspaceTitle", Culture);

        /// <summary>Looks up a localized string similar to Set time.</summary>
        public static string SetTime => ResourceManager.GetString("SetTime", Culture);

        /// <summary>Looks up a localized string similar to Set time request.</summary>
        public static string SetTimeRequest => ResourceManager.GetString("SetTimeRequest", Culture);

        /// <summary>Looks up a localized string similar to Show diagnostic reports msg: {0}.</summary>
        public static string ShowDiagnosticReportsMsg_0 => ResourceManager.GetString("ShowDiagnosticReportsMsg_0", Culture);

        /// <summary>Looks up a localized string similar to The configuration is empty.</summary>
        public static string TheConfigurationIsEmpty => ResourceManager.GetString("TheConfigurationIsEmpty", Culture);

        /// <summary>Looks up a localized string similar to Theme.</summary>
        public static string Theme => ResourceManager.GetString("Theme", Culture);

        /// <summary>Looks up a localized string similar to Translating.</summary>
        public static string Translating => ResourceManager.GetString("Translating", Culture);

        /// <summary>Looks up a localized string similar to UOM imperial.</summary>
        public static string UOM_Imperial => ResourceManager.GetString("UOM_Imperial", Culture);

        /// <summary>Looks up a localized string similar to UOM NO.</summary>
        public static string UOM_NO => ResourceManager.GetString("UOM_NO", Culture);

        /// <summary>Looks up a localized string similar to UOM SI.</summary>
        public static string UOM_SI => ResourceManager.GetString("UOM_SI", Culture);

        /// <summary>Looks up a localized string similar to Unable to apply configuration.</summary>
        public static string UnableToApplyConfiguration => ResourceManager.GetString("UnableToApplyConfiguration", Culture);

        /// <summary>Looks up a localized string similar to Unable to download content.</summary>
        public static string UnableToDownloadContent => ResourceManager.GetString("UnableToDownloadContent", Culture);

        /// <summary>Looks up a localized string similar to Unable to get parameter: {0}.</summary>
        public static string UnableToGetParameter_0 => ResourceManager.GetString("UnableToGetParameter_0", Culture);

        /// <summary>Looks up a localized string similar to Unable to open workspace.</summary>
        public static string UnableToOpenWorkspace => ResourceManager.GetString("UnableToOpenWorkspace", Culture);

        /// <summary>Looks up a localized string similar to Unable to read parameters retry.</summary>
        public static string UnableToReadParametersRetry => ResourceManager.GetString("UnableToReadParametersRetry", Culture);

        /// <summary>Looks up a localized string similar to Unable to set parameter: {0}.</summary>
        public static string UnableToSetParameter_0 => ResourceManager.GetString("UnableToSetParameter_0", Culture);

        /// <summary>Looks up a localized string similar to Untagged.</summary>
        public static string Untagged => ResourceManager.GetString("Untagged", Culture);

        /// <summary>Looks up a localized string similar to Unzip failed.</summary>
        public static string UnzipFailed => ResourceManager.GetString("UnzipFailed", Culture);

        /// <summary>Looks up a localized string similar to Update firmware mandatory.</summary>
        public static string UpdateFirmwareMandatory => ResourceManager.GetString("UpdateFirmwareMandatory", Culture);

        /// <summary>Looks up a localized string similar to Value.</summary>
        public static string Value => ResourceManager.GetString("Value", Culture);

        /// <summary>Looks up a localized string similar to Waiting before verify: {0}.</summary>
        public static string WaitingBeforeVerify_0 => ResourceManager.GetString("WaitingBeforeVerify_0", Culture);

        /// <summary>Looks up a localized string similar to Wrong password.</summary>
        public static string WrongPassword => ResourceManager.GetString("WrongPassword", Culture);
    }
}
