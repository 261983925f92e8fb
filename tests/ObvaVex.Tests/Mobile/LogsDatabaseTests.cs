/*
 * Tests the SQL log store through ILogsDbService, with a ConversionService for unit display. Three
 * samples for one device are saved: two from ten days ago, in Celsius and millimetres, and one
 * seven months old. A period query must return only the first. Its text must follow the conversion
 * zone chosen afterwards, and DeleteOldItems must remove just the old sample. Dispose closes the
 * SQL connection before the folder is deleted.
 */
using System;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Services;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using Xunit;
using Container = ObvaVex.IoC.Instance;

namespace ObvaVex.Tests.Mobile
{
    [Collection("IoC")]
    public class LogsDatabaseTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public LogsDatabaseTests()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            Container.Reset();
            Container.Register<IPlatformService, DefaultPlatformService>();
            Container.Register<ConversionService>(true);
            Container.Register<ILogsDbService, LogsDatabase>(true);
        }

        public void Dispose()
        {
            // Wait blocks until the asynchronous close has finished, so the folder is not deleted
            // while the connection is still open.
            Container.Resolve<ILogsDbService>().CloseSQLConnection().Wait();
            Container.Reset();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void KeepsLogSamplesPerDeviceAndShowsThemInTheChosenUnits()
        {
            var db = Container.Resolve<ILogsDbService>();
            // Noon UTC ten days ago, well inside the six-month retention checked below.
            DateTime t0 = DateTime.SpecifyKind(DateTime.UtcNow.Date.AddDays(-10).AddHours(12), DateTimeKind.Utc);
            var celsius = UnitOfMeasure.Parse("DEGREE_CELSIUS");
            // SaveItemsAsync returns the number of items stored, here 3.
            Assert.Equal(3, db.SaveItemsAsync(new[]
            {
                new LogItem(t0, new ValueUnion(21.5), DataKind.REAL, celsius, null) { VarName = "Temp", DeviceUUID = "DEV1" },
                new LogItem(t0.AddHours(1), new ValueUnion(1000L), DataKind.DINT, UnitOfMeasure.Parse("MILLIMETER"), null) { VarName = "Level", DeviceUUID = "DEV1" },
                new LogItem(DateTime.UtcNow.AddMonths(-7), new ValueUnion(1L), DataKind.DINT, null, null) { VarName = "Old", DeviceUUID = "DEV1" },
            }).Result);

            // The window runs from one minute before t0 to thirty minutes after: the Level sample
            // at t0 plus one hour and the old sample fall outside, so only Temp is returned.
            var period = db.GetItemsForDeviceForPeriodAsync("DEV1", t0.AddMinutes(-1), t0.AddMinutes(30)).Result;
            LogItem temperature = Assert.Single(period);
            Assert.Equal(t0, temperature.Date);
            Assert.Equal("21.5", temperature.ConvertedTextValue);
            Assert.Equal("°C", temperature.UomSymbol);

            var conversion = Container.Resolve<ConversionService>();
            // Switching the zone changes the text of an item already fetched: 21.5 °C reads as
            // 70.7 °F (21.5 × 9/5 + 32 = 70.7).
            conversion.ConversionZone = conversion.AvailableZones.First(zone => zone.Id == "Imperial");
            Assert.Equal("70.7", temperature.ConvertedTextValue);
            Assert.Equal("°F", temperature.UomSymbol);

            // Samples older than six months go; the others stay.
            Assert.True(db.DeleteOldItems().Result);
            // Sorted by name because the order of the returned items is not part of the check.
            Assert.Equal(new[] { "Level", "Temp" }, db.GetItemsForDeviceAsync("DEV1").Result.Select(item => item.VarName).OrderBy(name => name));
            // A device with no saved samples reports false.
            Assert.False(db.HasLogsForDevice("DEV2").Result);
        }
    }
}
