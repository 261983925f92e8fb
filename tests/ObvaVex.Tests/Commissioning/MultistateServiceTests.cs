/*
 * Writes three semicolon-separated files to a temporary folder: enum values with their keys,
 * parameters with their enum, and each key's text per language. It loads them into a
 * MultistateService, checks translation both ways under an Italian UI culture, and then checks
 * that Unload forgets everything.
 */
using System;
using System.Globalization;
using System.IO;
using ObvaVex.Commissioning.Services;
using ObvaVex.Targeting;
using Xunit;

namespace ObvaVex.Tests.Commissioning
{
    [Collection("IoC")]
    public class MultistateServiceTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "multistate-" + Guid.NewGuid().ToString("N"));

        public MultistateServiceTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void MultistateService_gives_the_texts_of_the_values()
        {
            var culture = CultureInfo.DefaultThreadCurrentUICulture;
            // The default UI culture is process-wide, so the finally block restores it.
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("it-IT");
            try
            {
                File.WriteAllText(Path.Combine(folder, "enums.csv"), "Enum;Value;Key\nMode;0;M_OFF\nMode;1;M_ON\n");
                // Par2 names an enum that enums.csv lacks, so it has no multistate.
                File.WriteAllText(Path.Combine(folder, "vars.csv"), "Par1;Mode\nPar2;Missing\n");
                File.WriteAllText(Path.Combine(folder, "descr_main.csv"), "Key;en;it\nM_OFF;Off;Spento\nM_ON;On;\n");
                var service = new MultistateService();

                service.Load(folder);

                Assert.True(service.HasMultistate("Par1"));
                Assert.False(service.HasMultistate("Par2"));
                Assert.Equal("Spento", service.GetEnumFromValue("Par1", "0", DataKind.INT));
                // "1.0" still finds value 1, and M_ON's empty Italian text falls back to the
                // English "On".
                Assert.Equal("On", service.GetEnumFromValue("Par1", "1.0", DataKind.INT));
                // A value with no entry comes back exactly as given.
                Assert.Equal("7", service.GetEnumFromValue("Par1", "7", DataKind.INT));
                Assert.Equal("0", service.GetValueFromEnum("Par1", "Spento"));

                service.Unload();
                Assert.False(service.HasMultistate("Par1"));
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentUICulture = culture;
            }
        }
    }
}
