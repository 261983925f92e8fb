/*
 * Tests MobileSettingsService as the IRegistryService. Values of different types are stored and
 * written to the settings file, then read by a fresh instance as the type the caller asks for. A
 * read for a missing key, or for a stored value of another type, returns false and hands back the
 * given default. Removing a single key reports whether it was present, and GetKeys lists what
 * remains.
 */
using System;
using System.IO;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Components.Services;
using Xunit;
using Container = ObvaVex.IoC.Instance;

namespace ObvaVex.Tests.Mobile
{
    [Collection("IoC")]
    public class MobileSettingsServiceTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public MobileSettingsServiceTests()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            Container.Reset();
            Container.Register<IPlatformService, DefaultPlatformService>();
            Container.Register<IRegistryService, MobileSettingsService>(true);
        }

        public void Dispose()
        {
            Container.Reset();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void KeepsTypedValuesInTheSettingsFile()
        {
            var registry = Container.Resolve<IRegistryService>();
            Assert.True(registry.TrySetValue("DarkTheme", ThemeEnum.Dark));
            Assert.True(registry.TrySetValue("AutoConnect", true));
            Assert.True(registry.TrySetValue("ContentTenant", "tenant.example"));
            Assert.True(registry.TrySetValue("ContentUpdateCheck", 3));
            // The sets alone have created the file; no explicit save is called.
            Assert.True(File.Exists(MobileSettingsService.SettingsFilePath));

            // Another instance reading the file again sees the same values, each as the type it is asked for.
            ((MobileSettingsService)Container.Resolve<IRegistryService>()).Load();
            var reread = new MobileSettingsService();
            // ThemeEnum.Light is the default that would come back if the key could not be read as
            // a ThemeEnum.
            Assert.True(reread.TryGetValue("DarkTheme", out ThemeEnum theme, ThemeEnum.Light));
            Assert.Equal(ThemeEnum.Dark, theme);
            Assert.True(reread.TryGetValue("AutoConnect", out bool autoConnect, false) && autoConnect);
            Assert.True(reread.TryGetValue("ContentUpdateCheck", out int check, 0));
            Assert.Equal(3, check);

            // A missing key or a value that is not of the type asked for gives the default.
            Assert.False(reread.TryGetValue("ContentTenant", out int notANumber, 7));
            Assert.Equal(7, notANumber);
            Assert.False(reread.TryGetValue("Missing", out string missing, "none"));
            Assert.Equal("none", missing);

            // After this call and the single Remove below, only ContentUpdateCheck is left.
            reread.RemoveMultiple(new[] { "AutoConnect", "ContentTenant" });
            Assert.True(reread.Remove("DarkTheme"));
            // Removing the same key a second time returns false, since it is already gone.
            Assert.False(reread.Remove("DarkTheme"));
            Assert.Equal(new[] { "ContentUpdateCheck" }, reread.GetKeys());
        }
    }
}
