/*
 * Checks that INIFile saves and reads back its data: keys match without regard to case, sections
 * keep their order, and typed reads fall back to the given default.
 */
using System.IO;
using ObvaVex.Utils;
using Xunit;

namespace ObvaVex.Tests.Framework
{
    public class INIFileTests
    {
        [Fact]
        public void WritesSectionsAndKeysAndReadsThemBack()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");
            try
            {
                var ini = new INIFile(null);
                ini.Add("HEADER", "DeviceName", "first");
                // The same key in another case replaces the first value, leaving one entry.
                ini.Add("HEADER", "devicename", "second");
                ini.Add("ENABLE", "FirmwareUpdate", "true");
                ini.Save(path);

                var read = new INIFile(path);
                Assert.Equal(new[] { "HEADER", "ENABLE" }, read.Sections);
                Assert.Single(read["HEADER"]);
                Assert.Equal("second", read.GetField<string>("HEADER", "DeviceName"));
                Assert.True(read.GetField("ENABLE", "FirmwareUpdate", false));
                Assert.Equal(7, read.GetField("ENABLE", "Missing", 7));
                // "second" cannot be read as a bool, so the default comes back.
                Assert.False(read.GetField("HEADER", "DeviceName", false));
                Assert.True(read.Remove("HEADER"));
                Assert.False(read.SectionExists("HEADER"));
            }
            finally
            {
                // File.Delete does not throw when the file was never written.
                File.Delete(path);
            }
        }
    }
}
