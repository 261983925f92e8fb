/*
 * Runs a RuntimeTarget against a local Controller.ControllerServer over TCP. It covers a memory
 * write and read-back with and without frame encapsulation, the loss of the session after the
 * device resets it, a refused command and a refused connection. Each test starts its own server,
 * so no device state carries over between tests.
 */
using System.Linq;
using ObvaVex.Communication;
using ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Targeting;
using Xunit;

namespace ObvaVex.Tests.Communication
{
    public class RuntimeTargetTests
    {
        /// <summary>
        /// Runs once for each encapsulation type.
        /// </summary>
        [Theory]
        [InlineData(CommEncapsulationTypes.Frames)]
        [InlineData(CommEncapsulationTypes.None)]
        public void ConnectsOverTcpAndWritesAndReadsBackMemory(CommEncapsulationTypes encapsulation)
        {
            using (var server = new Controller.ControllerServer())
            {
                server.Start();
                var target = new RuntimeTarget("board") { CommType = CommTypes.TcpIp, Encapsulation = encapsulation, Address = "127.0.0.1", Port = server.Port };
                Assert.True(target.Connect());
                try
                {
                    // Connecting takes over the device's current session id.
                    Assert.Equal(server.Device.SessionId, target.Master.SessionID);
                    uint address = target.SegmentAddress[SegmentKind.Memory];
                    // Each byte is i * 7 truncated to a byte: i = 37 gives 259, stored as 3, so
                    // the pattern is not a plain count.
                    byte[] data = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();

                    Assert.True(string.IsNullOrEmpty(target.Master.SetMemory(address, (uint)data.Length, data)));
                    Assert.True(string.IsNullOrEmpty(target.Master.GetMemory(address, (uint)data.Length, out byte[] read)));
                    Assert.Equal(data, read);
                    // The device holds the plain bytes: the XOR of the link is undone on its side.
                    Assert.Equal(data, server.Device.Memory.Skip((int)(address - Controller.ControllerDevice.BaseAddress)).Take(data.Length));
                }
                finally
                {
                    target.Disconnect();
                }
            }
        }

        [Fact]
        public void ALostSessionAndARefusedCommandReachTheCaller()
        {
            using (var server = new Controller.ControllerServer())
            {
                server.Start();
                var target = new RuntimeTarget("board") { CommType = CommTypes.TcpIp, Encapsulation = CommEncapsulationTypes.Frames, Address = "127.0.0.1", Port = server.Port };
                Assert.True(target.Connect());
                uint address = target.SegmentAddress[SegmentKind.Memory];

                // After the device restarted, the old session is refused and the master knows it is no longer connected.
                bool lost = false;
                target.Master.OnConnectionLost += (sender, args) => lost = true;
                server.Device.ResetSession();
                // The read with the old session fails, and the lines after it show that the
                // failure also drops the connection, raises OnConnectionLost and takes the target
                // off line.
                Assert.False(string.IsNullOrEmpty(target.Master.GetMemory(address, 4, out _)));
                Assert.False(target.Master.IsConnected());
                Assert.True(lost);
                Assert.False(target.OnLine);

                // Connecting again picks up the session the device now has, and reads work again.
                Assert.True(target.Connect());
                Assert.Equal(server.Device.SessionId, target.Master.SessionID);
                Assert.True(string.IsNullOrEmpty(target.Master.GetMemory(address, 4, out _)));

                // A command the device does not know is refused; the link stays up.
                Assert.False(string.IsNullOrEmpty(target.Master.StartApp(default)));
                Assert.True(target.Master.IsConnected());
                target.Disconnect();
            }
        }

        [Fact]
        public void ARefusedConnectionIsAnError()
        {
            var target = new RuntimeTarget("nobody") { CommType = CommTypes.TcpIp, Encapsulation = CommEncapsulationTypes.Frames, Address = "127.0.0.1", Port = 1 };
            // Connect reports the failure by returning false and leaves the target off line.
            Assert.False(target.Connect());
            Assert.False(target.OnLine);
        }
    }
}
