/*
 * Holds a three-part version number and writes it as text.
 */
namespace ObvaVex.Targeting
{
    /// <summary>A major.minor.build version.</summary>
    public class VersionInfo
    {
        public int Major { get; }
        public int Minor { get; }
        public int Build { get; }

        public VersionInfo(int major, int minor, int build)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        /// <summary>
        /// Writes Major 1, Minor 2, Build 3 as "1.2.3".
        /// </summary>
        public override string ToString() => $"{Major}.{Minor}.{Build}";
    }
}
