/*
 * Connects to a local Controller.ControllerServer through the Bluetooth LE path. The environment
 * variable OBVAVEX_BLE_DEVICES pairs a device name with the server's address, and a scan must
 * report that device. A RuntimeTarget on a CommChannelBluetoothLE channel then writes two bytes to
 * the Retain segment and reads them back.
 */
using System;
using System.Reactive.Linq;
using ObvaVex.Communication;
using ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using Plugin.BluetoothLE;
using Xunit;

namespace ObvaVex.Tests.Communication
{
    [Collection("IoC")]
    public class BluetoothTargetTests
    {
        [Fact]
        public void ConnectsToAScannedDeviceOverBluetoothAndReadsItsMemory()
        {
            using (var server = new Controller.ControllerServer())
            {
                server.Start();
                Environment.SetEnvironmentVariable("OBVAVEX_BLE_DEVICES", $"Boiler=127.0.0.1:{server.Port}");
                try
                {
                    // Waits for the first scan result; Timeout throws if none arrives within 10
                    // seconds.
                    IScanResult found = CrossBleAdapter.Current.Scan().Take(1).Timeout(TimeSpan.FromSeconds(10)).Wait();
                    Assert.Equal("Boiler", found.AdvertisementData.LocalName);

                    var channel = new CommChannelBluetoothLE();
                    Assert.Equal(Err.Ok, channel.Connect(found.Device));

                    var target = new RuntimeTarget("Boiler") { CommType = CommTypes.Bluetooth, Encapsulation = CommEncapsulationTypes.Frames, Channel = channel };
                    Assert.True(target.Connect());
                    uint address = target.SegmentAddress[SegmentKind.Retain];
                    // SetMemory and GetMemory return an error text, where null or empty means
                    // success.
                    Assert.True(string.IsNullOrEmpty(target.Master.SetMemory(address, 2, new byte[] { 0x12, 0x34 })));
                    Assert.True(string.IsNullOrEmpty(target.Master.GetMemory(address, 2, out byte[] read)));
                    Assert.Equal(new byte[] { 0x12, 0x34 }, read);
                    target.Disconnect();
                }
                finally
                {
                    // Cleared in finally so the variable does not outlive the test.
                    Environment.SetEnvironmentVariable("OBVAVEX_BLE_DEVICES", null);
                }
            }
        }
    }
}
