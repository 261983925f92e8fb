/*
 * Checks that a device whose parameter has a unit makes the app ask for a unit system on
 * connection when none is stored, and that the registry keeps the choice.
 */
using System;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using Xunit;
using static ObvaVex.Tests.App.BrandDevice;
using ParameterInfo = ObvaVex.Targeting.ParameterInfo;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// The units values are shown in: the first run leaves them unchosen, and connecting a device whose parameters have
    /// units asks for them.
    /// </summary>
    [Collection("IoC")]
    public class UnitsTests : IDisposable
    {
        private readonly BrandDevice device = new BrandDevice(new[] { Temperature() }, deviceId: 0x0000ABCD12345678UL);

        public void Dispose() => device.Dispose();

        private static (ParameterInfo, ParameterLayoutInfo) Temperature()
        {
            // Register 10, with a Celsius unit so that connecting triggers the units question.
            var temperature = Parameter("Temperature", 10);
            temperature.Item1.UoM = "DEGREE_CELSIUS";
            temperature.Item1.UomSymbol = "°C";
            return temperature;
        }

        [Fact]
        public void AConnectionWithNoUnitsChosenAsksForThemAndKeepsTheChoice()
        {
            device.FirstStart("Thermo");
            var registry = Resolve<IRegistryService>();
            // No ContentUoM entry after the first run, which is the precondition for the question.
            Assert.False(registry.TryGetValue("ContentUoM", out string _));

            device.ConnectOverWifi();
            device.App.Choose(CommissioningStrings.UOM_SI);

            // The choice of SI is stored under ContentUoM.
            AppHost.WaitFor(() => registry.TryGetValue("ContentUoM", out string zone) && zone == "SI", device.App.Seen);
        }
    }
}
