/*
 * Checks that ConfigurationManager writes a configuration's values into a device's memory, and
 * that it refuses the whole configuration when one value breaks its limits. The constructor starts
 * a local Controller.ControllerServer, connects a RuntimeTarget to it over TCP with frames, loads
 * a two-parameter workspace, and binds each parameter's watch to the target at its layout
 * position. xUnit builds a new instance for each test, so every test meets a fresh server, and the
 * assertions read that server's memory directly.
 */
using System;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Communication;
using ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using Xunit;

namespace ObvaVex.Tests.Commissioning
{
    public class ConfigurationManagerTests : IDisposable
    {
        private readonly Controller.ControllerServer server = new Controller.ControllerServer();
        private readonly RuntimeTarget target;
        private readonly Workspace workspace = new Workspace();

        public ConfigurationManagerTests()
        {
            server.Start();
            // The port is read from the started server, so Start must run first.
            target = new RuntimeTarget("board") { CommType = CommTypes.TcpIp, Encapsulation = CommEncapsulationTypes.Frames, Address = "127.0.0.1", Port = server.Port };
            Assert.True(target.Connect());

            // The application of the device: two parameters and where they lie in its memory.
            var info = new CommissioningInfo
            {
                Info = new ApplicationInfo { Name = "Oven" },
                Parameters = new[]
                {
                    new ParameterInfo { Name = "SetPoint", DataKind = DataKind.INT, Min = "-10", Max = "90", DefaultValue = "20" },
                    new ParameterInfo { Name = "Enabled", DataKind = DataKind.BOOL },
                },
                Layouts = new[]
                {
                    new CommissioningLayoutInfo
                    {
                        Name = CommissioningInfo.ParametersLayoutName,
                        Parameters = new[]
                        {
                            new ParameterLayoutInfo { Name = "SetPoint", Segment = SegmentKind.Memory, Offset = 4 },
                            new ParameterLayoutInfo { Name = "Enabled", Segment = SegmentKind.Memory, Offset = 8, Bit = 3 },
                        },
                    },
                },
            };
            Assert.Equal(Components.Resources.Errs.Ok, workspace.Load(WorkspaceConverter.ToWorkspaceData(info)));
            // Every parameter named in the parameters layout gets a ParameterWatch; DeviceBytes
            // later reads its address back from that watch.
            foreach (ParameterLayoutInfo layout in info.GetLayout(CommissioningInfo.ParametersLayoutName).Parameters)
            {
                Parameter parameter = workspace.GetParameter(layout.Name);
                parameter.Watch = new ParameterWatch(target, parameter.Data, layout);
            }
        }

        public void Dispose()
        {
            target.Disconnect();
            server.Dispose();
        }

        private Configuration MakeConfiguration(string setPoint, string enabled)
        {
            var data = new ConfigurationData("Summer")
            {
                Type = ConfigurationType.Personal,
                Parameters = new[] { new ParameterData("SetPoint") { Value = setPoint }, new ParameterData("Enabled") { Value = enabled } },
            };
            return new Configuration(data, workspace);
        }

        private byte[] DeviceBytes(string name, int count)
        {
            var watch = (RuntimeWatch)workspace.GetParameter(name).Watch;
            var bytes = new byte[count];
            // The watch holds an absolute device address; subtracting BaseAddress turns it into an
            // index into the server's memory array.
            Array.Copy(server.Device.Memory, (int)(watch.Address - Controller.ControllerDevice.BaseAddress), bytes, 0, count);
            return bytes;
        }

        [Fact]
        public void AppliesAConfigurationToTheDeviceAndVerifiesIt()
        {
            var manager = new ConfigurationManager();
            // Verification runs with no delay, and the first error stops the apply.
            manager.Init(verify: true, verifyDelay: 0, stopOnError: true, smartApply: false);

            // The diagnostics are joined into the failure message, so a failed apply shows why.
            Assert.True(manager.ApplyConfiguration(MakeConfiguration("42", "TRUE")), string.Join("; ", manager.Diagnostics));
            Assert.False(manager.Diagnostics.HasErrorsOrWarnings);
            // SetPoint is an INT taking two bytes; BitConverter uses the machine's byte order, so
            // on a little-endian machine 42 is expected as 2A 00.
            Assert.Equal(BitConverter.GetBytes((short)42), DeviceBytes("SetPoint", 2));
            // Enabled lies in bit 3 of its byte: the mask 1 << 3 = 8 keeps only that bit, so the
            // other bits of the byte go unchecked.
            Assert.Equal(1 << 3, DeviceBytes("Enabled", 1)[0] & (1 << 3));
        }

        [Fact]
        public void RefusesAValueOutsideItsLimitsAndWritesNothing()
        {
            var manager = new ConfigurationManager();
            manager.Init(verify: true, verifyDelay: 0, stopOnError: true, smartApply: false);

            // 500 is above SetPoint's Max of 90.
            Assert.False(manager.ApplyConfiguration(MakeConfiguration("500", "TRUE")));
            Assert.True(manager.Diagnostics.HasErrors);
            Assert.Equal(new byte[2], DeviceBytes("SetPoint", 2));
            // Enabled's in-range TRUE was not written either: with stopOnError, the refused value
            // stops the whole configuration before any write reaches the device.
            Assert.Equal(0, DeviceBytes("Enabled", 1)[0]);
        }
    }
}
