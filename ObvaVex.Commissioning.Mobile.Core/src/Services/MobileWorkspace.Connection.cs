using System.IO;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Targeting.Messages;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// The connection of the runtime protocol to a device (the standard branch of the connection page).
    /// </summary>
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        private readonly object targetsSync = new object();
        private bool targetsInitialized;

        /// <summary>
        /// Loads the targets of the user (once per process) into <see cref="WorkspaceManagerViewModel.TargetsManager"/>.
        /// </summary>
        public void EnsureTargetsInitialized()
        {
            lock (targetsSync)
            {
                if (targetsInitialized || TargetsManager == null)
                    return;

                Directory.CreateDirectory(CommissioningConstants.TargetsDir);
                TargetsManager.Initialize(PathUtils.Combine(CommissioningConstants.TargetsDir, TargetingConstants.UserTargetsFileName));
                targetsInitialized = true;
            }
        }

        /// <summary>
        /// Makes the target <paramref name="name"/> the active one, connects its CommMaster (Frames encapsulation) over
        /// <paramref name="channel"/> (e.g. Bluetooth LE), or over TCP to <paramref name="host"/>:<paramref name="port"/>
        /// when <paramref name="channel"/> is null, and announces the connection, so that the workspace loads from the device.
        /// </summary>
        /// <returns><c>true</c> if the device is connected.</returns>
        public bool ConnectDeviceTarget(string name, CommTypes commType, ICommChannel channel, string host, int port, byte modbusNode)
        {
            EnsureTargetsInitialized();
            if (TargetsManager == null)
                return false;

            if (TargetsManager.ActiveTarget is RuntimeTarget previous && previous.OnLine && previous.Name != name)
                previous.Disconnect();

            if (!(TargetsManager.GetOrAddTarget(name, true) is RuntimeTarget target))
                return false;

            if (target.OnLine)
                target.Disconnect();

            target.CommType = commType;
            target.Encapsulation = CommEncapsulationTypes.Frames;
            target.ModbusNode = modbusNode;
            target.Channel = channel;
            if (channel == null)
            {
                target.Address = host;
                target.Port = port;
            }

            if (!target.Connect())
                return false;

            Messenger.Instance.Send(new TargetMessage(TargetOperation.Connection, target));
            return true;
        }

        /// <summary>
        /// Closes the link of the active target, when it is on line, and announces the disconnection, so that the device
        /// status loop and the monitoring stop.
        /// </summary>
        public void DisconnectDeviceTarget()
        {
            if (!(TargetsManager?.ActiveTarget is RuntimeTarget target) || !target.OnLine)
                return;

            target.Disconnect();
            Messenger.Instance.Send(new TargetMessage(TargetOperation.AfterDisconnection, target));
        }
    }
}
