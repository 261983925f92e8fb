
/*
 * Shared constants: a reboot retry count and timeout, extensions for commissioning, language and
 * tar files, the simulator target name, the user and default target XML file names, and
 * version-control folder names.
 */
namespace ObvaVex.Targeting
{
    public static class TargetingConstants
    {
        public const int RetryReboot = 20;
        public const int TimeoutReboot = 3;

        #region Files

        public const string CommissioningFileExtension = ".stc";

        public const string LanguageFileExtension = ".stlang";

        public const string TarArchiveExtension = ".tar";

        public const string SimulatorTargetName = "PC-Simulator";

        public const string UserTargetsFileName = "UserTargets.xml";

        public const string DefaultTargetsFileName = "DefaultTargets.xml";

        public const string SVNSubversionFolder = ".svn";

        public const string HGSubversionFolder = ".hg";

        public const string GITSubversionFolder = ".git";

        #endregion
    }
}
