/*
 * Runs a full legacy connection against an in-process Modbus TCP controller server. The test saves
 * a commissioning info as an .stc file, wraps it with DeviceWorkspace.CompressedBlock and has the
 * server serve it as file 11. LegacyManager then connects, identifies the slave, loads its
 * commands, reads the commissioning info back and writes a register through a ModbusWatch. The
 * constructor and Dispose give each run its own config folder and a reset IoC container, which is
 * why the class joins the shared "IoC" collection so no two such tests run at once.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using K4os.Compression.LZ4;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Services;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using Xunit;
using Container = ObvaVex.IoC.Instance;

namespace ObvaVex.Tests.Mobile
{
    [Collection("IoC")]
    public class LegacyManagerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public LegacyManagerTests()
        {
            Directory.CreateDirectory(folder);
            // Sets XDG_CONFIG_HOME to the temporary folder so configuration looked up through the
            // environment stays inside it and is deleted with it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            Container.Reset();
            Container.Register<IPlatformService, DefaultPlatformService>();
        }

        public void Dispose()
        {
            Container.Reset();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ReadsTheDeviceOverModbusTcpAndWritesARegister()
        {
            var info = new CommissioningInfo
            {
                Info = new ApplicationInfo { Name = "Chiller", Version = "1.2.3" },
                Parameters = new[] { new ParameterInfo { Name = "Setpoint", DataKind = DataKind.INT } },
            };
            string stc = Path.Combine(folder, "info.stc");
            info.Save(stc);
            string file11 = Path.Combine(folder, "file11.bin");
            File.WriteAllBytes(file11, DeviceWorkspace.CompressedBlock(File.ReadAllBytes(stc)));

            // Port 0 asks for any free port; the one chosen is read back from server.Port for the
            // connection.
            var settings = new Controller.ControllerSettings { Port = 0 };
            settings.Files[11] = file11;
            using (var server = new Controller.ControllerServer(settings))
            {
                server.Start();
                var legacy = new LegacyManager();
                Assert.Equal(Err.Ok, legacy.Connect(new CommChannelTcp { TcpConfig = new TcpCfg { HostName = server.Host, HostPort = server.Port } }));

                var slave = legacy.GetReportSlaveID(1);
                // The project id in the slave's optional section must match the one the server's
                // device was built with.
                Assert.Equal(server.Device.ProjectId, slave.Data.OptionalSections.OfType<ApplicaOptionalSection>().Single().ProjectID);
                legacy.Load(new ModbusCommandsInfo(), slave.SlaveAddress, false);

                // A null return means no error; the info itself comes back through the out
                // parameter.
                Assert.Null(legacy.GetCommissioningInfo(out CommissioningInfo read, 1));
                Assert.Equal("Chiller", read.Info.Name);
                Assert.Null(ModbusManager.ReadFileRecord(legacy.ModbusMaster, 1, 3000, 0, 1));

                // Min and Max bound what Write accepts: 1234 lies within -500..5000 and is written
                // and read back, while 6000 is above Max, so Write returns false.
                var setpoint = new ModbusWatch(legacy.ModbusManager, new ParameterInfo { Name = "Setpoint", DataKind = DataKind.INT, Min = "-500", Max = "5000" },
                    new ParameterLayoutInfo { Name = "Setpoint", Kind = 2, Offset = 10 });
                Assert.True(setpoint.Write(new ValueUnion(1234L)));
                Assert.True(setpoint.Read(out ValueUnion? value));
                Assert.Equal(1234, value?.LINT);
                Assert.False(setpoint.Write(new ValueUnion(6000L)));

                // Disconnect is given null and must still return Ok.
                Assert.Equal(Err.Ok, legacy.Disconnect(null));
            }
        }
    }
}
