/*
 * Loads a simulated legacy device through MobileWorkspace over Modbus TCP. The first test sets two
 * registers, loads, and waits up to five seconds for the profile's parameter values to match. The
 * second builds a device without commissioning info and expects the load to fail with the
 * unable-to-load message. Each DeviceWorkspace is disposed at the end of its using block, which
 * ends that simulated device.
 */
using System;
using System.Linq;
using System.Threading;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using Xunit;

namespace ObvaVex.Tests.Mobile
{
    [Collection("IoC")]
    public class MobileWorkspaceTests
    {
        [Fact]
        public void LoadsALegacyDeviceOverModbusTcpAndReadsItsParameters()
        {
            using (var device = new DeviceWorkspace())
            {
                device.SetRegister(DeviceWorkspace.SetpointRegister, 300);
                device.SetRegister(DeviceWorkspace.LimitRegister, -7);

                Assert.True(device.Load(), string.Join(" | ", DeviceWorkspace.Messages));

                MobileWorkspace workspace = MobileWorkspace.Current;
                Assert.Equal("Chiller", workspace.CurrentCommissioningInfo.Info.Name);
                // The profile's values follow the watches, which read the device asynchronously: wait for them.
                var expected = new[] { ("Limit", "-7"), ("Setpoint", "300") };
                Func<(string, string)[]> values = () => workspace.ActiveProfile.Parameters.Select(p => (p.Name, p.Value)).OrderBy(p => p.Name).ToArray();
                // SpinUntil only waits, for up to five seconds; the Assert after it reports the
                // actual values if they never matched.
                SpinWait.SpinUntil(() => values().SequenceEqual(expected), TimeSpan.FromSeconds(5));
                Assert.Equal(expected, values());
            }
        }

        [Fact]
        public void ClosesAndSaysSoWhenTheDeviceHasNoCommissioningInfoAndNoPackageHoldsOne()
        {
            using (var device = new DeviceWorkspace(withCommissioningInfo: false))
            {
                Assert.False(device.Load());
                Assert.Contains(ApplicaStrings.UnableToLoadWorkspace, DeviceWorkspace.Messages);
            }
        }
    }
}
