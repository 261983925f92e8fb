using ObvaVex.Compression;
using ObvaVex.Services;
using ObvaVex.Components.Entities;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ObvaVex.Components.Services;
using ObvaVex.Security;
using ObvaVex.Communication.Resources;
using ObvaVex.Communication.CommMasterTypes;
using ArrayExtensions = ObvaVex.Communication.Extensions.ArrayExtensions;
using StreamExtensions = ObvaVex.Communication.Extensions.StreamExtensions;

namespace ObvaVex.Communication
{
    /// <summary>
    /// It's the main class for managing the application communication. It takes into account encapsulation, it's generic
    /// </summary>
    public class CommMaster : DisposableEntity, ICommMaster
    {
        /// <summary>
        /// Raised by Connect once RT info has been read and, when the device requires it, password
        /// validation has passed; encapsulation, compatibility or security failures return before
        /// it fires.
        /// </summary>
        public event EventHandler OnConnection;
        /// <summary>
        /// Raised from OnDisconnectProto, the callback that Connect hands to Proto.Connect, when
        /// the protocol layer reports that the link dropped.
        /// </summary>
        public event EventHandler OnConnectionLost;
        /// <summary>
        /// Raised by Disconnect after Proto.Disconnect, whatever error that call returned.
        /// </summary>
        public event EventHandler OnConnectionClose;

        /// <summary>
        /// Occurs when a transmission is completed.
        /// </summary>
        public event EventHandler<Err> OnTransmission;

        /// <summary>
        /// Holds the last ProjectInfo decoded by GetProjectInfo.
        /// </summary>
        private ProjectInfo projectInfo = null;
        /// <summary>
        /// Cached application state: GetProjectInfo sets NotPresent or Runnnig from the project
        /// Guid, and commands that may change the application (TaskCommand, StartApp, connecting,
        /// disconnecting and some failure paths) reset it to Unknown so that IsAppRunning asks the
        /// device again.
        /// </summary>
        private TargetAppStatus targetAppStatus = TargetAppStatus.Unknown;
        /// <summary>
        /// Mode passed to the latest StartProfiling call, stored even when that call failed;
        /// GetProfiling reports it back without asking the device.
        /// </summary>
        private ProfilingMode profilingMode = ProfilingMode.FullProfiling;

        /// <summary>
        /// Feature set that Connect writes to the device through SetRTOption with
        /// RTOptions.ControllerFeatures after a successful compatibility check.
        /// </summary>
        ControllerFeatures controllerFeatures = ControllerFeatures.ControllerIsGod;

        /// <summary>
        /// Address and size pair whose private setters fix both values at construction.
        /// </summary>
        private class MemoryAreaInfo
        {
            public uint Address { get; private set; }
            public uint Size { get; private set; }

            public MemoryAreaInfo(uint address, uint size)
            {
                Address = address;
                Size = size;
            }
        }

        /// <summary>
        /// Forward-only cursor over a response buffer: each read consumes bytes from pos, so fields
        /// must be read in the exact order the device wrote them, as GetContext does with status
        /// byte, total count and then the 24-byte contexts.
        /// </summary>
        private class ReadBuffer
        {
            private byte[] readBuffer;
            private int pos;

            public ReadBuffer(byte[] buffer)
            {
                readBuffer = buffer;
                pos = 0;
            }

            /// <summary>
            /// Returns a fresh copy of the next size bytes, or null without moving pos when fewer
            /// than size bytes remain; for example with a 5-byte buffer at pos 3, Read(2) succeeds
            /// and leaves pos at 5, after which Read(1) returns null.
            /// </summary>
            public byte[] Read(int size)
            {
                if (pos + size > readBuffer.Length)
                    return null;
                var ret = new byte[size];
                Buffer.BlockCopy(readBuffer, pos, ret, 0, size);
                pos += size;
                return ret;
            }

            /// <summary>
            /// Decodes in BitConverter's host byte order; when Read returns null, BitConverter
            /// throws ArgumentNullException, so running past the end surfaces as an exception
            /// rather than as a zero value.
            /// </summary>
            public UInt16 ReadUInt16()
            {
                return BitConverter.ToUInt16(Read(sizeof(UInt16)), 0);
            }

            public Int16 ReadInt16()
            {
                return BitConverter.ToInt16(Read(sizeof(Int16)), 0);
            }

            public byte ReadByte()
            {
                // Indexes the one-byte copy, so reading past the end throws NullReferenceException
                // because Read returned null.
                return Read(sizeof(byte))[0];
            }
        }

        /// <summary>
        /// Growable request builder used by GetContext; GetBuffer returns the accumulated bytes in
        /// write order.
        /// </summary>
        private class WriteBuffer
        {
            private List<byte> writebuffer;

            public WriteBuffer()
            {
                writebuffer = new List<byte>();
            }

            /// <summary>
            /// Appends each boxed argument in turn; only UInt16 values are converted and any other
            /// type throws with its TypeCode in the message, so callers must cast every argument to
            /// UInt16 explicitly, as GetContext does.
            /// </summary>
            public void Write(params object[] vals)
            {
                foreach (var v in vals)
                {

                    if (Type.GetTypeCode(v.GetType()) == TypeCode.UInt16)
                    {
                        // A byte[] argument binds to the Write(byte[]) overload rather than back
                        // to this params method, so the two bytes are appended directly.
                        Write(BitConverter.GetBytes((UInt16)v));
                    }
                    else
                    {
                        throw new Exception("WriteBuffer need to implement conversion from type " + Type.GetTypeCode(v.GetType()).ToString());
                    }
                }
            }

            public void Write(byte[] val)
            {
                writebuffer.AddRange(val);
            }

            /// <summary>
            /// ToArray returns a new array, so later writes do not change a buffer already handed
            /// out.
            /// </summary>
            public byte[] GetBuffer()
            {
                return writebuffer.ToArray();
            }
        }

        /// <summary>
        /// Tri-state cache of whether an application is loaded; Unknown means the device has to be
        /// asked through GetProjectInfo.
        /// </summary>
        private enum TargetAppStatus
        {
            Unknown,
            NotPresent,
            Runnnig,
        }

        /// <summary>
        /// Field widths in bytes for protocol items: address, size, item count, bit mask and bit
        /// value.
        /// </summary>
        private const int PROTOCOL_ADDRESS_LEN = 4;
        private const int PROTOCOL_SIZE_LEN = 2;
        private const int PROTOCOL_NR_ITEMS_LEN = 2;
        private const int PROTOCOL_BIT_MASK_LEN = 1;
        private const int PROTOCOL_BIT_VALUE_LEN = 1;

        /// <summary>
        /// Fixed XOR key that Encrypt uses in place of the session seed when the device reports
        /// minor compatibility version 3.
        /// </summary>
        private const byte XOR_MASK = 0x27;

        /// <summary>
        /// Count of system errors read by GetSysErrLog; -1 stands for not read yet, and
        /// GetSysErrLog sets it back to -1 on every call so the count is fetched fresh each time.
        /// </summary>
        private int nrOfSystemErrors = -1;
        /// <summary>
        /// Number of semaphores GetIDESemaphore requests; it starts at 10 and is replaced by the
        /// nonzero count the device reports, which then persists for later calls.
        /// </summary>
        private UInt16 NumberOfSemaphores = 10;

        /// <summary>
        /// Host-side protocol version: Connect rejects a device whose major version is higher and
        /// only warns when majors match but the device minor is higher, e.g. device 1.10 gives a
        /// warning and device 2.0 an error.
        /// </summary>
        public ushort CompatibilityMajorVersion { get { return 1; } }

        public ushort CompatibilityMinorVersion { get { return 9; } }

        /// <summary>
        /// Fixed to false, so Connect refuses any device whose compatibility flags include
        /// Cpu64bit.
        /// </summary>
        public bool CompatibilityCpu64Bit { get { return false; } }

        public DevID DeviceID { get; set; }

        public DevVer DeviceVer { get; set; }

        public DevInfo DeviceInfo { get; set; }

        /// <summary>
        /// Flags decoded from the RT info reply; ConnectionSecurityEnabled makes Connect demand a
        /// password and run SecurityConnection.
        /// </summary>
        public DevFlags DeviceFlags { get; private set; }

        /// <summary>
        /// First two bytes of the RT info reply; it seeds the XOR encoding of memory reads and
        /// writes and is copied into each DeviceStatus.
        /// </summary>
        public UInt16 SessionID { get; private set; }

        /// <summary>
        /// Exposes the protocol's extra data; Connect checks its ForceModbusEncapsulation and
        /// ForceFramesEncapsulation flags against the active channel type.
        /// </summary>
        public ExtraData TargetExtraData
        {
            get
            {
                return Proto.TargetExtraData;
            }
        }

        /// <summary>
        /// Protocol engine over the layered channel; it stays null when the constructor returns
        /// early, and only DevMaxFrameBufferSize and Disconnect test for that.
        /// </summary>
        private CommProtocol Proto { get; set; }

        /// <summary>
        /// Outermost channel: the encapsulation layer, or the bare transport when encapsulation is
        /// None.
        /// </summary>
        public ICommChannel Channel { get { return channel; } }
        /// <summary>
        /// Transport beneath the encapsulation layer, or null when the active channel does not
        /// implement ICommChannel2ndLevel.
        /// </summary>
        public ICommChannel InnerChannel
        {
            get
            {
                var ic2 = channel as ICommChannel2ndLevel;
                if (ic2 != null)
                {
                    return ic2.BaseChannel;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Kept as given to the constructor, even when a caller-supplied channel meant commType
        /// played no part in creating the transport.
        /// </summary>
        public CommTypes CommType { get; private set; }
        public CommEncapsulationTypes Encapsulation { get; private set; }

        /// <summary>
        /// Reads and writes go to the protocol; without one the getter returns 0 and the setter
        /// does nothing.
        /// </summary>
        public int DevMaxFrameBufferSize
        {
            get
            {
                if (Proto != null)
                    return Proto.DevMaxFrameBufferSize;
                else
                    return 0;
            }
            private set
            {
                if (Proto != null)
                    Proto.DevMaxFrameBufferSize = value;
            }
        }

        /// <summary>
        /// Changing this only updates the local copy; the device receives the new value at the next
        /// Connect.
        /// </summary>
        public ControllerFeatures ControllerFeatures
        {
            get
            {
                return controllerFeatures;
            }
            set
            {
                controllerFeatures = value;
            }
        }

        /// <summary>
        /// Refreshed by Connect and at the end of FullDownloadProcedure from
        /// RTOptions.CommissioningCrc; a failed read keeps the previous value.
        /// </summary>
        public CommissioningCrcInfo CommissioningCrcInfo
        {
            get
            {
                return commissioningCrcinfo;
            }
        }

        /// <summary>
        /// Refreshed at the same points as CommissioningCrcInfo, from RTOptions.ContainerInfo.
        /// </summary>
        public ContainerInfo ContainerInfo
        {
            get
            {
                return containerInfo;
            }
        }

        /// <summary>
        /// Password of the last Connect that returned success; a failed Connect leaves the earlier
        /// value in place.
        /// </summary>
        public string PasswordConnection
        {
            get
            {
                return passwordConnection;
            }
        }

        /// <summary>
        /// Memory layout from GetMemoryInfo; it is reset to an empty layout whenever GetMemoryInfo
        /// has to query again, so it is only meaningful while MemoryInfoIsValid is true.
        /// </summary>
        public MemoryInfo MemoryInfo
        {
            get
            {
                return memoryInfo;
            }
        }

        /// <summary>
        /// True after a successful GetMemoryInfo until Connect, Disconnect, connection loss,
        /// ClearApp, LoadApp or Shutdown clears it; most memory, task and context commands refuse
        /// to run while it is false.
        /// </summary>
        public bool MemoryInfoIsValid
        {
            get
            {
                return memoryInfoIsValid;
            }
        }

        /// <summary>
        /// Outermost channel built by the constructor; OnDispose disposes it after disconnecting.
        /// </summary>
        private ICommChannel channel;

        /// <summary>
        /// Device versions and flags filled by Connect; Encrypt, GetRTInfo, GetDevStatus,
        /// GetOptionSize, StartProfiling and the download steps read it, so they assume Connect has
        /// already run.
        /// </summary>
        CompatibilityInfo compatibilityInfo;
        private CommissioningCrcInfo commissioningCrcinfo;
        private ContainerInfo containerInfo;

        private string passwordConnection;

        /// <summary>
        /// Extra time GetTimeout adds to every command timeout, fixed at construction.
        /// </summary>
        int timeoutEncapsulationChannel;

        /// <summary>
        /// Fastest serial settings the device reports, filled by Connect only when the transport
        /// under the encapsulation is a CommChannel485 and the MaxSerialSpeedSupported extra info
        /// can be read.
        /// </summary>
        SerialCfg maxSpeedSerialCfg;

        private MemoryInfo memoryInfo = null;
        bool memoryInfoIsValid = false;

        /// <summary>
        /// Moment FullDownloadBegin's command returned; FullDownloadEnd measures elapsed time from
        /// it.
        /// </summary>
        DateTime startTime;
        /// <summary>
        /// Makes GetRTInfo fetch only once per connection; Disconnect and OnDisconnectProto clear
        /// it.
        /// </summary>
        bool rtInfoDone = false;

        /// <summary>
        /// Builds the channel stack bottom-up: a caller-supplied channel replaces the transport
        /// chosen by commType, then the encapsulation wraps it; e.g. Serial with Modbus yields a
        /// CommChannelModbus over a CommChannel485.
        /// </summary>
        public CommMaster(CommTypes commType, CommEncapsulationTypes encapsulation, ICommChannel channel, int timeoutEncapsulation)
        {
            CommType = commType;
            Encapsulation = encapsulation;

            // Create layer for transmission channel
            ICommChannel baseChannel = channel;
            // A supplied channel skips this switch, so commType then only affects the CommType
            // property.
            if (baseChannel == null)
            {
                switch (commType)
                {
                    case CommTypes.TcpIp:
                        baseChannel = new CommChannelTcp();
                        break;
                    case CommTypes.Serial:
                        baseChannel = new CommChannel485();
                        break;
                    case CommTypes.Bluetooth:
                        baseChannel = new CommChannelBluetoothLE();
                        break;
                    // Gateway Modbus traffic travels over a plain TCP transport; the encapsulation
                    // argument decides the Modbus framing on top.
                    case CommTypes.GatewayModbus:
                        baseChannel = new CommChannelTcp();
                        break;
                    // Snapshot and unknown types return here, before any channel, protocol or
                    // timeout is set, leaving Proto null.
                    case CommTypes.Snapshot:
                        return;
                    default:
                        return;
                }
            }

            // Create layer for communication encapsulation
            switch (encapsulation)
            {
                case CommEncapsulationTypes.Frames:
                    this.channel = new CommChannelFrames(baseChannel);
                    break;
                case CommEncapsulationTypes.Modbus:
                    this.channel = new CommChannelModbus(baseChannel);
                    break;
                case CommEncapsulationTypes.ModbusTcp:
                    this.channel = new CommChannelModbusTcp(baseChannel);
                    break;
                // No encapsulation: the protocol talks to the transport directly.
                case CommEncapsulationTypes.None:
                    this.channel = baseChannel;
                    break;
                // An unknown encapsulation clears the channel and returns before Proto and the
                // timeout are set.
                default:
                    this.channel = null;
                    return;
            }

            // The protocol sits on the outermost layer, so every command passes through the
            // encapsulation before reaching the transport.
            Proto = new CommProtocol(this.channel);

            // Forwarding keeps subscribers attached to this class instead of to the private
            // protocol object.
            Proto.OnTransmission += Proto_OnTransmission;

            this.timeoutEncapsulationChannel = timeoutEncapsulation;
        }

        /// <summary>
        /// Re-raises the protocol's transmission event with this instance as sender.
        /// </summary>
        private void Proto_OnTransmission(object sender, Err e)
        {
            OnTransmission?.Invoke(this, e);
        }

        /// <summary>
        /// Disconnects before disposing the channel so the protocol shuts down while its channel
        /// still exists; base.OnDispose runs last.
        /// </summary>
        protected override void OnDispose()
        {
            Disconnect();

            if (channel != null)
                channel.Dispose();

            base.OnDispose();
        }

        /// <summary>
        /// Shared wrapper for callers that want a string: runs the command only when connected,
        /// otherwise yields Master_NotConnected, and turns the resulting Err into its description;
        /// progress callbacks are passed through unchanged.
        /// </summary>
        private string ExecuteCommand(Commands id, byte[] data, bool CompactCmd, byte[] result, ref int resultSize, int timeout, Func<int, int, Err> writeProgress = null, Func<int, int, Err> readProgress = null)
        {
            Err err = Err.Ok;

            if (IsConnected())
                err = Proto.ExecuteCommand(id, data, CompactCmd, result, ref resultSize, timeout, writeProgress, readProgress);
            else
                err = Err.Master_NotConnected;

            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Adds the encapsulation allowance to a per-command extra; e.g. GetTimeout(2500) with a
        /// constructor value of 500 returns 3000, and GetTimeout() returns just the allowance.
        /// </summary>
        public int GetTimeout(int timeoutRequest = 0)
        {
            return timeoutRequest + timeoutEncapsulationChannel;
        }

        /// <summary>
        /// Passes the address straight to the protocol.
        /// </summary>
        public void OverrideAddress(int address)
        {
            Proto.OverrideAddress(address);
        }

        /// <summary>
        /// Reads 8 bytes of compatibility data with a non-compact command; on any failure info
        /// stays default-constructed. Connect calls it before GetRTInfo because later decoding
        /// depends on the versions it returns.
        /// </summary>
        public string GetCompatibilityInfo(out CompatibilityInfo info)
        {
            // Check connection
            info = new CompatibilityInfo();
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            // Execute command
            int maxsize = sizeof(ushort) * 4; // 32 bit for version + 32 bit for reserved
            var readBuffer = new byte[maxsize];
            var err = ExecuteCommand(Commands.GetCompatibilityInfo, null, false, readBuffer, ref maxsize, GetTimeout());

            if (!string.IsNullOrEmpty(err))
                return err;

            // Get data from command
            info = new CompatibilityInfo(readBuffer);

            return err;
        }

        /// <summary>
        /// Fetches session ID, device ID, version, flags and info in one reply, choosing the
        /// extended command for devices at 1.9.9 or later, which appends a core number and two
        /// 9-byte signatures: 80 reply bytes normally, 99 extended.
        /// </summary>
        public string GetRTInfo()
        {
            // Built from compatibilityInfo before the connection check, so compatibilityInfo must
            // already hold the device versions that Connect reads first.
            Version currCompatibilityInfo = new Version(compatibilityInfo.MajorCompatibilityVersion, compatibilityInfo.MinorCompatibilityVersion, compatibilityInfo.PatchCompatibilityVersion);
            Version minExtendedRtInfoCompatibility = new Version(1, 9, 9);

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            // Later calls within the same connection return success without contacting the device;
            // the properties keep the first values.
            if (rtInfoDone)
                return CommErr.GetErrDescr(Err.Ok);

            // Execute command
            bool bUserCoreNumber = (currCompatibilityInfo >= minExtendedRtInfoCompatibility);
            Commands cmd = Commands.GetRTInfo;
            int maxsize = 2 + 14 + 12 + 4 + 48; // 2 bytes for session id + Device ID + Ver + 4 bytes for flags + Info
            if (bUserCoreNumber)
            {
                cmd = Commands.GetRTInfoExtended;
                maxsize += 1 + 9 + 9; // 1 byte for core num + 9 bytes for firmware signature + 9 bytes for boot signature
            }
            var readBuffer = new byte[maxsize];
            var err = ExecuteCommand(cmd, null, true, readBuffer, ref maxsize, GetTimeout());

            // Get data from command
            if (string.IsNullOrEmpty(err))
            {
                int offset = 0;
                // Fields are consumed in device order with offset tracking the position: session
                // ID at 0, device ID at 2, version at 16, flags at 28, info at 32 and the extended
                // fields from 80.
                SessionID = BitConverter.ToUInt16(readBuffer, offset);
                offset += 2;

                var buffer = new byte[14];
                Buffer.BlockCopy(readBuffer, offset, buffer, 0, 14);
                DeviceID = new DevID(buffer);
                offset += 14;

                // The version bytes are held until the optional extended fields are parsed,
                // because DevVer is built last together with them.
                var verBuffer = new byte[12];
                Buffer.BlockCopy(readBuffer, offset, verBuffer, 0, 12);
                offset += 12;

                DeviceFlags = (DevFlags)BitConverter.ToUInt32(readBuffer, offset);
                offset += 4;

                buffer = new byte[48];
                Buffer.BlockCopy(readBuffer, offset, buffer, 0, 48);
                DeviceInfo = new DevInfo(buffer);
                offset += 48;

                // For the basic reply Core stays null and both signatures stay empty.
                byte? coreNum = null;
                string extCompName = string.Empty;
                string bootSig = string.Empty;

                if (bUserCoreNumber)
                {
                    coreNum = readBuffer[offset];
                    offset += 1;
                    // Each signature is a fixed 9-byte ASCII field with trailing NUL padding
                    // trimmed, e.g. 7 characters plus 2 NULs gives a 7-character string.
                    extCompName = System.Text.Encoding.ASCII.GetString(readBuffer, offset, 9).TrimEnd('\0');
                    offset += 9;
                    bootSig = System.Text.Encoding.ASCII.GetString(readBuffer, offset, 9).TrimEnd('\0');
                    offset += 9;
                }

                DeviceVer = new DevVer(verBuffer)
                {
                    Core = coreNum,
                    FirmwareSignature = extCompName,
                    BootloaderSignature = bootSig,
                };
            }

            // Set RT operation as done
            if (string.IsNullOrEmpty(err))
                rtInfoDone = true;

            return err;
        }

        /// <summary>
        /// Asks for one extra-info item by its 16-bit id and reads up to 64 bytes: a 16-bit status
        /// followed by the payload.
        /// </summary>
        public string GetExtraInfo(ExtraInfos extraInfoId, out byte[] info)
        {
            info = new byte[0];

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            int index = 0;
            var reqBuf = new byte[sizeof(ushort)];
            Buffer.BlockCopy(BitConverter.GetBytes((ushort)extraInfoId), 0, reqBuf, index, sizeof(ushort));

            // Execute command
            int maxsize = 64;
            var readBuffer = new byte[maxsize];
            var err = ExecuteCommand(Commands.GetExtraInfo, reqBuf, true, readBuffer, ref maxsize, GetTimeout());

            // Get data from command
            if (string.IsNullOrEmpty(err))
            {
                index = 0;
                ExtraInfoStatus status = (ExtraInfoStatus)BitConverter.ToUInt16(readBuffer, index);
                index += 2;

                // NotAvailable and NotReady become Master_ExtraInfoNotAvailable naming the id;
                // Success keeps the bytes after the 2-byte status; any other status returns
                // success with info left empty.
                switch (status)
                {
                    case ExtraInfoStatus.NotAvailable:
                    case ExtraInfoStatus.NotReady:
                        err = CommErr.GetErrDescr(Err.Master_ExtraInfoNotAvailable, extraInfoId.ToString());
                        break;
                    case ExtraInfoStatus.Success:
                        info = ArrayExtensions.Slice(readBuffer, index);
                        break;
                }
            }

            return err;
        }

        /// <summary>
        /// Reads 6 status bytes straight from the protocol, bypassing ExecuteCommand, and stamps
        /// the current SessionID on the result; for devices at version 1.0 or 1.1 the
        /// security-validation bit is then cleared.
        /// </summary>
        public string GetDevStatus(out DeviceStatus status)
        {
            status = new DeviceStatus();

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            // Execute command
            int maxsize = 2 + 4; // 16 bit for Application Status + 32 bit for Application Tracking Clear
            var readBuffer = new byte[maxsize];
            var err = Proto.ExecuteCommand(Commands.GetDevStatus, null, true, readBuffer, ref maxsize, GetTimeout());

            // Get data from command
            if (err == Err.Ok)
                status = new DeviceStatus(readBuffer) { SessionID = SessionID };

            //Remove connection security info to keep compatibility with older versions
            if ((compatibilityInfo.MajorCompatibilityVersion == 1) && (compatibilityInfo.MinorCompatibilityVersion <= 1))
                status.DevStatus &= ~DeviceStatus.StatusFlag.SecurityConnectionNotValidated;

            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Reads 56 bytes of project data, caches them and derives targetAppStatus: an empty
        /// project Guid means no application is present.
        /// </summary>
        public string GetProjectInfo(out ProjectInfo projectInfo)
        {
            projectInfo = new ProjectInfo();

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            // Execute command
            int maxsize = 16 + 8 + 8 + 8 + 8 + 8; // Project Id (16) + Build Time (8) + Download time (8) + Position (8) + ColdRetain (8) + WarmRetain (8)
            var readBuffer = new byte[maxsize];
            var err_desc = ExecuteCommand(Commands.GetProjectInfo, null, true, readBuffer, ref maxsize, GetTimeout());

            if (!string.IsNullOrEmpty(err_desc))
                return err_desc;

            // Get data from command
            projectInfo = new ProjectInfo(readBuffer);

            this.projectInfo = projectInfo;

            // This is the only place targetAppStatus becomes NotPresent or Runnnig.
            if (projectInfo.ProjectId == Guid.Empty)
            { targetAppStatus = TargetAppStatus.NotPresent; }
            else
            { targetAppStatus = TargetAppStatus.Runnnig; }

            return err_desc;
        }

        /// <summary>
        /// Reads the 8-byte firmware version; on failure ver stays default-constructed.
        /// </summary>
        public string GetFwVer(out FwVer ver)
        {
            ver = new FwVer();

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            // Execute command
            int maxsize = 8;
            var readBuffer = new byte[maxsize];
            var err = ExecuteCommand(Commands.GetFwVer, null, true, readBuffer, ref maxsize, GetTimeout());

            if (!string.IsNullOrEmpty(err))
                return err;

            // Get data from command
            ver = new FwVer(readBuffer);

            return err;
        }

        /// <summary>
        /// Pulls bytes of device log in chunks no larger than GetMaxReceiveSize(6), each request
        /// carrying only the chunk length as a UInt16; e.g. 1000 bytes with a limit of 400 go as
        /// 400, 400 and 200. With bytes 0 one zero-length request is still sent.
        /// </summary>
        public string GetDeviceLog(UInt16 bytes, out string log)
        {
            log = "";

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            string err_desc = null;

            var reqBuf = new byte[sizeof(UInt16)];
            int totalSize = bytes;
            byte[] logBytes = new byte[totalSize];
            int totalReceivedSize = 0;
            int recMaxSize = GetMaxReceiveSize(6);
            do
            {
                // Execute new command
                if (totalSize - totalReceivedSize < recMaxSize)
                    recMaxSize = (int)totalSize - totalReceivedSize;
                var readBuffer2 = new byte[recMaxSize];

                Buffer.BlockCopy(BitConverter.GetBytes((UInt16)recMaxSize), 0, reqBuf, 0, sizeof(UInt16));

                err_desc = ExecuteCommand(Commands.GetDevLog, reqBuf, true, readBuffer2, ref recMaxSize, GetTimeout());

                // An error on any chunk returns at once and discards the chunks already received.
                if (!string.IsNullOrEmpty(err_desc))
                    return err_desc;

                //Accodo i dati ricevuti all'array finale
                Buffer.BlockCopy(readBuffer2, 0, logBytes, totalReceivedSize, recMaxSize);
                totalReceivedSize += recMaxSize;
            }
            while (totalReceivedSize < totalSize);

            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            // ASCII decoding replaces bytes above 0x7F with '?'.
            log = encoding.GetString(logBytes);

            return err_desc;
        }


        /// <summary>
        /// Two-step read: sub-command 0 returns the 16-bit error count, then sub-command 1 returns
        /// 6 bytes per error; a count of zero ends with success and an empty log.
        /// </summary>
        public string GetSysErrLog(out SysErrLog log)
        {
            log = new SysErrLog();

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            //step 1 : get System Errors count
            string err_desc = null;

            // Resetting to -1 just before the test makes the count query run on every call.
            nrOfSystemErrors = -1;
            if (nrOfSystemErrors == -1)
            {
                var reqBuf = new byte[1];

                reqBuf[0] = 0;
                int maxSize2 = 2;
                var readBuffer2 = new byte[maxSize2];

                err_desc = ExecuteCommand(Commands.GetErrLog, reqBuf, true, readBuffer2, ref maxSize2, GetTimeout());

                if (!string.IsNullOrEmpty(err_desc))
                    return err_desc;

                nrOfSystemErrors = BitConverter.ToUInt16(readBuffer2, 0);
            }
            
            if (nrOfSystemErrors == 0)
                return CommErr.GetErrDescr(Err.Ok);
            //step 2 : get Errors List
            var reqBuf2 = new byte[1];
            reqBuf2[0] = 1;
            // E.g. 5 errors need a 30-byte reply.
            int maxSize = nrOfSystemErrors * 6; // 6 bytes for each system error
            var readBuffer = new byte[maxSize];

            err_desc = ExecuteCommand(Commands.GetErrLog, reqBuf2, true, readBuffer, ref maxSize, GetTimeout());

            if (!string.IsNullOrEmpty(err_desc))
                return err_desc;
            //Get Image
            log = new SysErrLog(readBuffer);

            return err_desc;
        }

        /// <summary>
        /// Reads size bytes of data log starting at offset, one request per chunk, and returns
        /// (error, null) or (null, bytes). Each request is 8 bytes, offset then length; each reply
        /// is a 32-bit count of valid bytes followed by up to readSize bytes.
        /// </summary>
        public (string, byte[]) GetDataLog(uint offset, uint size, Components.Services.LoadingOperation operation, long operationOffset, long operationTot)
        {
            // Check connection
            if (!IsConnected())
                return (CommErr.GetErrDescr(Err.Master_NotConnected), null);

            int recMaxSize = GetMaxReceiveSize(6);
            uint totalSize = size;
            List<byte> logBytes = new List<byte>();
            while (totalSize > 0)
            {
                // Progress is expressed in bytes within a larger operation: operationOffset plus
                // what this call has already read, against operationTot.
                operation?.UpdateProgress(operationOffset + (long)size - (long)totalSize, (double)operationTot);
                // Four bytes of each reply hold the count, so data per request is the limit minus
                // 4; e.g. a limit of 260 gives 256-byte reads into a 260-byte buffer.
                var readSize = (int)Math.Min(totalSize, recMaxSize - 4);
                var bufferSize = readSize + 4;
                byte[] reqBuf = new byte[8];
                var readBuffer = new byte[bufferSize];
                byte[] offsetBytes = BitConverter.GetBytes(offset);
                byte[] readSizeBytes = BitConverter.GetBytes(readSize);
                Buffer.BlockCopy(offsetBytes, 0, reqBuf, 0, 4);
                Buffer.BlockCopy(readSizeBytes, 0, reqBuf, 4, 4);
                // Both callbacks report in-flight progress and let the operation cancel the
                // transfer by returning Master_UserAbort.
                var err_desc = ExecuteCommand(Commands.GetDataLog, reqBuf, true, readBuffer, ref bufferSize, GetTimeout(),
                    (int count, int total) =>
                    {
                        operation?.UpdateProgress(operationOffset + (long)size - (long)totalSize + (double)count, (double)operationTot);
                        return (operation?.IsCanceled ?? false) ? Err.Master_UserAbort : Err.Ok;
                    },
                    (int count, int total) =>
                    {
                        operation?.UpdateProgress(operationOffset + (long)size - (long)totalSize + (double)count, (double)operationTot);
                        return (operation?.IsCanceled ?? false) ? Err.Master_UserAbort : Err.Ok;
                    });

                // Cancellation is tested before the error string, so a user abort takes precedence
                // over any transport error.
                if (operation?.IsCanceled ?? false)
                    return (CommErr.GetErrDescr(Err.Master_UserAbort), null);

                if (!string.IsNullOrEmpty(err_desc))
                    return (err_desc, null);

                // The device may return fewer bytes than asked; clamping to readSize keeps the
                // copy inside the reply, and offset and totalSize advance by what actually
                // arrived.
                uint receivedReadSize = Math.Min(BitConverter.ToUInt32(readBuffer, 0), (uint)readSize);

                // A zero count would keep the loop from advancing, so it is reported as an
                // uninitialised log.
                if (receivedReadSize == 0)
                    return (Resources.Resources.LogNotInitialized, null);

                logBytes.AddRange(readBuffer.Skip(4).Take((int)receivedReadSize));
                totalSize -= receivedReadSize;
                offset += receivedReadSize;
            }
            operation?.UpdateProgress(operationOffset + (long)size - (long)totalSize, (double)operationTot);
            // Success is signalled by a null error in the tuple.
            return (null, logBytes.ToArray());
        }

        /// <summary>
        /// Cached once per connection: a valid layout returns null at once; otherwise memoryInfo is
        /// reset to an empty layout before querying, so a failed query leaves it empty and
        /// MemoryInfoIsValid false.
        /// </summary>
        public string GetMemoryInfo()
        {
            if (memoryInfoIsValid)
                return null;

            memoryInfo = new MemoryInfo(new byte[0]);

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            // Execute command
            int maxsize = sizeof(UInt32) * 4 * 2 + sizeof(UInt16) + sizeof(UInt16); // 32 bit address + 32 bit size for 4 sections + another 32 bit address + another 32 bit size for another 4 sections + 16 bit section count + 16 bit section index
            var readBuffer = new byte[maxsize];
            var err_desc = ExecuteCommand(Commands.GetMemoryInfo, null, true, readBuffer, ref maxsize, GetTimeout());

            if (!string.IsNullOrEmpty(err_desc))
                return err_desc;

            // Get data from command

            memoryInfo = new MemoryInfo(readBuffer);
            memoryInfoIsValid = true;

            return err_desc;
        }

        /// <summary>
        /// Reads memory and undoes the XOR session encoding; requires GetMemoryInfo first. Each
        /// request is 6 bytes, a 32-bit address and a 16-bit length, and the output array is sized
        /// to size up front.
        /// </summary>
        public string GetMemory(UInt32 address, UInt32 size, out byte[] memory)
        {
            memory = new byte[0];
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            if (!memoryInfoIsValid)
                return CommErr.GetErrDescr(Err.Master_MemoryInfoIsInvalid);

            Err err = Err.Ok;
            int addressSize = 6;
            int recMaxSize = GetMaxReceiveSize(addressSize);

            var reqBuf = new byte[6];
            memory = new byte[size];
            // Small reads go in one command straight into memory; larger ones loop, e.g. 1000
            // bytes with a limit of 400 read 400 at address, 400 at address+400 and 200 at
            // address+800.
            if (size <= recMaxSize)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(address), 0, reqBuf, 0, 4);
                Buffer.BlockCopy(BitConverter.GetBytes((UInt16)size), 0, reqBuf, 4, 2);
                int resultSize = (int)size;
                err = Proto.ExecuteCommand(Commands.GetMemory, reqBuf, true, memory, ref resultSize, GetTimeout());
            }
            else
            {
                int readMemBytes = 0;
                int cmdSize = recMaxSize;
                do
                {
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt32)(address + readMemBytes)), 0, reqBuf, 0, 4);
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt16)cmdSize), 0, reqBuf, 4, 2);
                    int readsize = cmdSize;
                    var readBuffer2 = new byte[cmdSize];

                    err = Proto.ExecuteCommand(Commands.GetMemory, reqBuf, true, readBuffer2, ref readsize, GetTimeout());

                    if (err == Err.Ok)
                    {
                        Buffer.BlockCopy(readBuffer2, 0, memory, readMemBytes, cmdSize);
                        readMemBytes += cmdSize;
                        // Shrinks the final request to the remainder; the loop stops at the first
                        // error or once all bytes are in.
                        if ((size - readMemBytes) < recMaxSize)
                            cmdSize = (int)size - readMemBytes;
                    }
                }
                while ((err == Err.Ok) && (readMemBytes < size));
            }
            // Decoding covers the whole buffer; see Encrypt for how the seed is applied.
            memory = Decrypt(memory, (UInt32)memory.Length, SessionID);
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Reads several sections in as few GetMemoryMulti commands as fit, then returns one
        /// decoded buffer per original section, in the same order. Sections larger than one reply
        /// are first split into pieces, and pieces are packed into commands until either the
        /// request or the reply limit would be exceeded.
        /// </summary>
        public string GetMemoryMulti(List<MemorySectionInfo> sections, out List<byte[]> memory)
        {
            memory = null;

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            if (!memoryInfoIsValid)
                return CommErr.GetErrDescr(Err.Master_MemoryInfoIsInvalid);

            int maxsize = GetMaxSendSize(6);
            if (maxsize <= 0)
                return CommErr.GetErrDescr(Err.Master_NotAvailable);

            int maxresultsize = GetMaxReceiveSize(6);
            if (maxresultsize <= 0)
                return CommErr.GetErrDescr(Err.Master_NotAvailable);

            List<CommCmd> cmdsList = new List<CommCmd>();

            int headerSize = 2; // 16 bit item count
            int sectionresultsize = 2; // 16 bit section count
            int sectionsize = 4 + 2; // 32 bit for address + 16 bit for size

            // Prepare request
            byte[] sections_param = new byte[maxsize];
            byte[] sections_result = new byte[maxresultsize];
            int actual_packet_num_of_section = 0;

            // Payload room per reply after the 16-bit section count; any section bigger than this
            // is split.
            int sectionResultMaxSize = maxresultsize - sectionresultsize;

            var splittedSections = new List<MemorySectionInfo>();
            // E.g. with 254 bytes of room a 600-byte section becomes pieces of 254, 254 and 92 at
            // address, address+254 and address+508; the same split is replayed when decoding.
            foreach (var section in sections)
            {
                if (section.Size > sectionResultMaxSize)
                {
                    for (int i = 0; i < section.Size;)
                    {
                        int splittedSize = (int)Math.Min(sectionResultMaxSize, section.Size - i);
                        splittedSections.Add(new MemorySectionInfo((uint)(section.Address + i), (UInt32)(splittedSize), 0xFF /*Nobody's locking flag*/));
                        i += splittedSize;
                    }
                }
                else
                    splittedSections.Add(section);
            }

            foreach (MemorySectionInfo section in splittedSections)
            {
                // Flushes the current command when the next piece would overflow the reply or the
                // request; the count is written into the first two bytes of sections_param and the
                // counters restart for a new command.
                if (((sectionresultsize + section.Size) > maxresultsize) || ((headerSize + sectionsize) > maxsize))
                {
                    var paramsToSend = new byte[headerSize];
                    Buffer.BlockCopy(BitConverter.GetBytes(actual_packet_num_of_section), 0, sections_param, 0, 2);
                    Buffer.BlockCopy(sections_param, 0, paramsToSend, 0, headerSize);

                    var resultBuffer = new byte[sectionresultsize];
                    Buffer.BlockCopy(sections_result, 0, resultBuffer, 0, sectionresultsize);
                    cmdsList.Add(new CommCmd(Commands.GetMemoryMulti, paramsToSend, resultBuffer, resultBuffer.Length, CommCmdPriority.Normal, true, GetTimeout()));
                    sectionresultsize = 2;
                    headerSize = 2;
                    actual_packet_num_of_section = 0;
                }

                // Each piece adds 6 request bytes: its 32-bit address, then the first two bytes of
                // its size in host byte order.
                Buffer.BlockCopy(BitConverter.GetBytes(section.Address), 0, sections_param, headerSize, 4);
                headerSize += 4;
                Buffer.BlockCopy(BitConverter.GetBytes(section.Size), 0, sections_param, headerSize, 2);
                headerSize += 2;

                sectionresultsize += (int)section.Size;
                actual_packet_num_of_section++;
            }

            // Emits the last, partly filled command.
            if (headerSize > 0 && actual_packet_num_of_section > 0)
            {
                var paramsToSend = new byte[headerSize];
                Buffer.BlockCopy(BitConverter.GetBytes(actual_packet_num_of_section), 0, sections_param, 0, 2);
                Buffer.BlockCopy(sections_param, 0, paramsToSend, 0, headerSize);

                var resultBuffer = new byte[sectionresultsize];
                Buffer.BlockCopy(sections_result, 0, resultBuffer, 0, sectionresultsize);

                cmdsList.Add(new CommCmd(Commands.GetMemoryMulti, paramsToSend, resultBuffer, resultBuffer.Length, CommCmdPriority.Normal, true, GetTimeout()));
            }

            var cmdsArray = cmdsList.ToArray();

            // Execute request

            var err_desc = Proto.ExecuteCommands(cmdsArray);

            if (!string.IsNullOrEmpty(err_desc))
                return err_desc;

            // Decompose response

            memory = new List<byte[]>();

            // Walks the results in the order the pieces were packed: actual_result_pos mirrors the
            // 6-bytes-per-piece request layout, and once it reaches the end of a command's Data
            // the next command's Result is read from its start.
            int actual_result_num = 0;
            int actual_result_pos = 2;
            int actual_memory_pos = 0;
            foreach (var section in sections)
            {
                byte[] mem = new byte[section.Size];

                if (section.Size > sectionResultMaxSize)
                {
                    for (int i = 0; i < section.Size;)
                    {
                        int splittedSize = (int)Math.Min(sectionResultMaxSize, section.Size - i);
                        Buffer.BlockCopy(cmdsArray[actual_result_num].Result, actual_memory_pos, mem, i, splittedSize);
                        i += splittedSize;

                        actual_result_pos += 2 + 4;
                        if (actual_result_pos < cmdsArray[actual_result_num].Data.Length)
                        {
                            actual_memory_pos += splittedSize;
                        }
                        else
                        {
                            actual_result_pos = 2;
                            actual_memory_pos = 0;
                            actual_result_num++;
                        }

                    }
                }
                else
                {
                    Buffer.BlockCopy(cmdsArray[actual_result_num].Result, actual_memory_pos, mem, 0, mem.Length);
                    actual_result_pos += 2 + 4;
                    if (actual_result_pos < cmdsArray[actual_result_num].Data.Length)
                    {
                        actual_memory_pos += mem.Length;
                    }
                    else
                    {
                        actual_result_pos = 2;
                        actual_memory_pos = 0;
                        actual_result_num++;
                    }
                }

                // Each section is decoded on its own once all its pieces have been copied.
                mem = Decrypt(mem, (UInt32)mem.Length, SessionID);
                memory.Add(mem);
            }

            return CommErr.GetErrDescr(Err.Ok);
        }

        /// <summary>
        /// Writes memory after XOR-encoding it with the session seed; requires GetMemoryInfo. Each
        /// request is a 32-bit address, a 16-bit length and the data, with chunks limited by
        /// GetMaxSendSize(12).
        /// </summary>
        public string SetMemory(UInt32 address, UInt32 size, byte[] memory)
        {
            //Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            if (!memoryInfoIsValid)
                return CommErr.GetErrDescr(Err.Master_MemoryInfoIsInvalid);

            // When encoding applies, the parameter now refers to a new array, so the caller's
            // bytes stay as given.
            memory = Encrypt(memory, size, SessionID);

            Err err;
            int addressSize = 12;
            int recMaxSize = GetMaxSendSize(addressSize);
            // E.g. 1000 bytes with a limit of 400 are sent as 400, 400 and 200 bytes at address,
            // address+400 and address+800.
            if (size <= recMaxSize)
            {
                var memToSend = new byte[6 + size];
                int pos = 0;

                Buffer.BlockCopy(BitConverter.GetBytes(address), 0, memToSend, pos, 4);
                pos += 4;
                Buffer.BlockCopy(BitConverter.GetBytes((UInt16)size), 0, memToSend, pos, 2);
                pos += 2;
                Buffer.BlockCopy(memory, 0, memToSend, pos, (int)size);

                int resultSize = 0;
                err = Proto.ExecuteCommand(Commands.SetMemory, memToSend, true, null, ref resultSize, GetTimeout());
            }
            else
            {
                int cmdSentBytes = 0;
                int maxsize = recMaxSize;
                do
                {
                    // Switches to the remainder once fewer than recMaxSize bytes are left; the
                    // loop stops at the first failed command.
                    maxsize = (size - cmdSentBytes) < recMaxSize ? (int)(size - cmdSentBytes) : maxsize;
                    var memToSend = new byte[6 + maxsize];
                    var currentAddress = (UInt32)(address + cmdSentBytes);
                    int pos = 0;
                    Buffer.BlockCopy(BitConverter.GetBytes(currentAddress), 0, memToSend, pos, 4);
                    pos += 4;
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt16)maxsize), 0, memToSend, pos, 2);
                    pos += 2;
                    Buffer.BlockCopy(memory, cmdSentBytes, memToSend, pos, maxsize);
                    pos += 2;

                    int writeSize = 0;
                    err = Proto.ExecuteCommand(Commands.SetMemory, memToSend, true, null, ref writeSize, GetTimeout());

                    cmdSentBytes += maxsize;
                }
                while ((err == Err.Ok) && (cmdSentBytes < size));
            }

            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Writes several sections, packing each as 32-bit address, 16-bit size and encoded data
        /// behind a 16-bit count, and starts a new command when the next section would not fit; an
        /// empty list returns success without sending.
        /// </summary>
        public string SetMemoryMulti(List<MemorySectionInfo> sections)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            if (!memoryInfoIsValid)
                return CommErr.GetErrDescr(Err.Master_MemoryInfoIsInvalid);

            if (sections.Count == 0)
                return CommErr.GetErrDescr(Err.Ok);

            List<CommCmd> cmdsList = new List<CommCmd>();

            int headerSize = 6; // 32 bit for address + 16 bit for size
            int maxsize = GetMaxSendSize(6);
            int dataSize = 2; // 16 bit item count
            int actualMemoryCount = 0;
            int memorySizeToWrite;

            byte[] memory = new byte[maxsize];

            foreach (MemorySectionInfo section in sections)
            {
                memorySizeToWrite = (int)section.Size;

                // E.g. with a 100-byte limit, sections of 40 and 40 bytes fill 94 bytes of one
                // command; a third section of 10 bytes would reach 110, so the first command is
                // flushed before it.
                if (dataSize + headerSize + memorySizeToWrite > maxsize)
                {
                    var paramsToSend = new byte[dataSize];
                    Buffer.BlockCopy(BitConverter.GetBytes(actualMemoryCount), 0, memory, 0, 2);
                    Buffer.BlockCopy(memory, 0, paramsToSend, 0, dataSize);
                    cmdsList.Add(new CommCmd(Commands.SetMemoryMulti, paramsToSend, null, 0, CommCmdPriority.Normal, true, GetTimeout()));
                    dataSize = 2;
                    actualMemoryCount = 0;
                }

                Buffer.BlockCopy(BitConverter.GetBytes(section.Address), 0, memory, dataSize, 4);
                dataSize += 4;
                Buffer.BlockCopy(BitConverter.GetBytes(section.Size), 0, memory, dataSize, 2);
                dataSize += 2;
                // Each section is encoded on its own with the session seed before it is copied in.
                Buffer.BlockCopy(Encrypt(section.Data, section.Size, SessionID), 0, memory, dataSize, (int)section.Size);
                dataSize += (int)section.Size;

                actualMemoryCount++; //this section has been added
            }

            if (dataSize > 0 && actualMemoryCount > 0)
            {
                var paramsToSend = new byte[dataSize];
                Buffer.BlockCopy(BitConverter.GetBytes(actualMemoryCount), 0, memory, 0, 2);
                Buffer.BlockCopy(memory, 0, paramsToSend, 0, dataSize);
                cmdsList.Add(new CommCmd(Commands.SetMemoryMulti, paramsToSend, null, 0, CommCmdPriority.Normal, true, GetTimeout()));
            }

            // Execute
            return Proto.ExecuteCommands(cmdsList.ToArray());
        }

        /// <summary>
        /// Sets bits in memory through 6-byte entries behind a 16-bit count: 32-bit address, one
        /// mask byte and one value byte taken from the first encoded data byte; full commands are
        /// flushed as in SetMemoryMulti, and an empty list returns success without sending.
        /// </summary>
        public string SetMemoryBitMulti(List<MemorySectionInfo> sections)
        {
            //Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            if (!memoryInfoIsValid)
                return CommErr.GetErrDescr(Err.Master_MemoryInfoIsInvalid);

            if (sections.Count == 0)
                return CommErr.GetErrDescr(Err.Ok);

            List<CommCmd> cmdsList = new List<CommCmd>();

            int maxsize = GetMaxSendSize(6);
            int dataSize = 2; // 16 bit for number of sections
            int actualMemoryCount = 0;
            int sectionSize = 6; // 32 bit for address + mask + value

            var parametersToSend = new byte[maxsize];

            foreach (MemorySectionInfo section in sections)
            {
                if (dataSize + sectionSize > maxsize)
                {
                    var paramsToSend = new byte[dataSize];
                    Buffer.BlockCopy(BitConverter.GetBytes(actualMemoryCount), 0, parametersToSend, 0, 2);
                    Buffer.BlockCopy(parametersToSend, 0, paramsToSend, 0, dataSize);
                    cmdsList.Add(new CommCmd(Commands.SetMemoryBitMulti, paramsToSend, null, 0, CommCmdPriority.Normal, true, GetTimeout()));
                    dataSize = 2;
                    actualMemoryCount = 0;
                }

                Buffer.BlockCopy(BitConverter.GetBytes(section.Address), 0, parametersToSend, dataSize, 4);
                dataSize += 4;
                // Only the first byte of the Int16 is copied, which on a little-endian host is its
                // low byte.
                Buffer.BlockCopy(BitConverter.GetBytes((Int16)section.Mask), 0, parametersToSend, dataSize, 1);
                dataSize++;
                Buffer.BlockCopy(BitConverter.GetBytes((Int16)Encrypt(section.Data, section.Size, SessionID)[0]), 0, parametersToSend, dataSize, 1);
                dataSize++;
                actualMemoryCount++; //this section has been added
            }

            if (dataSize > 0 && actualMemoryCount > 0)
            {
                var paramsToSend = new byte[dataSize];
                Buffer.BlockCopy(BitConverter.GetBytes(actualMemoryCount), 0, parametersToSend, 0, 2);
                Buffer.BlockCopy(parametersToSend, 0, paramsToSend, 0, dataSize);
                cmdsList.Add(new CommCmd(Commands.SetMemoryBitMulti, paramsToSend, null, 0, CommCmdPriority.Normal, true, GetTimeout()));
            }

            // Execute
            return Proto.ExecuteCommands(cmdsList.ToArray());
        }

        /// <summary>
        /// Asks the device to lock or unlock masked bits at an address with a 9-byte request:
        /// 32-bit address, 32-bit mask and a 0/1 flag. success is true only when the one-byte reply
        /// is 1; the reply buffer starts zeroed.
        /// </summary>
        public string SetLock(UInt32 address, UInt32 mask, bool doLock, out bool success)
        {
            success = false;
            //Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            var minSendsize = 4 + 2 + 1 /*Act_Num_Sections + Address + Mask + LockOperation*/;
            // The send limit is checked before memory validity, so an oversize request reports the
            // message-buffer error first.
            if (minSendsize > GetMaxSendSize(0))
                return CommErr.GetErrDescr(Err.Master_SetRTOptionExceedDeviceMessageBuffer);
            if (!memoryInfoIsValid)
                return CommErr.GetErrDescr(Err.Master_MemoryInfoIsInvalid);

            var response = new byte[1];
            int resultSize = 1;
            var doLockValue = (doLock ? (byte)1 : (byte)0);
            var command = Enumerable.Concat(Enumerable.Concat(BitConverter.GetBytes(address), BitConverter.GetBytes(mask)), new byte[] { doLockValue }).ToArray();
            var err = Proto.ExecuteCommand(Commands.SetLock, command, true, response, ref resultSize, GetTimeout());
            if (response[0] == 1)
                success = true;
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Prepares the device for periodic reads with a 16-bit section count and a 32-bit maximum
        /// read size; a 32-bit reply of zero means success. maxGetSize above the receive limit is
        /// rejected locally, and zero sections return success without a command.
        /// </summary>
        public string InitMemoryAreasForPeriodic(UInt16 sectionsCount, UInt32 maxGetSize)
        {
            //Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            if (!memoryInfoIsValid)
                return CommErr.GetErrDescr(Err.Master_MemoryInfoIsInvalid);
            if (sectionsCount == 0)
                return CommErr.GetErrDescr(Err.Ok);

            if (maxGetSize > GetMaxReceiveSize(6))
                return CommErr.GetErrDescr(Err.Master_MemAreasExceedCapability);

            var reqBuf = new byte[6];
            var respBuf = new byte[4];
            int resultSize = respBuf.Length;
            int pos = 0;
            Buffer.BlockCopy(BitConverter.GetBytes(sectionsCount), 0, reqBuf, pos, 2);
            pos += 2;
            Buffer.BlockCopy(BitConverter.GetBytes(maxGetSize), 0, reqBuf, pos, 4);
            pos += 4;
            Err err = Proto.ExecuteCommand(Commands.InitMemoryAreasForPeriodic, reqBuf, true, respBuf, ref resultSize, GetTimeout());
            if (err == Err.Ok)
            {
                if (BitConverter.ToUInt32(respBuf, 0) == (UInt32)0)
                    return CommErr.GetErrDescr(Err.Ok);
                else
                    return CommErr.GetErrDescr(Err.Master_UnableInitMemAreas);
            }
            else
                return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Defines periodic section sectionIndex as 32-bit address and size pairs behind a 16-bit
        /// index and count; the whole request must fit GetMaxSendSize(6), e.g. a 100-byte limit
        /// allows 12 pairs and a 13th returns Master_UnableSetMemoryAreas. A nonzero 32-bit reply
        /// becomes a mismatch error.
        /// </summary>
        public string SetMemoryAreasForPeriodic(UInt16 sectionIndex, List<MemorySectionInfo> sections)
        {
            //Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            if (!memoryInfoIsValid)
                return CommErr.GetErrDescr(Err.Master_MemoryInfoIsInvalid);

            int maxsize = GetMaxSendSize(6);
            var reqBuf = new byte[4 + 8 * sections.Count];// 8 > 32 bit address + 32 bit size
            var respBuf = new byte[4]; //32 bit
            int resultSize = respBuf.Length;
            int pos = 0;
            Buffer.BlockCopy(BitConverter.GetBytes(sectionIndex), 0, reqBuf, pos, 2);
            pos += 2;
            // BitConverter.GetBytes on the int count gives four bytes and only the first two are
            // copied, its low half on a little-endian host.
            Buffer.BlockCopy(BitConverter.GetBytes(sections.Count), 0, reqBuf, pos, 2);
            pos += 2;
            foreach (var section in sections)
            {
                if (pos + 4 + 4 > maxsize)
                    return CommErr.GetErrDescr(Err.Master_UnableSetMemoryAreas);
                Buffer.BlockCopy(BitConverter.GetBytes(section.Address), 0, reqBuf, pos, 4);
                pos += 4;
                Buffer.BlockCopy(BitConverter.GetBytes(section.Size), 0, reqBuf, pos, 4);
                pos += 4;
            }
            Err err = Proto.ExecuteCommand(Commands.SetMemoryAreasForPeriodic, reqBuf, true, respBuf, ref resultSize, GetTimeout());
            if (err == Err.Ok)
            {
                if (BitConverter.ToUInt32(respBuf, 0) == (UInt32)0)
                    return CommErr.GetErrDescr(Err.Ok);
                else
                    return CommErr.GetErrDescr(Err.Master_UnableSetMemoryAreasMismatch);
            }
            else
                return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Reads the device's task counter for periodic reads from the first 16 bits of a 4-byte
        /// reply; it stays 0 on failure.
        /// </summary>
        public string GetMemoryStatusForPeriodic(out UInt16 taskCounter)
        {
            taskCounter = 0;
            //Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            if (!memoryInfoIsValid)
                return CommErr.GetErrDescr(Err.Master_MemoryInfoIsInvalid);

            byte[] reqBuf = null;
            var respBuf = new byte[4]; //16 bit > TaskCounter - 16 bit Allignement
            int resultSize = respBuf.Length;
            Err err = Proto.ExecuteCommand(Commands.GetMemoryStatusForPeriodic, reqBuf, true, respBuf, ref resultSize, GetTimeout());
            if (err == Err.Ok)
                taskCounter = BitConverter.ToUInt16(respBuf, 0);
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Reads a prepared periodic section into a fresh array of memoryToReadSize bytes; memory
        /// stays null on failure, and no XOR decoding is applied here.
        /// </summary>
        public string GetMemoryForPeriodic(UInt16 sectionIndex, UInt32 memoryToReadSize, out byte[] memory)
        {
            memory = null;
            //Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            if (!memoryInfoIsValid)
                return CommErr.GetErrDescr(Err.Master_MemoryInfoIsInvalid);

            var reqBuf = new byte[2];
            var respBuf = new byte[memoryToReadSize];
            int resultSize = respBuf.Length;
            Buffer.BlockCopy(BitConverter.GetBytes(sectionIndex), 0, reqBuf, 0, sizeof(UInt16));
            Err err = Proto.ExecuteCommand(Commands.GetMemoryForPeriodic, reqBuf, true, respBuf, ref resultSize, GetTimeout());
            if (err == Err.Ok)
            {
                memory = new byte[memoryToReadSize];
                Buffer.BlockCopy(respBuf, 0, memory, 0, (int)memoryToReadSize);
            }
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// XOR-encodes the first size bytes with the low byte of seed for devices of major version
        /// 1 at minor 3 or later, with version 1.3 using XOR_MASK instead; other devices get the
        /// input array back unchanged. E.g. seed 0x1234 uses 0x34, turning 0x41 into 0x75.
        /// </summary>
        byte[] Encrypt(byte[] buffer, UInt32 size, int seed)
        {
            if (DeviceIsCompatibleWith(1, 3))
            {
                if (compatibilityInfo.MinorCompatibilityVersion == 3) //V1.3 is a special case
                    seed = XOR_MASK;
                // Bytes past size stay zero in the new array.
                var enbuffer = new byte[buffer.Length];
                for (int i = 0; i < size; i++)
                {
                    enbuffer[i] = (byte)(buffer[i] ^ (byte)seed);
                }
                return enbuffer;
            }
            else
                return buffer;
        }

        /// <summary>
        /// XOR with the same key restores the input, so decoding is the same operation as encoding.
        /// </summary>
        byte[] Decrypt(byte[] buffer, UInt32 size, int seed)
        {
            return Encrypt(buffer, size, seed);
        }

        /// <summary>
        /// Reads one task's 11-byte record: 16-bit id, 8-bit status and two 32-bit times; requires
        /// valid memory info.
        /// </summary>
        public string GetTaskInfo(int nTask, out TaskInfo taskInfo)
        {
            taskInfo = new TaskInfo();

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            if (!memoryInfoIsValid)
                return CommErr.GetErrDescr(Err.Master_MemoryInfoIsInvalid);

            // Execute command
            var readBuffer = new byte[2 + 1 + 4 + 4]; // 16 bit for Id + 8 bit TaskStatus + 32 bit WorkingTime + 32 bit SchedulingTime
            var reqBuf = new byte[2];
            int resultSize = readBuffer.Length;
            Buffer.BlockCopy(BitConverter.GetBytes((UInt16)nTask), 0, reqBuf, 0, 2);

            var err = Proto.ExecuteCommand(Commands.GetTaskInfo, reqBuf, true, readBuffer, ref resultSize, GetTimeout());

            if (err == Err.Ok)
                // Get data from command
                taskInfo = new TaskInfo(nTask, readBuffer);

            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Reads 170-byte task records in batches of (GetMaxReceiveSize(6) − 2) / 170, each request
        /// carrying batch size and start index; e.g. 700 gives 4 per batch, so 10 tasks go as 4, 4
        /// and 2. If the device reports a different total, the method restarts with that total and
        /// drops what it had.
        /// </summary>
        public string GetTasksInfo(int nTasks, out TaskInfoEx[] tasksInfo)
        {
            tasksInfo = new TaskInfoEx[0];
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            if (!memoryInfoIsValid)
                return CommErr.GetErrDescr(Err.Master_MemoryInfoIsInvalid);

            int cmdCount = 0;

            string err = null;
            byte[] readBuffer;
            int maxTasks = (GetMaxReceiveSize(6) - 2) / 170;
            ushort tasksLeft = 0;
            var resultTasks = new List<TaskInfoEx>();
            byte[] reqBuf;
            do
            {
                // Trims the last batch to the tasks still missing.
                if (tasksLeft + maxTasks > nTasks)
                    maxTasks = nTasks - tasksLeft;
                reqBuf = new byte[4];
                Buffer.BlockCopy(BitConverter.GetBytes((UInt16)maxTasks), 0, reqBuf, 0, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(tasksLeft), 0, reqBuf, 2, 2);
                int len = 2 + maxTasks * 170; // 16 bit for sent tasks + (number of tasks * full info size)
                readBuffer = new byte[len];

                err = ExecuteCommand(Commands.GetTasksInfo, reqBuf, true, readBuffer, ref len, GetTimeout());
                if (!string.IsNullOrEmpty(err))
                    return err;
                int numtasksresp = BitConverter.ToInt16(readBuffer, 0);
                if (numtasksresp != nTasks)
                    return GetTasksInfo(numtasksresp, out tasksInfo);
                int pos = 2;
                byte[] taskInfo = new byte[170];
                //Get data from command
                for (; pos < len; pos += 170)
                {
                    // Splits the reply into 170-byte records numbered by cmdCount, which keeps
                    // counting across batches.
                    Buffer.BlockCopy(readBuffer, pos, taskInfo, 0, 170);
                    resultTasks.Add(new TaskInfoEx(cmdCount++, taskInfo));
                }

                tasksLeft += (UInt16)maxTasks;
            }
            while (tasksLeft < nTasks);

            tasksInfo = resultTasks.ToArray();
            return err;
        }

        // Get Tasks Status (Task, Scheduling Time, Cycle Time, Number Of overruns)
        public string GetTasksStatus(int nTasks, out TaskInfo[] tasksInfo)
        {
            // Reads 11-byte status records for nTasks tasks, splitting into several requests when
            // the whole reply plus 4 alignment bytes exceeds the receive limit; each reply's data
            // lands behind a shared 2-byte header in response.
            string err = null;
            byte[] req = new byte[0];
            byte[] readBuffer = new byte[0];
            tasksInfo = new TaskInfo[0];

            try
            {
                // Check connection
                if (!IsConnected())
                    return CommErr.GetErrDescr(Err.Master_NotConnected);
                if (!memoryInfoIsValid)
                    return CommErr.GetErrDescr(Err.Master_MemoryInfoIsInvalid);

                // Calc packet needs total size, max response packet size and header size
                int TasksInfoSize = sizeof(UInt16) + sizeof(Byte) + sizeof(UInt32) + sizeof(UInt32);
                int TotalTasksInfoSize = TasksInfoSize * nTasks;
                int HeaderResponsePacketSize = sizeof(UInt16);
                int TotalPacketResponseSize = HeaderResponsePacketSize + TotalTasksInfoSize;
                int AlignmentSize = sizeof(UInt32);
                int MaxTasks = nTasks;
                int MaxResponsePacketSize = GetMaxReceiveSize(6);

                // if whole packet size is greater then max response packet size we must split it
                if ((TotalPacketResponseSize + AlignmentSize) > MaxResponsePacketSize)
                    MaxTasks = (MaxResponsePacketSize - AlignmentSize - HeaderResponsePacketSize) / TasksInfoSize;

                // E.g. with a limit of 300 and too many tasks for one reply, (300 − 4 − 2) / 11
                // gives 26 tasks per request.
                int responseSize = HeaderResponsePacketSize + TasksInfoSize * MaxTasks;
                int done = 0;
                int howmany = MaxTasks;
                byte[] response = new byte[TotalPacketResponseSize];
                int received = 0;

                while (done < nTasks)
                {
                    req = new byte[4];
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt16)howmany), 0, req, 0, sizeof(UInt16));
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt16)done), 0, req, sizeof(UInt16), sizeof(UInt16));
                    readBuffer = new byte[GetMaxReceiveSize(6)];

                    // Each request carries the batch size and the index of the first task in it.
                    err = ExecuteCommand(Commands.GetTasksStatus, req, true, readBuffer, ref responseSize, GetTimeout());
                    if (!string.IsNullOrEmpty(err))
                        return err;

                    // Each reply rewrites the header, so the count checked below comes from the
                    // last reply.
                    Buffer.BlockCopy(readBuffer, 0, response, 0, HeaderResponsePacketSize);
                    Buffer.BlockCopy(readBuffer, HeaderResponsePacketSize, response, HeaderResponsePacketSize + received, responseSize - HeaderResponsePacketSize);
                    received += responseSize - HeaderResponsePacketSize;

                    done += howmany;
                }

                // A count different from nTasks fails with both numbers in the message.
                int numtasksresp = BitConverter.ToInt16(response, 0);
                if (numtasksresp != nTasks)
                    return CommErr.GetErrDescr(CommErr.SetErr(Err.Master_UnmatchedTaskCount, numtasksresp, nTasks));

                //Convert read info structures
                int pos = HeaderResponsePacketSize;
                tasksInfo = new TaskInfo[nTasks];

                byte[] msg = new byte[TasksInfoSize];
                for (var numTask = 0; numTask < nTasks; numTask++)
                {
                    Buffer.BlockCopy(response, pos, msg, 0, TasksInfoSize);
                    tasksInfo[numTask] = new TaskInfo(numTask, msg);
                    pos += msg.Length;
                }
            }
            catch (Exception ex)
            {
                // Logs the last request and response as hex before rethrowing, so the caller still
                // receives the original exception.
                var logger = IoC.Instance.Resolve<ILoggerService>();
                var sreq = string.Format("GetTasksStatus has crashed\n" + 
                                         "Request Message : {0}\n" +
                                         "Response Message : {1}", BitConverter.ToString(req), BitConverter.ToString(readBuffer));
                logger.Error(sreq, ex);
                throw;
            }
            return err;
        }

        /// <summary>
        /// Reads 28-byte monitor records; when the device reports a different task count the
        /// request is repeated once with that count, and a second mismatch is an error.
        /// </summary>
        public string GetTaskMonitor(int nTasks, out TaskMonitorInfo[] monitorsInfo)
        {
            monitorsInfo = new TaskMonitorInfo[0];
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            var monitorInfoSize = 28;
            // Execute command
            var req = new byte[2];
            Buffer.BlockCopy(BitConverter.GetBytes((UInt16)nTasks), 0, req, 0, 2);
            var respLen = 2 + nTasks * monitorInfoSize; // 16 bit task count + n * monitor info
            var readBuffer = new byte[respLen];
            var err = ExecuteCommand(Commands.GetTasksMonitor, req, true, readBuffer, ref respLen, GetTimeout());

            if (!string.IsNullOrEmpty(err))
                return err;

            int numtasksrsp = BitConverter.ToInt16(readBuffer, 0);
            if (numtasksrsp != nTasks)
            {
                nTasks = numtasksrsp;
                Buffer.BlockCopy(BitConverter.GetBytes((UInt16)nTasks), 0, req, 0, 2);
                respLen = 2 + nTasks * monitorInfoSize;
                readBuffer = new byte[respLen];

                err = ExecuteCommand(Commands.GetTasksMonitor, req, true, readBuffer, ref respLen, GetTimeout());

                if (!string.IsNullOrEmpty(err))
                    return err;

                numtasksrsp = BitConverter.ToInt16(readBuffer, 0);
                if (numtasksrsp != nTasks)
                    return CommErr.GetErrDescr(CommErr.SetErr(Err.Master_UnmatchedTaskCount, numtasksrsp, nTasks));
            }

            var rspPos = 2;// after 16 bit task count
            // Sized to the count both sides agree on after the retry.
            monitorsInfo = new TaskMonitorInfo[Math.Min(nTasks, numtasksrsp)];
            for (var n = 0; n < Math.Min(nTasks, numtasksrsp); n++)
            {
                byte[] taskInfo = new byte[monitorInfoSize];
                Buffer.BlockCopy(readBuffer, rspPos, taskInfo, 0, monitorInfoSize);
                monitorsInfo[n] = new TaskMonitorInfo(taskInfo);
                rspPos += monitorInfoSize;
            }
            return err;
        }

        /// <summary>
        /// Resets task monitoring on the device; there is no payload in either direction.
        /// </summary>
        public string InitTaskMonitor()
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            var respLen = 0;
            return CommErr.GetErrDescr(Proto.ExecuteCommand(Commands.InitTasksMonitor, null, true, null, ref respLen, GetTimeout()));
        }

        /// <summary>
        /// Sends the command without a breakpoint by passing a default-constructed
        /// CommandBreakPoint.
        /// </summary>
        public string TaskCommand(int nTask, int cmd)
        {
            return TaskCommand(nTask, cmd, new CommandBreakPoint());
        }
        /// <summary>
        /// Sends a 10-byte task command: task, command, then breakpoint POU id and offset, which
        /// stay zero when the breakpoint is disabled. targetAppStatus becomes Unknown whatever the
        /// outcome, so IsAppRunning asks the device again.
        /// </summary>
        public string TaskCommand(int nTask, int cmd, CommandBreakPoint breakPoint)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            var cmdParams = new byte[sizeof(UInt16) + sizeof(UInt16) + sizeof(UInt16) + sizeof(UInt32)]; //Task + CMD + BP Pou ID + BP Address
            var resultLen = 0;
            Buffer.BlockCopy(BitConverter.GetBytes((UInt16)nTask), 0, cmdParams, 0, sizeof(UInt16));
            Buffer.BlockCopy(BitConverter.GetBytes((UInt16)cmd), 0, cmdParams, 2, sizeof(UInt16));
            if (breakPoint.Enabled)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(breakPoint.PouId), 0, cmdParams, 4, sizeof(UInt16));
                Buffer.BlockCopy(BitConverter.GetBytes(breakPoint.Offset), 0, cmdParams, 6, sizeof(UInt32));
            }
            var err = Proto.ExecuteCommand(Commands.TaskCommand, cmdParams, true, null, ref resultLen, GetTimeout());
            targetAppStatus = TargetAppStatus.Unknown;
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Reads a task's contexts in batches of 24-byte records: each reply starts with a status
        /// byte and the 16-bit total, and the latest total drives the loop. The first request asks
        /// for up to 15 because the total is not known yet; e.g. a batch limit of 10 and a device
        /// total of 23 give requests of 10, 10 and 3.
        /// </summary>
        public string GetContext(int taskId, out int taskStatus, out TaskContext[] taskContexts)
        {
            taskContexts = new TaskContext[0];
            taskStatus = 0;
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            if (!memoryInfoIsValid)
                return CommErr.GetErrDescr(Err.Master_MemoryInfoIsInvalid);

            int lowID = 0;

            int headerSize = sizeof(Byte) + sizeof(UInt16);
            // Batch limit is the receive size minus the 3-byte header, divided by 24 bytes per
            // context and rounded down.
            int maxNumOfContexts = (int)Math.Floor(((double)GetMaxReceiveSize() - headerSize) / 24.0);

            int totalSize = 15;
            int sizeLast = totalSize;
            int recMaxSize = maxNumOfContexts;
            int contexts_received = 0;
            var totalContexts = new List<TaskContext>();
            do
            {
                int contexts_to_receive;
                if (recMaxSize < sizeLast)
                    contexts_to_receive = recMaxSize;
                else
                    contexts_to_receive = sizeLast;
                var taskParameters = new WriteBuffer();
                // Request is task id, batch size and first context index, each cast to UInt16
                // because WriteBuffer accepts nothing else.
                taskParameters.Write((UInt16)taskId, (UInt16)contexts_to_receive, (UInt16)lowID);
                byte[] req = taskParameters.GetBuffer();
                int taskContextPacketSize = headerSize + contexts_to_receive * 24; // 1 byte for TaskStatus + 16 bit total count + 24 bytes for each context
                byte[] readBuffer = new byte[taskContextPacketSize];

                string err = ExecuteCommand(Commands.GetContextInfo, req, true, readBuffer, ref taskContextPacketSize, GetTimeout());
                if (!string.IsNullOrEmpty(err))
                    return err;

                var responseStream = new ReadBuffer(readBuffer);
                //get how much processed contexts by plc
                taskStatus = responseStream.ReadByte();
                totalSize = responseStream.ReadUInt16();
                // Caps the batch when the device holds fewer contexts than asked, so a total of 0
                // ends the loop with no contexts.
                if (contexts_to_receive + lowID > totalSize)
                    contexts_to_receive = totalSize - lowID;

                for (int i = 0; i < contexts_to_receive; i++)
                {
                    var taskContextBytes = responseStream.Read(24);
                    totalContexts.Add(new TaskContext(taskContextBytes));
                }

                contexts_received += contexts_to_receive;
                sizeLast = totalSize - contexts_received;
                lowID += contexts_to_receive;

            } while (contexts_received < totalSize);
            taskContexts = totalContexts.ToArray();
            // Success is returned as null.
            return null;
        }

        /// <summary>
        /// Reads entry points for POU ids lowID through hiID inclusive; each reply is a status
        /// byte, where nonzero fails, followed by 4 bytes per POU. Larger ranges are fetched in
        /// batches of (GetMaxReceiveSize(6) − 1) / 4.
        /// </summary>
        public string GetPouEntryPoint(int lowID, int hiID, out uint[] pous)
        {
            pous = new uint[0];
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            if (!memoryInfoIsValid)
                return CommErr.GetErrDescr(Err.Master_MemoryInfoIsInvalid);

            int pouReq = (hiID - lowID) + 1;
            int startPouNum = lowID;
            int reqRespSize = 2 * (2);// 16 bit number of pous + 16 bit first pou

            var req = new byte[reqRespSize];
            int responseLenthOneCommand = 1 + (pouReq * 4); // 1 bytes for ExecutionStatus Flag + 4*numberPouReq for the PouEntryPoints
            int cmdRetrieved = responseLenthOneCommand;
            byte[] cmdRetrBuffer = new byte[cmdRetrieved];
            // Single request when the whole reply fits; the status byte is dropped when copying.
            if (responseLenthOneCommand <= GetMaxReceiveSize(6))
            {
                int len = responseLenthOneCommand;
                byte[] cmdRetrBuffer2 = new byte[len];
                Buffer.BlockCopy(BitConverter.GetBytes((UInt16)pouReq), 0, req, 0, sizeof(UInt16));
                Buffer.BlockCopy(BitConverter.GetBytes((UInt16)startPouNum), 0, req, sizeof(UInt16), sizeof(UInt16));
                //GET command
                var err = ExecuteCommand(Commands.GetPouEntryPoint, req, true, cmdRetrBuffer2, ref len, GetTimeout());

                if (!string.IsNullOrEmpty(err))
                    return err;
               
                if (cmdRetrBuffer2[0] != 0)
                    return CommErr.GetErrDescr(CommErr.SetErr(Err.Master_PouEntryPointInvalid, pouReq, startPouNum));

                Buffer.BlockCopy(cmdRetrBuffer2, 1, cmdRetrBuffer, 0, len - 1);
            }
            else // Verify the maximun number of poullation supported ((ResponsePacketMaxSize-1) / 4)
            {
                // E.g. 100 POUs with a 201-byte limit go as two batches of 50, starting at lowID
                // and lowID+50 and copied to byte offsets 0 and 200.
                int numTotalPouMissing = 0;
                int numMaxPouOnePacket = (GetMaxReceiveSize(6) - 1) / 4;
                int responseLenthOneCommand2 = 1 + (numMaxPouOnePacket * 4); //byte for ExecutionStatus Flag + 4*numberPouReq for the PouEntryPoints
                int cmdRetrieved2 = responseLenthOneCommand2;
                byte[] cmdRetrBuffer2 = new byte[cmdRetrieved2];
                int numCycle = 0;
                do
                {
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt16)numMaxPouOnePacket), 0, req, 0, sizeof(UInt16));
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt16)(startPouNum + numCycle)), 0, req, sizeof(UInt16), sizeof(UInt16));

                    //GET command
                    var err = ExecuteCommand(Commands.GetPouEntryPoint, req, true, cmdRetrBuffer2, ref cmdRetrieved2, GetTimeout());

                    if (!string.IsNullOrEmpty(err))
                        return err;

                    if (cmdRetrBuffer2[0] != 0)
                        return CommErr.GetErrDescr(CommErr.SetErr(Err.Master_PouEntryPointInvalid, numMaxPouOnePacket, startPouNum));

                    Buffer.BlockCopy(cmdRetrBuffer2, 1, cmdRetrBuffer, numCycle * 4, cmdRetrieved2 - 1);
                    
                    numCycle += numMaxPouOnePacket;
                    numTotalPouMissing += numMaxPouOnePacket;
                    // Shrinks the last batch to the POUs still missing.
                    if (numCycle + numMaxPouOnePacket > pouReq)
                        numMaxPouOnePacket = pouReq - numCycle;

                } while (numTotalPouMissing < pouReq);
            }

            // Entry points are decoded as 32-bit values in host byte order.
            pous = new uint[pouReq];
            for (int i = 0; i < pouReq; i++)
            {
                pous[i] = BitConverter.ToUInt32(cmdRetrBuffer, i * 4);
            }
            return null;
        }

        /// <summary>
        /// Clears the application with a non-compact command and 4500 extra timeout; memory info is
        /// invalidated even if the command fails, and a nonzero device code returns before
        /// targetAppStatus is reset.
        /// </summary>
        public string ClearApp()
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            int maxsize = 4;
            var readBuffer = new byte[maxsize];
            var err = Proto.ExecuteCommand(Commands.ClearApp, null, false, readBuffer, ref maxsize, GetTimeout(4500));

            memoryInfoIsValid = false;

            if (err == Err.Ok)
            {
                var clearError = CommErrorCodes.ConvertTargetErr(BitConverter.ToInt32(readBuffer, 0));
                if (clearError != Err.Ok)
                    return CommErr.GetErrDescr(clearError);
            }

            targetAppStatus = TargetAppStatus.Unknown;
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Loads the application in startMode; on transport success the device's 32-bit result code
        /// decides the returned string, and targetAppStatus is reset only when the transport fails.
        /// Memory info is invalidated either way.
        /// </summary>
        public string LoadApp(AppStartMode startMode)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            var reqBuf = new byte[1];
            reqBuf[0] = (byte)startMode;
            int maxsize = 4;
            var readBuffer = new byte[maxsize];
            var err = Proto.ExecuteCommand(Commands.LoadApp, reqBuf, true, readBuffer, ref maxsize, GetTimeout());

            memoryInfoIsValid = false;

            if (err == Err.Ok)
                return CommErrorCodes.ToString(BitConverter.ToInt32(readBuffer, 0));

            targetAppStatus = TargetAppStatus.Unknown;
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Starts the application with a one-byte start mode; the 4-byte reply is not examined, and
        /// targetAppStatus always becomes Unknown.
        /// </summary>
        public string StartApp(AppStartMode startMode)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            var reqBuf = new byte[1];
            reqBuf[0] = (byte)startMode;
            int maxsize = 4;
            var readBuffer = new byte[maxsize];
            var err = Proto.ExecuteCommand(Commands.StartApp, reqBuf, false, readBuffer, ref maxsize, GetTimeout());

            targetAppStatus = TargetAppStatus.Unknown;
            // Return status
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Sends a 32-bit delay; memory info is invalidated after the command whatever its result.
        /// </summary>
        public string Shutdown(uint delay = 0)
        {
            var sizePayload = 4;
            var commandPayload = new byte[sizePayload];

            Buffer.BlockCopy(BitConverter.GetBytes(delay), 0, commandPayload, 0, sizePayload);

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            int maxsize = 0;

            var err = Proto.ExecuteCommand(Commands.Shutdown, commandPayload, false, null, ref maxsize, GetTimeout());

            memoryInfoIsValid = false;

            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Reads NumberOfSemaphores 16-bit states behind a 16-bit count; when the device reports a
        /// different nonzero count, NumberOfSemaphores adopts it and the call repeats, e.g. 10
        /// requested and 12 reported leads to a second request for 12.
        /// </summary>
        public string GetIDESemaphore(out SemaphoreStates[] semaphores)
        {
            semaphores = new SemaphoreStates[0];

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            // Execute command
            int maxsize = sizeof(UInt16) + sizeof(UInt16) * NumberOfSemaphores; // 16 bit number of requsted semaphores + number semaphores x 16
            var responseSize = maxsize;
            var reqBuf = new byte[sizeof(UInt16)];
            var readBuffer = new byte[responseSize];
            Buffer.BlockCopy(BitConverter.GetBytes(NumberOfSemaphores), 0, reqBuf, 0, sizeof(UInt16));
            var err = Proto.ExecuteCommand(Commands.GetIDESemaphore, reqBuf, true, readBuffer, ref maxsize, GetTimeout());
            
            UInt16 numSemReceived = BitConverter.ToUInt16(readBuffer, 0);
            if (numSemReceived > 0)
            {
                if (NumberOfSemaphores != numSemReceived)
                {
                    NumberOfSemaphores = numSemReceived;
                    return GetIDESemaphore(out semaphores);
                }
            }

            if (err == Err.Ok)
            {
                semaphores = new SemaphoreStates[NumberOfSemaphores];
                // States start after the 2-byte count, at byte 2 + 2·i.
                for (int i = 0; i < NumberOfSemaphores; i++)
                    semaphores[i] = (SemaphoreStates)BitConverter.ToInt16(readBuffer, i * 2 + 2);
            }

            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Looks up one semaphore by using its id as index into the full list; a list too short for
        /// that id gives Master_SemaphoreNotFound, and status defaults to Denied.
        /// </summary>
        private string GetSemaphoreStatus(SemaphoreIds semaphoreId, out SemaphoreStates status)
        {
            status = SemaphoreStates.Denied;
            string ret;

            SemaphoreStates[] semaphores;
            ret = GetIDESemaphore(out semaphores);
            if (!string.IsNullOrEmpty(ret))
                return ret;

            if (semaphores.Length <= (uint)semaphoreId)
                return CommErr.GetErrDescr(Err.Master_SemaphoreNotFound);

            status = semaphores[(uint)semaphoreId];
            return CommErr.GetErrDescr(Err.Ok);

        }

        // Set Breakpoint
        public string SetBreakpoint(BreakPointInfo info, out ushort id)
        {
            // Creates a breakpoint from info's serialized bytes and returns the device's 16-bit
            // id, or 0 on failure.
            id = 0;
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            var responseSize = sizeof(UInt16);
            var readBuffer = new byte[responseSize];
            var infoPayload = info.GetBytes();
            var cmdPayload = new byte[infoPayload.Length];
            Buffer.BlockCopy(infoPayload, 0, cmdPayload, 0, infoPayload.Length);
            var err = Proto.ExecuteCommand(Commands.SetBreakpoint, cmdPayload, false, readBuffer, ref responseSize, GetTimeout());

            if (err == Err.Ok)
                id = BitConverter.ToUInt16(readBuffer, 0);
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Sends the breakpoint bytes followed by the data-breakpoint bytes and returns the new
        /// 16-bit id; requires valid memory info.
        /// </summary>
        public string SetDataBreakpoint(DataBreakPointInfo dinfo, BreakPointInfo info, out ushort id)
        {
            id = 0;
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);
            if (!memoryInfoIsValid)
                return CommErr.GetErrDescr(Err.Master_MemoryInfoIsInvalid);

            var responseSize = sizeof(UInt16);
            var readBuffer = new byte[responseSize];
            var infoPayload = info.GetBytes();
            var iinfoPayload = dinfo.GetBytes();
            var cmdPayload = new byte[infoPayload.Length + iinfoPayload.Length];
            Buffer.BlockCopy(infoPayload, 0, cmdPayload, 0, infoPayload.Length);
            Buffer.BlockCopy(iinfoPayload, 0, cmdPayload, infoPayload.Length, iinfoPayload.Length);
            var err = Proto.ExecuteCommand(Commands.CmdSetDataBreakpoint, cmdPayload, false, readBuffer, ref responseSize, GetTimeout());

            if (err == Err.Ok)
                id = BitConverter.ToUInt16(readBuffer, 0);
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Removes breakpoints by index; null is sent as count 0xFFFF with no list, an empty array
        /// as count 0. A list too large for one request is split into batches of GetMaxSendSize(2)
        /// / 2 sent through recursive calls that stop at the first error; e.g. 98 gives batches of
        /// 49, so 120 indexes go as 49, 49 and 22.
        /// </summary>
        public string RemoveBreakpoints(UInt16[] indexToRemove)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            if ((2 + (indexToRemove != null ? (indexToRemove.Length * 2) : 0)) > GetMaxSendSize())
            {
                var rspres = CommErr.GetErrDescr(Err.Ok);
                int numItemsMax = (int)Math.Floor(GetMaxSendSize(sizeof(UInt16)) / 2.0);
                if ((indexToRemove != null) && (indexToRemove.Length > 0))
                {
                    int numItemsleft = indexToRemove.Length;
                    int done = 0;
                    do
                    {
                        int todo = Math.Min(numItemsleft, numItemsMax);
                        ushort[] sendindexes = new ushort[todo];
                        Array.Copy(indexToRemove, done, sendindexes, 0, todo);
                        rspres = RemoveBreakpoints(sendindexes);
                        if (!string.IsNullOrEmpty(rspres))
                            return rspres;
                        numItemsleft -= todo;
                        done += todo;
                    } while (numItemsleft > 0);
                }

                return rspres;
            }

            UInt16 numItems = (UInt16)0xFFFF;
            int valuesSize = 0;
            if (indexToRemove != null)
            {
                valuesSize = (indexToRemove.Length * 2);
                numItems = (UInt16)indexToRemove.Length;
            }

            var cmdPayload = new byte[sizeof(UInt16) + valuesSize];
            Buffer.BlockCopy(BitConverter.GetBytes(numItems), 0, cmdPayload, 0, sizeof(UInt16));
            var pos = sizeof(UInt16);
            if (numItems != (UInt16)0xFFFF)
            {
                for (var i = 0; i < numItems; i++)
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(indexToRemove[i]), 0, cmdPayload, pos, sizeof(UInt16));
                    pos += sizeof(UInt16);
                }
            }

            var rspSz = 0;
            return CommErr.GetErrDescr(Proto.ExecuteCommand(Commands.RemoveBreakpoint, cmdPayload, true, null, ref rspSz, GetTimeout()));
        }

        /// <summary>
        /// Enables and disables breakpoints in one request: 16-bit enable count and indexes, then
        /// 16-bit disable count and indexes, with a null list sent as count 0xFFFF. Oversized
        /// requests are split, sending all enable batches first and then all disable batches, each
        /// with an empty opposite list.
        /// </summary>
        public string ChangeEnableBreakpoint(UInt16[] indexToEnable, UInt16[] indexToDisable)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            if ((2 + (indexToEnable != null ? (indexToEnable.Length * 2) : 0) + 2 + (indexToDisable != null ? (indexToDisable.Length * 2) : 0)) > GetMaxSendSize())
            {
                var rspres = CommErr.GetErrDescr(Err.Ok);
                // Batch size is half of GetMaxSendSize(4), rounded down, leaving room for both
                // counts.
                int numItemsMax = (int)Math.Floor(GetMaxSendSize(sizeof(UInt16) * 2) / 2.0);

                if ((indexToEnable != null) && (indexToEnable.Length > 0))
                {
                    int numItemsleft = indexToEnable.Length;
                    int done = 0;
                    do
                    {
                        int todo = Math.Min(numItemsleft, numItemsMax);
                        ushort[] sendindexes = new ushort[todo];
                        Array.Copy(indexToEnable, done, sendindexes, 0, todo);
                        rspres = ChangeEnableBreakpoint(sendindexes, new ushort[0]);
                        if (!string.IsNullOrEmpty(rspres))
                            return rspres;
                        numItemsleft -= todo;
                        done += todo;
                    } while (numItemsleft > 0);
                }

                if ((indexToDisable != null) && (indexToDisable.Length > 0))
                {
                    int numItemsleft = indexToDisable.Length;
                    int done = 0;
                    do
                    {
                        int todo = Math.Min(numItemsleft, numItemsMax);
                        ushort[] sendindexes = new ushort[todo];
                        Array.Copy(indexToDisable, done, sendindexes, 0, todo);
                        rspres = ChangeEnableBreakpoint(new ushort[0], sendindexes);
                        if (!string.IsNullOrEmpty(rspres))
                            return rspres;
                        numItemsleft -= todo;
                        done += todo;
                    } while (numItemsleft > 0);
                }

                return rspres;
            }

            int enableSize = 0;
            int disableSize = 0;
            UInt16 numEnableItems = (UInt16)0xFFFF;
            UInt16 numDisableItems = (UInt16)0xFFFF;
            if (indexToEnable != null)
            {
                enableSize = (indexToEnable.Length * 2);
                numEnableItems = (UInt16)indexToEnable.Length;
            }

            if (indexToDisable != null)
            {
                disableSize = (indexToDisable.Length * 2);
                numDisableItems = (UInt16)indexToDisable.Length;
            }

            var cmdPayload = new byte[sizeof(UInt16) + enableSize + sizeof(UInt16) + disableSize];
            Buffer.BlockCopy(BitConverter.GetBytes(numEnableItems), 0, cmdPayload, 0, sizeof(UInt16));
            int pos = sizeof(UInt16);
            if (numEnableItems != (UInt16)0xFFFF)
            {
                for (var i = 0; i < numEnableItems; i++)
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(indexToEnable[i]), 0, cmdPayload, pos, sizeof(UInt16));
                    pos += sizeof(UInt16);
                }
            }

            Buffer.BlockCopy(BitConverter.GetBytes(numDisableItems), 0, cmdPayload, pos, sizeof(UInt16));
            pos += sizeof(UInt16);
            if (numDisableItems != (UInt16)0xFFFF)
            {
                for (var i = 0; i < numDisableItems; i++)
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(indexToDisable[i]), 0, cmdPayload, pos, sizeof(UInt16));
                    pos += sizeof(UInt16);
                }
            }

            var rspSz = 0;
            return CommErr.GetErrDescr(Proto.ExecuteCommand(Commands.ChangeEnableBreakpoint, cmdPayload, true, null, ref rspSz, GetTimeout()));
        }
        
        /// <summary>
        /// Reads 32-bit hit counters for up to three indexes per request; four or more exceed the
        /// 8-byte request or 16-byte reply caps and are fetched two at a time through recursive
        /// calls, e.g. 5 indexes go as 2, 2 and 1.
        /// </summary>
        public string GetBreakpointHitCounter(UInt16[] breakpointIndexes, out CommandBreakPoint[] breakPoints)
        {
            breakPoints = new CommandBreakPoint[0];

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            int cmdMessageSize = 2 + (breakpointIndexes != null ? breakpointIndexes.Length * 2 : 0); //16 bit Counts + 16 bit for each request BreakID
            int respMessageSize = 2 + (breakpointIndexes != null ? breakpointIndexes.Length * 4 : 0); //16 bit Counts + 32 bit counter for each request BreakID

            if (cmdMessageSize > 8 || respMessageSize > 16)
            {
                var rspres = CommErr.GetErrDescr(Err.Ok);
                int maxItems = 2;
                if ((breakpointIndexes != null) && (breakpointIndexes.Length > 0))
                {
                    int numItemsleft = breakpointIndexes.Length;
                    int done = 0;
                    var allBreakPoint = new List<CommandBreakPoint>();
                    do
                    {
                        int todo = Math.Min(numItemsleft, maxItems);
                        ushort[] sendindexes = new ushort[todo];
                        CommandBreakPoint[] responseBreakPoints;
                        Array.Copy(breakpointIndexes, done, sendindexes, 0, todo);
                        rspres = GetBreakpointHitCounter(sendindexes, out responseBreakPoints);
                        if (!string.IsNullOrEmpty(rspres))
                            return rspres;
                        allBreakPoint.AddRange(responseBreakPoints);
                        numItemsleft -= todo;
                        done += todo;
                    } while (numItemsleft > 0);
                    breakPoints = allBreakPoint.ToArray();
                }

                return rspres;
            }

            var numItems = breakpointIndexes?.Length ?? 0;
            var cmdPayload = new byte[2 + (numItems * 2)]; //16 bit <Num Elems> + numItems * BreakPoint
            var respPayload = new byte[numItems * 4]; // numItems * 32 bit response

            Buffer.BlockCopy(BitConverter.GetBytes(numItems), 0, cmdPayload, 0, sizeof(UInt16));
            for (UInt16 i = 0; i < numItems; i++)
                Buffer.BlockCopy(BitConverter.GetBytes(breakpointIndexes[i]), 0, cmdPayload, sizeof(UInt16) + (i * sizeof(UInt16)), sizeof(UInt16));

            var rspSz = respPayload.Length;
            var err = ExecuteCommand(Commands.GetBreakpointHitCounter, cmdPayload, true, respPayload, ref rspSz, GetTimeout());
            if (!string.IsNullOrEmpty(err))
                return err;

            // Each result pairs the requested index with its counter and a zero offset.
            breakPoints = new CommandBreakPoint[numItems];
            for (var i = 0; i < numItems; i++)
                breakPoints[i] = new CommandBreakPoint(breakpointIndexes[i], 0x00000000, BitConverter.ToUInt32(respPayload, i * 4));

            return err;
        }

        /// <summary>
        /// Sets one breakpoint's counter with an 8-byte request whose item count is fixed at 1.
        /// </summary>
        public string SetBreakpointHitCounter(UInt16 indexBreakpoint, UInt32 value)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            var cmdPayload = new byte[8]; //16 bit num items + 16 bit index + 32 bit value
            Buffer.BlockCopy(BitConverter.GetBytes((UInt16)0x0001), 0, cmdPayload, 0, sizeof(UInt16));
            Buffer.BlockCopy(BitConverter.GetBytes(indexBreakpoint), 0, cmdPayload, sizeof(UInt16), sizeof(UInt16));
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, cmdPayload, sizeof(UInt16) + sizeof(UInt16), sizeof(UInt32));

            var respLen = 0;

            return CommErr.GetErrDescr(Proto.ExecuteCommand(Commands.SetBreakpointHitCounter, cmdPayload, true, null, ref respLen, GetTimeout()));
        }

        /// <summary>
        /// Starts profiling; the mode byte is sent only to devices at minor version 8 or later. The
        /// 16-bit status maps VM_PROFILING_OK to success, VM_PROFILING_NOT_AVAIL to out-of-memory
        /// and anything else to a start error carrying the status.
        /// </summary>
        public string StartProfiling(out ProfilingStartStatus result, ProfilingMode mode)
        {
            profilingMode = mode;
            result = ProfilingStartStatus.VM_PROFILING_NOT_AVAIL;
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            var responseSize = sizeof(UInt16);
            var readBuffer = new byte[responseSize];
            byte[] buffer = null;
            if (compatibilityInfo.MinorCompatibilityVersion >= 8)
            {
                buffer = new byte[1]; //{ mode }
                buffer[0] = (byte)mode;
            }


            var err = Proto.ExecuteCommand(Commands.StartProfiling, buffer, false, readBuffer, ref responseSize, GetTimeout());

            if (err == Err.Ok)
            {
                var startStatus = (ProfilingStartStatus)BitConverter.ToUInt16(readBuffer, 0);

                switch (startStatus)
                {
                    case ProfilingStartStatus.VM_PROFILING_OK:
                        err = Err.Ok;
                        break;
                    case ProfilingStartStatus.VM_PROFILING_NOT_AVAIL:
                        err = Err.Master_ProfilingOutOfMemory;
                        break;
                    default:
                        err = CommErr.SetErr(Err.Master_StartProfilingError, startStatus);
                        break;
                }

                result = startStatus;
            }

            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Stops profiling and maps any status other than VM_PROFILING_OK to a stop error carrying
        /// that status.
        /// </summary>
        public string StopProfiling()
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            var responseSize = sizeof(UInt16);
            var readBuffer = new byte[responseSize];
            var err = Proto.ExecuteCommand(Commands.EndProfiling, null, true, readBuffer, ref responseSize, GetTimeout());

            if (err == Err.Ok)
            {
                var stopStatus = (ProfilingStopStatus)BitConverter.ToUInt16(readBuffer, 0);

                if (stopStatus == ProfilingStopStatus.VM_PROFILING_OK)
                    err = Err.Ok;
                else
                    err = CommErr.SetErr(Err.Master_StopProfilingError, stopStatus);
            }

            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Reads 12-byte profiling entries page by page: each reply starts with a 16-bit status,
        /// and pages are requested by count and start index while the status says more follow. The
        /// data after each status is appended to a stream and split into PouProfile records at the
        /// end.
        /// </summary>
        public string GetProfiling(out PouProfile[] pous, out ProfilingMode mode)
        {
            mode = profilingMode;
            pous = new PouProfile[0];
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);


            string err = null;
            int headerResponseSize = 2 * 3;
            int statusSize = 2;
            int oneElemSize = 4 * 3;
            // Page size is GetMaxReceiveSize(8) divided by 12, e.g. 492 gives 41 entries per page.
            int numElemsToRequest = GetMaxReceiveSize(headerResponseSize + statusSize) / oneElemSize;

            int requestSize = 4;
            UInt16 numElemsToRequestPacket = (UInt16)numElemsToRequest;
            UInt16 numElemsStart = 0;

            var reqBuf = new byte[requestSize];
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    ProfilingGetProfilingStatus getProfilingStatus = ProfilingGetProfilingStatus.VM_PROFILING_NOT_AVAIL;
                    do
                    {
                        Buffer.BlockCopy(BitConverter.GetBytes(numElemsToRequestPacket), 0, reqBuf, 0, sizeof(UInt16));
                        Buffer.BlockCopy(BitConverter.GetBytes(numElemsStart), 0, reqBuf, sizeof(UInt16), sizeof(UInt16));

                        int sz = statusSize + (numElemsToRequest * oneElemSize);  //UInt16 ProfilingGetProfilingStatus + requested elements
                        var respBuffer2 = new byte[sz];
                        err = ExecuteCommand(Commands.GetProfiling, reqBuf, true, respBuffer2, ref sz, GetTimeout());

                        if (!string.IsNullOrEmpty(err))
                            return err;

                        getProfilingStatus = (ProfilingGetProfilingStatus)BitConverter.ToUInt16(respBuffer2, 0);

                        // NOT_AVAIL aborts with a profiling error; NOT_LAST advances the start
                        // index by one page; OK and any other status end the loop after this page
                        // is stored.
                        switch (getProfilingStatus)
                        {
                            case ProfilingGetProfilingStatus.VM_PROFILING_NOT_AVAIL:
                                return CommErr.GetErrDescr(Err.Master_ProfilingError);

                            case ProfilingGetProfilingStatus.VM_IS_NOT_LAST_PROFILING_PACKET:
                                numElemsStart += numElemsToRequestPacket;
                                break;

                            case ProfilingGetProfilingStatus.VM_PROFILING_OK:
                                break;
                        }

                        //Ignore bytes of ProfilingGetProfilingStatus
                        bw.Write(respBuffer2, 2, sz - 2);
                    }
                    while (getProfilingStatus == ProfilingGetProfilingStatus.VM_IS_NOT_LAST_PROFILING_PACKET);

                    bw.Flush();
                    var readBuffer2 = ms.ToArray();
                    // Entry count is the stream length divided by 12, rounded down.
                    pous = new PouProfile[readBuffer2.Length / 12];
                    for (int i = 0; i < pous.Length; i++)
                    {
                        byte[] rspElem = new byte[12];
                        Buffer.BlockCopy(readBuffer2, i * 12, rspElem, 0, 12);
                        pous[i] = new PouProfile(rspElem);
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Full download steered by settings.DownloadProcess, whose bool result means abort,
        /// permission or skip depending on the status it receives: check abort and file, load the
        /// binary, open the download IDE event, wait for the download semaphore, clear, download,
        /// load and start, refresh CRC and container info, then close the event. Callers treat a
        /// null or empty return as success.
        /// </summary>
        public string FullDownloadProcedure(FullDownloadSettings settings)
        {
            string err = null;

            settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.Init));
            // An abort requested before anything starts returns null after reporting
            // FinalOperations.
            if (settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.Abort)))
            {
                settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.FinalOperations));
                return err;
            }

            // A missing file matters only when a filename is given; BinaryData, when already
            // filled, is used instead of the file.
            if (!string.IsNullOrEmpty(settings.Filename) && !File.Exists(settings.Filename))
            {
                err = Resources.Resources.FullDownloadBinNotFound;
                settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.Error, err));
                return err;
            }

            // Start downloading
            settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.Starting));
            if (settings.BinaryData == null || settings.BinaryData.Length == 0)
                settings.BinaryData = File.ReadAllBytes(settings.Filename);
            settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.BinaryLoaded, (settings.BinaryData).Length));

            // Start download event
            StartIDEEvent(Communication.CommMasterTypes.EventIds.Download);

            // Download

            settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.CurrentOperation, Resources.Resources.FullDownloadReadSema));
            SemaphoreStates state;
            // A semaphore read failure ends the IDE event and returns at once.
            err = GetSemaphoreStatus(SemaphoreIds.Download, out state);
            if (!string.IsNullOrEmpty(err))
            {
                settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.Error, err));
                EndIDEEvent(Communication.CommMasterTypes.EventIds.Download);
                return err;
            }

            // The Wait state polls, with TaskUtils.Delay(100) between reads, until the semaphore
            // becomes Allowed, the callback grants a bypass, an abort is requested or a read
            // fails.
            if (state == SemaphoreStates.Wait)
            {
                settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.WaitingForDownloadPermission));
                bool usrAllow = false;
                usrAllow = settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.WaitingForDownloadPermissionBypass));
                while (!usrAllow)
                {
                    //Check abort
                    if (settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.Abort)))
                    {
                        EndIDEEvent(Communication.CommMasterTypes.EventIds.Download);
                        return Resources.Resources.FullDownloadAbort;
                    }

                    //wait 100ms 
                    TaskUtils.Delay(100);

                    //rcheck download semaphore
                    err = GetSemaphoreStatus(SemaphoreIds.Download, out state);
                    if (!string.IsNullOrEmpty(err))
                    {
                        settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.Error, err));
                        EndIDEEvent(Communication.CommMasterTypes.EventIds.Download);
                        return err;
                    }

                    if (state == SemaphoreStates.Allowed)
                    {
                        usrAllow = true;
                        settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.WaitingForDownloadPermissionAllowed));
                    }
                    else
                    {
                        usrAllow = settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.WaitingForDownloadPermissionBypass));
                    }
                }
            }
            // Denied stops the download unless the callback returns true for
            // WaitingForDownloadPermissionDenied, which lets it continue.
            if (state == SemaphoreStates.Denied)
            {
                if (!settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.WaitingForDownloadPermissionDenied)))
                {
                    err = Resources.Resources.FullDownloadPermissionDenied;
                    settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.Error, err));
                    EndIDEEvent(Communication.CommMasterTypes.EventIds.Download);
                    return err;
                }
            }

            settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.ReadyToStart));

            // Clear current app
            settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.CurrentOperation, Resources.Resources.FullDownloadClearing));
            // The current application is cleared before any bytes are sent.
            err = ClearApp();
            if (!string.IsNullOrEmpty(err))
            {
                settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.Error, err));
                EndIDEEvent(Communication.CommMasterTypes.EventIds.Download);
                return err;
            }

            // Download application
            if (!settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.Abort)))
            {
                settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.CurrentOperation, Resources.Resources.FullDownloadDownloading));
                settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.DownloadStarted, settings.BinaryData.Length));
                // FullDownload polls the same callback with Abort for cancellation and reports
                // progress in bytes.
                err = FullDownload(settings.BinaryData, settings.Flags, () => settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.Abort)), (int progressDownload) =>
                {
                    settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.DownloadProgress, progressDownload));
                }, settings.Encryption, settings.Password);
                settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.Downloaded));

                // Load application
                if (!string.IsNullOrEmpty(err))
                {
                    settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.Error, err));
                }
                else
                {
                    settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.DownloadCompleted));
                    // DoNotLoadApp ends with success right after the transfer.
                    if (settings.DoNotLoadApp)
                    {
                        settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.DownloadSuccess));
                    }
                    else
                    {
                        settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.CurrentOperation, Resources.Resources.FullDownloadLoading));
                        AppStartMode startType = AppStartMode.Download;
                        err = LoadApp(startType);

                        if (string.IsNullOrEmpty(err))
                        {
                            settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.ApplicationLoaded));

                            // A true result for ApplicationStarting leaves the loaded application
                            // unstarted.
                            if (!settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.ApplicationStarting)))
                            {
                                settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.CurrentOperation, Resources.Resources.FullDownloadStarting));
                                err = StartApp(startType);

                                if (string.IsNullOrEmpty(err))
                                {
                                    settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.ApplicationStarted));
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(err))
                        {
                            settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.Error, err));
                            settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.DownloadFailed));
                        }
                        else
                        {
                            settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.DownloadSuccess));
                        }
                    }
                }
            }

            // Update Commissioning Crc Info
            object value = null;
            // Errors from these option reads are ignored; the properties then keep their previous
            // values.
            if (string.IsNullOrEmpty(GetRTOption(RTOptions.CommissioningCrc, out value)))
                commissioningCrcinfo = (CommissioningCrcInfo)value;

            // Update container info
            value = null;
            if (string.IsNullOrEmpty(GetRTOption(RTOptions.ContainerInfo, out value)))
                containerInfo = (ContainerInfo)value;

            settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.DownloadEnded));
            // End download event
            EndIDEEvent(Communication.CommMasterTypes.EventIds.Download);

            settings.DownloadProcess(new DownloadProcessInfo(DownloadStatus.FinalOperations));

            return err;
        }

        /// <summary>
        /// Encodes the whole image first (none, AES or Speck with the password), then sends it
        /// through FullDownloadBegin, FullDownloadTransfer until offset reaches the encoded length,
        /// and FullDownloadEnd. offset counts encoded bytes consumed, not bytes on the wire, since
        /// segments may be compressed.
        /// </summary>
        private string FullDownload(byte[] filecontent, DownloadFlags flags, Func<bool> NeedAbort, Action<int> DownloadProcess, EncryptionType encryption = EncryptionType.None, string password = "")
        {
            if (NeedAbort())
                return CommErr.GetErrDescr(Err.Master_UserAbort);

            byte[] encrycontent;

            switch (encryption)
            {
                case EncryptionType.None:
                    encrycontent = filecontent;
                    break;
                case EncryptionType.AES:
                    var res = CommSecurity.AES.Encode(filecontent, 0, filecontent.Length, password, out encrycontent);
                    if (res != Err.Ok)
                        return CommErr.GetErrDescr(res);
                    break;
                case EncryptionType.Speck:
                    var res2 = CommSecurity.Speck.Encode(filecontent, 0, filecontent.Length, password, out encrycontent);
                    if (res2 != Err.Ok)
                        return CommErr.GetErrDescr(res2);
                    break;
                default:
                    return CommErr.GetErrDescr(Err.Security_GenericError);
            }

            int filesize = encrycontent.Length;
            string err = FullDownloadBegin(encryption, flags, encrycontent, out int offset, NeedAbort, DownloadProcess);
            if (!string.IsNullOrEmpty(err))
                return err;
            while (offset < filesize)
            {
                DownloadProcess(offset);
                if (NeedAbort())
                    return CommErr.GetErrDescr(Err.Master_UserAbort);

                err = FullDownloadTransfer(encrycontent, ref offset, NeedAbort, DownloadProcess);
                if (!string.IsNullOrEmpty(err))
                    return err;
            }

            DownloadProcess(offset);

            err = FullDownloadEnd();
            return err;
        }

        /// <summary>
        /// Top bit of a segment length word marks its payload as LZ4-compressed.
        /// </summary>
        const uint COMPRESS_FLAG = 0x80000000;

        /// <summary>
        /// Sends the first segment behind a 10-byte header: encryption type, flags, total image
        /// length and the segment length combined with the compression bit. Up to maxSize − 10 raw
        /// bytes are LZ4-compressed and sent raw instead when compression does not shrink them or
        /// the device minor version is 5 or lower.
        /// </summary>
        private string FullDownloadBegin(EncryptionType encryptionType, DownloadFlags flags, byte[] filecontent, out int offset, System.Func<bool> NeedAbort, Action<int> DownloadProcess)
        {
            offset = 0;

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            uint COMPRESS_RESP_FLAG = COMPRESS_FLAG;

            int maxSize = GetMaxSendSize(6);
            int headerBytesSize = 10;
            int maxCompressionOperationSize = maxSize - headerBytesSize;
            byte[] filecopy = ArrayExtensions.Slice(filecontent, 0, Math.Min(maxCompressionOperationSize, filecontent.Length));
            var compressOut = new MemoryStream();
            LZ4Utils.Compress(new MemoryStream(filecopy), compressOut, CompressionLevel.Fast);
            var compressed = StreamExtensions.ReadAllBytes(compressOut);

            if ((compressed.Length >= filecopy.Length) || (compatibilityInfo.MinorCompatibilityVersion <= 5))
            {
                compressed = filecopy;
                COMPRESS_RESP_FLAG = 0;
            }

            // E.g. with maxSize 250, up to 240 raw bytes are taken; if they compress to 180 bytes
            // the length word is 180 ^ 0x80000000 = 0x800000B4.
            int currSegment = Math.Min((maxSize - headerBytesSize), compressed.Length);
            byte encryption = (byte)encryptionType;
            var readBuffer = new byte[headerBytesSize + currSegment];

            int pos = 0;
            readBuffer[pos++] = encryption;
            readBuffer[pos++] = (byte)flags;
            Buffer.BlockCopy(BitConverter.GetBytes((UInt32)(filecontent.Length)), 0, readBuffer, pos, 4);
            pos += 4;
            Buffer.BlockCopy(BitConverter.GetBytes((UInt32)(currSegment ^ COMPRESS_RESP_FLAG)), 0, readBuffer, pos, 4);
            pos += 4;
            Buffer.BlockCopy(compressed, offset, readBuffer, pos, currSegment);
            pos += currSegment;

            var respLen = 4;
            var res = new byte[respLen];

            // Progress callbacks add their byte count to the offset captured here, before offset
            // moves past this segment's raw bytes.
            var tmp = offset;
            offset += filecopy.Length; // modifico il filepos adesso per non modificarlo in proto visto che è concorrente agli eventi
            // The clamp keeps offset within the image.
            if (offset > filecontent.Length)
                offset = filecontent.Length;
            var err = Proto.ExecuteCommand(Commands.FullDownloadBegin, readBuffer, false, res, ref respLen, GetTimeout(2500),
                (int count, int total) =>
                {
                    if (NeedAbort())
                        return Err.Master_UserAbort;
                    DownloadProcess(tmp + count);
                    return Err.Ok;
                });
            // Recorded whatever the result, for FullDownloadEnd.
            startTime = DateTime.Now;
            // On transport success the device's 32-bit result code decides the returned string.
            if (err == Err.Ok)
                return CommErrorCodes.ToString(BitConverter.ToInt32(res, 0));
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Sends the next segment at offset behind only a 4-byte length word, with the same
        /// compression choice as FullDownloadBegin, and advances offset by the raw bytes taken.
        /// </summary>
        private string FullDownloadTransfer(byte[] filecontent, ref int offset, Func<bool> NeedAbort, Action<int> DownloadProcess)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);


            uint COMPRESS_RESP_FLAG = COMPRESS_FLAG;

            int maxSize = GetMaxSendSize(6);
            int headerBytesSize = 4;
            int maxCompressionOperationSize = maxSize - headerBytesSize;
            byte[] filecopy = ArrayExtensions.Slice(filecontent, offset, Math.Min(maxCompressionOperationSize, filecontent.Length - offset));
            var compressOut = new MemoryStream();
            LZ4Utils.Compress(new MemoryStream(filecopy), compressOut, CompressionLevel.Fast);
            var compressed = StreamExtensions.ReadAllBytes(compressOut);

            if ((compressed.Length >= filecopy.Length) || (compatibilityInfo.MinorCompatibilityVersion <= 5))
            {
                compressed = filecopy;
                COMPRESS_RESP_FLAG = 0;
            }

            int currSegment = Math.Min(maxSize - headerBytesSize, compressed.Length);
            var readBuffer = new byte[sizeof(UInt32) + currSegment];
            Buffer.BlockCopy(BitConverter.GetBytes(currSegment ^ COMPRESS_RESP_FLAG), 0, readBuffer, 0, sizeof(UInt32));
            Buffer.BlockCopy(compressed, 0, readBuffer, 4, currSegment);

            var respLen = 4;
            var res = new byte[respLen];

            var tmp = offset;
            offset += filecopy.Length; // modifico il filepos adesso per non modificarlo in proto visto che è concorrente agli eventi
            if (offset > filecontent.Length)
                offset = filecontent.Length;
            var err = Proto.ExecuteCommand(
                Commands.FullDownloadTransfer, readBuffer, false, res, ref respLen, GetTimeout(2500),
                (int count, int total) =>
                {
                    if (NeedAbort())
                        return Err.Master_UserAbort;
                    DownloadProcess(tmp + count);
                    return Err.Ok;
                });

            if (err == Err.Ok)
                return CommErrorCodes.ToString(BitConverter.ToInt32(res, 0));
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Closes the download; targetAppStatus is reset only when the transport fails, otherwise
        /// the device's result code decides the string.
        /// </summary>
        private string FullDownloadEnd()
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);


            var respLen = 4;
            var res = new byte[respLen];
            var err = Proto.ExecuteCommand(Commands.FullDownloadEnd, null, false, res, ref respLen, GetTimeout(2500));
            var elapsedTime = DateTime.Now - startTime;
            if (err == Err.Ok)
                return CommErrorCodes.ToString(BitConverter.ToInt32(res, 0));
            targetAppStatus = TargetAppStatus.Unknown;
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Marks the start of an IDE event by its 32-bit id; FullDownloadProcedure pairs it with
        /// EndIDEEvent on every exit after the start.
        /// </summary>
        public string StartIDEEvent(EventIds ev)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            var reqBuf = new byte[sizeof(UInt32)]; // evid
            Buffer.BlockCopy(BitConverter.GetBytes((UInt32)ev), 0, reqBuf, 0, sizeof(UInt32));
            var resLen = 0;
            return CommErr.GetErrDescr(Proto.ExecuteCommand(Commands.SetIDEEvent, reqBuf, true, null, ref resLen, GetTimeout()));
        }

        /// <summary>
        /// Closes the event opened by StartIDEEvent.
        /// </summary>
        public string EndIDEEvent(EventIds ev)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            var reqBuf = new byte[sizeof(UInt32)]; // evid
            Buffer.BlockCopy(BitConverter.GetBytes((UInt32)ev), 0, reqBuf, 0, sizeof(UInt32));
            var resLen = 0;
            return CommErr.GetErrDescr(Proto.ExecuteCommand(Commands.ResetIDEEvent, reqBuf, true, null, ref resLen, GetTimeout()));
        }

        /// <summary>
        /// Uploads either a snapshot, where code is the start offset and no size is known, or an
        /// application block whose offset and size GetAppBlockInfo supplies. A sub-range narrows
        /// the block only when subOffset + subSize is below the block size; e.g. block 1000 at 5000
        /// with subOffset 100 and subSize 200 reads 200 bytes from 5100, and subSize 0 reads 900.
        /// </summary>
        public string FullUpload(UploadTypes uploadType, out byte[] filecontent, Func<bool> NeedAbort, Func<int, int, Err> UploadProcess, Func<int, int, Err> DownloadProcess, int code = 0, int subCode = 0, int subOffset = 0, int subSize = 0)
        {
            filecontent = new byte[0];
            if (NeedAbort())
                return CommErr.GetErrDescr(Err.Master_UserAbort);

            int blockOffset = 0;
            int blockSize = 0;

            string err = null;
            switch (uploadType)
            {
                case UploadTypes.Snapshot:
                    blockOffset = code;
                    break;
                case UploadTypes.AppBlock:
                    err = GetAppBlockInfo(code, subCode, out blockOffset, out blockSize);
                    break;
            }
            
            if (!string.IsNullOrEmpty(err))
                return err;

            int offset = 0;
            if (subOffset + subSize < blockSize)
            {
                if (subOffset > 0)
                {
                    blockOffset += subOffset;
                    blockSize -= subOffset;
                }
                if (subSize > 0)
                {
                    blockSize = subSize;
                }
            }   
            
            // The progress lambdas read the local offset when called, so they report the position
            // reached so far plus the bytes in flight.
            err = FullUploadBegin(uploadType, out filecontent, out offset,
                (int o, int t) => { return UploadProcess != null ? UploadProcess(offset + o, blockSize) : Err.Ok; },
                (int o, int t) => { return DownloadProcess != null ? DownloadProcess(offset + o, blockSize) : Err.Ok; }, blockOffset, blockSize);
            if (!string.IsNullOrEmpty(err))
                return err;
            // The reply to FullUploadBegin fixes the total size; transfers continue until offset
            // reaches it.
            while (offset < filecontent.Length)
            {
                UploadProcess?.Invoke(offset, filecontent.Length);
                DownloadProcess?.Invoke(offset, filecontent.Length);
                if (NeedAbort())
                    return CommErr.GetErrDescr(Err.Master_UserAbort);


                err = FullUploadTransfer(uploadType, blockOffset, ref filecontent, ref offset,
                    (int o, int t) => { return UploadProcess != null ? UploadProcess(offset + o, blockSize) : Err.Ok; },
                    (int o, int t) => { return DownloadProcess != null ? DownloadProcess(offset + o, blockSize) : Err.Ok; });
                if (!string.IsNullOrEmpty(err))
                    return err;
            }

            UploadProcess?.Invoke(offset, filecontent.Length);
            DownloadProcess?.Invoke(offset, filecontent.Length);

            err = FullUploadEnd();
            return err;
        }

        /// <summary>
        /// Looks up an application block by 16-bit code and subcode; a reply of offset 0 and size 0
        /// means the block does not exist.
        /// </summary>
        private string GetAppBlockInfo(int code, int subCode, out int blockOffset, out int blockSize)
        {
            blockOffset = 0;
            blockSize = 0;

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            int pos = 0;
            int reqSize = 2 * 2; // 16 bit code + 16 bit subcode
            var reqBuf = new byte[reqSize];

            Buffer.BlockCopy(BitConverter.GetBytes((UInt16)code), 0, reqBuf, pos, 2);
            pos += 2;
            Buffer.BlockCopy(BitConverter.GetBytes((UInt16)subCode), 0, reqBuf, pos, 2);
            pos += 2;

            int maxsize = 2 * 4;
            var readBuffer = new byte[maxsize];
            var ret = Proto.ExecuteCommand((Commands.GetAppBlockInfo), reqBuf, true, readBuffer, ref maxsize, GetTimeout());

            if (ret == Err.Ok)
            {
                pos = 0;
                blockOffset = (int)(BitConverter.ToUInt32(readBuffer, pos));
                pos += 4;
                blockSize = (int)(BitConverter.ToUInt32(readBuffer, pos));
                pos += 4;
                if ((blockOffset == 0) && (blockSize == 0))
                    ret = CommErr.SetErr(Err.Master_AppBlockNotFound, code, subCode);
            }
            return CommErr.GetErrDescr(ret);
        }

        /// <summary>
        /// Starts an upload with type, segment size, block offset and block size; the reply holds a
        /// 32-bit status, the 32-bit total size and the first data. The whole output array is
        /// allocated here, and snapshots must begin with the ASCII text Snapshot.
        /// </summary>
        private string FullUploadBegin(UploadTypes uploadType, out byte[] filecontent, out int offset, System.Func<int, int, Err> writeProgres, System.Func<int, int, Err> readProgres, int blockOffset = 0, int blockSize = 0)
        {
            filecontent = new byte[0];
            offset = 0;

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            int packetSize = GetMaxReceiveSize(6);
            int headerBytesSize = sizeof(UInt32) + sizeof(UInt32);
            int currSegment = packetSize - headerBytesSize;

            int pos = 0;
            int reqSize = 2 + 4 + 4 + 4;
            var reqBuf = new byte[reqSize];

            Buffer.BlockCopy(BitConverter.GetBytes((UInt16)uploadType), 0, reqBuf, pos, 2);
            pos += 2;
            Buffer.BlockCopy(BitConverter.GetBytes((UInt32)currSegment), 0, reqBuf, pos, 4);
            pos += 4;
            Buffer.BlockCopy(BitConverter.GetBytes((UInt32)blockOffset), 0, reqBuf, pos, 4);
            pos += 4;
            Buffer.BlockCopy(BitConverter.GetBytes((UInt32)blockSize), 0, reqBuf, pos, 4);
            pos += 4;

            // Receive data
            int maxsize = packetSize;
            var readBuffer = new byte[maxsize];
            var ret = Proto.ExecuteCommand(Commands.FullUploadBegin, reqBuf, false, readBuffer, ref maxsize, GetTimeout(), writeProgres, readProgres);

            // Get data from command
            if (ret == Err.Ok)
            {
                pos = 0;

                var status_code = BitConverter.ToInt32(readBuffer, pos);
                ret = CommErrorCodes.ConvertTargetErr(status_code);

                pos += 4;
                if (ret == Err.Ok)
                {
                    var filesize = BitConverter.ToInt32(readBuffer, pos);
                    // A zero total size is rejected as an invalid snapshot for every upload type.
                    if (filesize == 0)
                        return CommErr.GetErrDescr(Err.SnapShot_Invalid);
                    pos += 4;

                    // Copies at most one segment, less when the whole content is smaller.
                    currSegment = Math.Min(filesize, currSegment);
                    filecontent = new byte[filesize];
                    Buffer.BlockCopy(readBuffer, pos, filecontent, 0, currSegment);
					
                    offset = currSegment;

                    if ((uploadType == UploadTypes.Snapshot) && (System.Text.Encoding.ASCII.GetString(filecontent, 0, "Snapshot".Length) != "Snapshot"))
                        return CommErr.GetErrDescr(Err.Master_SnapshotSignatureNotValid);
                }
                // Returns the device status as text; the caller continues only when it is empty.
                return CommErrorCodes.ToString(status_code);
            }
            return CommErr.GetErrDescr(ret);
        }

        /// <summary>
        /// Reads the next segment from absolute address blockOffset + offset, at most the receive
        /// limit minus the 4-byte status, and copies it into filecontent at offset when the device
        /// status converts to Ok.
        /// </summary>
        private string FullUploadTransfer(UploadTypes uploadType, int blockOffset, ref byte[] filecontent, ref int offset, Func<int, int, Err> writeProgres, Func<int, int, Err> readProgres)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            int packetSize = GetMaxReceiveSize(6);
            int headerBytesSize = sizeof(UInt32);
            int currSegment = packetSize - headerBytesSize;

            // Trims the final request to the bytes still missing.
            if (((filecontent.Length) - offset) < (currSegment))
                currSegment = (filecontent.Length) - offset;

            int pos = 0;
            int reqSize = 2 + 4 + 4;
            var reqBuf = new byte[reqSize];

            Buffer.BlockCopy(BitConverter.GetBytes((UInt16)uploadType), 0, reqBuf, pos, 2);
            pos += 2;
            Buffer.BlockCopy(BitConverter.GetBytes((UInt32)(blockOffset + offset)), 0, reqBuf, pos, 4);
            pos += 4;
            Buffer.BlockCopy(BitConverter.GetBytes((UInt32)currSegment), 0, reqBuf, pos, 4);
            pos += 4;

            //Receive packet

            int maxsize = headerBytesSize + currSegment;
            var readBuffer = new byte[maxsize];

            var ret = Proto.ExecuteCommand(Commands.FullUploadTransfer, reqBuf, false, readBuffer, ref maxsize, GetTimeout(), writeProgres, readProgres);

            // Get data from command
            if (ret == Err.Ok)
            {
                pos = 0;

                var status_code = BitConverter.ToInt32(readBuffer, pos);
                ret = CommErrorCodes.ConvertTargetErr(status_code);

                pos += 4;
                if (ret == Err.Ok)
                {
                    Buffer.BlockCopy(readBuffer, pos, filecontent, offset, currSegment);
                    offset += currSegment;
                }
                return CommErrorCodes.ToString(status_code);
            }

            return CommErr.GetErrDescr(ret);
        }

        /// <summary>
        /// Closes the upload; targetAppStatus is reset only when the transport fails.
        /// </summary>
        private string FullUploadEnd()
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            var maxsize = 4;
            var readBuffer = new byte[maxsize];

            var err = Proto.ExecuteCommand(Commands.FullUploadEnd, null, false, readBuffer, ref maxsize, GetTimeout());

            if (err == Err.Ok)
            {
                var retCode = BitConverter.ToInt32(readBuffer, 0);
                return CommErrorCodes.ToString(retCode);
            }

            targetAppStatus = TargetAppStatus.Unknown;
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Applies online changes in a fixed order: begin with the number of additions, remove
        /// POUs, add or replace the rest, then end. Any error or abort closes the session with
        /// OnLineChangesEnd(false, ...) and returns that error; success ends with the compilation
        /// id and both CRCs.
        /// </summary>
        public string OnLineChanges(List<OnLineChangeInfo> changes, Guid compilationId, UInt32 binaryCrc, UInt32 sourcesCrc, OnDownloadProcessDelegate DownloadProcess)
        {
            string err = null;

            if (DownloadProcess(new DownloadProcessInfo(DownloadStatus.Abort)))
                return CommErr.GetErrDescr(Err.Master_UserAbort);

            err = OnLineChangesBegin(changes.Count(item => item.Action == OnLineChangeAction.Add));
            if (!string.IsNullOrEmpty(err))
            {
                OnLineChangesEnd(false, Guid.Empty, 0, 0);
                return err;
            }
            foreach (var ch in changes.Where(item => item.Action == OnLineChangeAction.Remove))
            {
                if (DownloadProcess(new DownloadProcessInfo(DownloadStatus.Abort)))
                {
                    err = CommErr.GetErrDescr(Err.Master_UserAbort);
                    break;
                }

                DownloadProcess(new DownloadProcessInfo(DownloadStatus.DownloadProgress, 0));
                err = OnLineChangesRemovePou(ch.Id);
                if (!string.IsNullOrEmpty(err))
                    break;
            }

            // progress accumulates content lengths so each POU's reports continue from where the
            // previous one stopped.
            int progress = 0;
            if (string.IsNullOrEmpty(err))
            {
                foreach (var ch in changes.Where(item => item.Action != OnLineChangeAction.Remove))
                {
                    if (DownloadProcess(new DownloadProcessInfo(DownloadStatus.Abort)))
                    {
                        err = CommErr.GetErrDescr(Err.Master_UserAbort);
                        break;
                    }

                    err = OnLineChangesAddPou(ch.Id, ch.Content, DownloadProcess, progress);
                    progress += ch.Content.Length;

                    if (!string.IsNullOrEmpty(err))
                        break;
                }
            }

            if (string.IsNullOrEmpty(err))
                err = OnLineChangesEnd(true, compilationId, binaryCrc, sourcesCrc);
            else
                OnLineChangesEnd(false, Guid.Empty, 0, 0);
            return err;
        }

        /// <summary>
        /// Opens the change session with the number of POUs to add as a 16-bit value.
        /// </summary>
        private string OnLineChangesBegin(int pouToAdd)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            int maxSize = sizeof(UInt32);
            var readBuffer = new byte[maxSize];
            var reqBuf = new byte[sizeof(UInt16)]; //16 bit
            Buffer.BlockCopy(BitConverter.GetBytes((UInt16)pouToAdd), 0, reqBuf, 0, sizeof(UInt16));
            Err err = Proto.ExecuteCommand(Commands.OnLineChangesBegin, reqBuf, true, readBuffer, ref maxSize, GetTimeout());

            if (err == Err.Ok)
                return CommErrorCodes.ToString(BitConverter.ToInt32(readBuffer, 0));
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Sends one POU: data fitting maxsize − 2 goes as a single type 1 packet; larger data goes
        /// as a type 10 start with the total length, type 11 chunks with offset, length and data,
        /// and a type 12 end carrying the length, or 0 if a chunk failed.
        /// </summary>
        private string OnLineChangesAddPou(short pouID, byte[] data, OnDownloadProcessDelegate DownloadProcess, int progress)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            byte[] retTransferData = new byte[sizeof(UInt32)];
            Err err = Err.Target_GenericError;
            DownloadProcess(new DownloadProcessInfo(DownloadStatus.DownloadProgress, progress));
            int maxsize = GetMaxSendSize(6);

            if (data.Length > (maxsize - 2 /* OnLineChangesTransferType */))
            {
                int offset = 0;
                // BEGIN TRANSFER
                byte[] parametersToSend = new byte[2 + 4]; // OnLineChangesTransferType(2) + dataSize(4)

                {
                    int pos = 0;
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt16)10 /*OnLineChangesTransferType*/), 0, parametersToSend, pos, 2);
                    pos += 2;
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt32)data.Length), 0, parametersToSend, pos, 4);
                    pos += 4;
                }

                int resultSize = sizeof(UInt32);
                retTransferData = new byte[resultSize];

                err = Proto.ExecuteCommand(Commands.OnLineChangesTransfer, parametersToSend, true, retTransferData, ref resultSize, GetTimeout());
                // END BEGIN TRANSFER

                if (err == Err.Ok)
                {
                    do
                    {
                        // E.g. a send limit of 110 leaves 100 data bytes per chunk, so 250 bytes
                        // go as 100, 100 and 50.
                        int pouTransfersize = maxsize - 2 /*OnLineChangesTransferType*/ - 4 /*offset*/ - 4 /*segment length*/;
                        if ((data.Length - offset) < pouTransfersize)
                            pouTransfersize = (data.Length - offset);

                        {
                            int pos = 0;
                            parametersToSend = new byte[2 + sizeof(UInt32) + sizeof(UInt32) + pouTransfersize];

                            Buffer.BlockCopy(BitConverter.GetBytes((UInt16)11 /*OnLineChangesTransferType*/), 0, parametersToSend, pos, 2);
                            pos += 2;
                            Buffer.BlockCopy(BitConverter.GetBytes((UInt32)offset), 0, parametersToSend, pos, 4);
                            pos += 4;
                            Buffer.BlockCopy(BitConverter.GetBytes((UInt32)pouTransfersize), 0, parametersToSend, pos, 4);
                            pos += 4;

                            Buffer.BlockCopy(data, offset, parametersToSend, pos, pouTransfersize);
                            pos += pouTransfersize;
                        }

                        err = Proto.ExecuteCommand(Commands.OnLineChangesTransfer, parametersToSend, true, retTransferData, ref resultSize, GetTimeout());
                        offset += pouTransfersize;

                        // Progress during chunks is the starting value plus the percentage sent.
                        DownloadProcess(new DownloadProcessInfo(DownloadStatus.DownloadProgress, (progress + (offset * 100) / data.Length)));
                    }
                    while ((err == Err.Ok) && (offset < data.Length));

                    int len = (err == Err.Ok ? data.Length : 0);
                    {
                        int pos = 0;
                        parametersToSend = new byte[2 + sizeof(UInt32)];
                        Buffer.BlockCopy(BitConverter.GetBytes((UInt16)12 /*OnLineChangesTransferType*/), 0, parametersToSend, pos, 2);
                        pos += 2;
                        Buffer.BlockCopy(BitConverter.GetBytes((UInt32)len), 0, parametersToSend, pos, 4);
                        pos += 4;
                    }

                    retTransferData = new byte[resultSize];
                    err = Proto.ExecuteCommand(Commands.OnLineChangesTransfer, parametersToSend, true, retTransferData, ref resultSize, GetTimeout());
                }
            }
            else
            {
                // single packet
                int pouTransfersize = data.Length;
                byte[] parametersToSend = new byte[2 + pouTransfersize];

                {
                    int pos = 0;
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt16)1 /*OnLineChangesTransferType*/), 0, parametersToSend, pos, 2);
                    pos += 2;

                  
                    Buffer.BlockCopy(data, 0, parametersToSend, pos, pouTransfersize);
                    pos += pouTransfersize;
                }

                int respSize = 4;
                retTransferData = new byte[respSize];

                err = Proto.ExecuteCommand(Commands.OnLineChangesTransfer, parametersToSend, true, retTransferData, ref respSize, GetTimeout());
                DownloadProcess(new DownloadProcessInfo(DownloadStatus.DownloadProgress, (progress + data.Length)));
            }

            // The 32-bit result word of the last command sent decides the returned string.
            if (err == Err.Ok)
                return CommErrorCodes.ToString(BitConverter.ToInt32(retTransferData, 0));
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Removes one POU with a type 2 request carrying its 16-bit id.
        /// </summary>
        private string OnLineChangesRemovePou(Int16 pouid)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            int resultSize = 2 + 2;
            var parametersToSend = new byte[resultSize];

            int retTransferSize = 4; //32 bit
            var retTransferData = new byte[retTransferSize];
            int pos = 0;

            Buffer.BlockCopy(BitConverter.GetBytes((UInt16)2/* OnLineChangesTransferType.RemovePou*/), 0, parametersToSend, pos, 2);
            pos += 2;
            Buffer.BlockCopy(BitConverter.GetBytes(pouid), 0, parametersToSend, pos, 2);
            pos += 2;

            Err err = Proto.ExecuteCommand(Commands.OnLineChangesTransfer, parametersToSend, true, retTransferData, ref retTransferSize, GetTimeout());
            if (err == Err.Ok)
                return CommErrorCodes.ToString(BitConverter.ToInt32(retTransferData, 0));
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Closes the change session with a 26-byte request: 16-bit success flag, compilation Guid,
        /// binary CRC and sources CRC. Guid.ToByteArray stores its first three fields
        /// little-endian.
        /// </summary>
        private string OnLineChangesEnd(bool bSuccess, Guid compilationId, UInt32 binaryCrc, UInt32 sourcesCrc)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            int resultSize = sizeof(UInt16) + 16 + 4 + 4;
            var parametersToSend = new byte[resultSize];
            int pos = 0;
            Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToUInt16(bSuccess)), 0, parametersToSend, pos, sizeof(UInt16));
            pos += 2;
            Buffer.BlockCopy(compilationId.ToByteArray(), 0, parametersToSend, pos, 16);
            pos += 16;
            Buffer.BlockCopy(BitConverter.GetBytes(binaryCrc), 0, parametersToSend, pos, 4);
            pos += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(sourcesCrc), 0, parametersToSend, pos, 4);

            resultSize = sizeof(UInt32);
            var retTransferData = new byte[resultSize];
            Err err = Proto.ExecuteCommand(Commands.OnLineChangesEnd, parametersToSend, true, retTransferData, ref resultSize, GetTimeout());

            if (err == Err.Ok)
                return CommErrorCodes.ToString(BitConverter.ToInt32(retTransferData, 0));
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Sends the encrypted secret and returns the device's 16-byte answer; the reply is a
        /// 16-bit code then the answer, and the code decides the returned string.
        /// </summary>
        private string GetConnectValidation(byte[] secret, out byte[] retSecret)
        {
            retSecret = new byte[16];

            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            //Retrieve second access level
            int resultSize = secret.Length;
            var parametersToSend = new byte[resultSize];
            int pos = 0;
            Buffer.BlockCopy(secret, 0, parametersToSend, pos, resultSize);
            resultSize = 2 + 16;
            var retTransferData = new byte[resultSize];

            var err = ExecuteCommand(Commands.GetConnectValidation, parametersToSend, true, retTransferData, ref resultSize, GetTimeout());
            if (!string.IsNullOrEmpty(err))
                return err;

            pos = 0;
            var errorcode = BitConverter.ToUInt16(retTransferData, pos);
            pos += 2;
            Buffer.BlockCopy(retTransferData, pos, retSecret, 0, 16);
            pos += 16;

            err = CommErrorCodes.ToString(errorcode);
            return err;
        }

        /// <summary>
        /// Changes a device password: each non-empty password is replaced through
        /// CommSecurity.GetPasswordHash and an empty one by 16 NUL characters, and the request
        /// carries type, id, the old password's length and both ASCII strings of that length. The
        /// 16-bit reply code decides the result.
        /// </summary>
        public string ChangePassword(PasswordType passwordType, ushort passwordID, string oldPassword, string newPassword)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            if (oldPassword == String.Empty)
                oldPassword = new string('\0', 16);
            else
                CommSecurity.GetPasswordHash(ref oldPassword);

            if (newPassword == String.Empty)
                newPassword = new string('\0', 16);
            else
                CommSecurity.GetPasswordHash(ref newPassword);

            //Change password
            int messageLenght = oldPassword.Length;
            int resultSize = 2 + 2 + 2 + messageLenght + messageLenght;
            var parametersToSend = new byte[resultSize];
            int pos = 0;
            Buffer.BlockCopy(BitConverter.GetBytes((UInt16)passwordType), 0, parametersToSend, pos, 2);
            pos += 2;
            Buffer.BlockCopy(BitConverter.GetBytes(passwordID), 0, parametersToSend, pos, 2);
            pos += 2;
            Buffer.BlockCopy(BitConverter.GetBytes(messageLenght), 0, parametersToSend, pos, 2);
            pos += 2;
            Buffer.BlockCopy(System.Text.Encoding.ASCII.GetBytes(oldPassword), 0, parametersToSend, pos, messageLenght);
            pos += messageLenght;
            Buffer.BlockCopy(System.Text.Encoding.ASCII.GetBytes(newPassword), 0, parametersToSend, pos, messageLenght);
            pos += messageLenght;

            resultSize = 2;
            var retTransferData = new byte[resultSize];
            string err = ExecuteCommand(Commands.ChangePassword, parametersToSend, true, retTransferData, ref resultSize, GetTimeout());
            if (!string.IsNullOrEmpty(err))
                return err;
            err = CommErrorCodes.ToString(BitConverter.ToUInt16(retTransferData, 0));
            return err;
        }

        /// <summary>
        /// Reads an option: the request is the option id and its size byte, the reply a presence
        /// flag followed by the value; flag 1 decodes the value, anything else is
        /// Master_NoDataAvailable. E.g. CommissioningCrc needs 17 reply bytes on minor 6 or lower
        /// and 23 otherwise.
        /// </summary>
        public string GetRTOption(RTOptions id, out object value)
        {
            value = null;
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            var reqBuf = new byte[2];
            reqBuf[0] = (byte)id;
            reqBuf[1] = (byte)GetOptionSize(id);

            int responseSz = 1 + GetOptionSize(id);
            if (responseSz > GetMaxReceiveSize())
                return CommErr.GetErrDescr(Err.Master_GetRTOptionExceedDeviceMessageBuffer);

            var respBuf = new byte[responseSz];
            var err = ExecuteCommand(Commands.GetOption, reqBuf, true, respBuf, ref responseSz, GetTimeout());
            if (!string.IsNullOrEmpty(err))
                return err;

            // When the bytes do not match the length GetOptionValue expects, value is null
            // although the call returns success.
            if (respBuf[0] == 1)
                value = GetOptionValue(id, ArrayExtensions.Slice(respBuf, 1));
            else
                return CommErr.GetErrDescr(Err.Master_NoDataAvailable);

            return err;
        }

        /// <summary>
        /// Writes an option as id, size and value bytes; a reply flag other than 1 becomes
        /// Master_NoDataAvailable. GetOptionData must supply at least GetOptionSize(id) bytes for
        /// the copy.
        /// </summary>
        public string SetRTOption(RTOptions id, object value)
        {
            // Check connection
            if (!IsConnected())
                return CommErr.GetErrDescr(Err.Master_NotConnected);

            int cmdSize = 2 + GetOptionSize(id);
            if (cmdSize > GetMaxSendSize())
                return CommErr.GetErrDescr(Err.Master_SetRTOptionExceedDeviceMessageBuffer);

            var reqBuf = new byte[cmdSize];
            reqBuf[0] = (byte)id;
            reqBuf[1] = (byte)GetOptionSize(id);
            Buffer.BlockCopy(GetOptionData(id, value), 0, reqBuf, 2, GetOptionSize(id));

            int responseSz = 1;
            var respBuf = new byte[responseSz];
            var err = ExecuteCommand(Commands.SetOption, reqBuf, true, respBuf, ref responseSz, GetTimeout());

            if (!string.IsNullOrEmpty(err))
                return err;

            if (respBuf[0] != 1)
                err = CommErr.GetErrDescr(Err.Master_NoDataAvailable);

            return err;
        }

        /// <summary>
        /// Byte size of each option's value; options with no payload and unknown ids give 0.
        /// CommissioningCrc is 16 bytes up to minor version 6 and 22 after.
        /// </summary>
        private int GetOptionSize(RTOptions id)
        {
            switch (id)
            {
                case RTOptions.BreakTasksMode:
                    return 1;
                case RTOptions.ControllerFeatures:
                    return 2;
                case RTOptions.OemInfo:
                    return 128;
                case RTOptions.LastErrorInfo:
                    return 16;
                case RTOptions.ReplyToBroadCast:
                    return sizeof(byte);
                case RTOptions.TimeUTC:
                    return sizeof(UInt32);
                case RTOptions.CommissioningCrc:
                    return (compatibilityInfo.MinorCompatibilityVersion <= 6) ? 16 : 22;
                case RTOptions.DisableConfigCheckOnSerial:
                case RTOptions.DisableBroadCastOnSerial:
                    return 0;
                case RTOptions.ContainerInfo:
                    return 8;
                case RTOptions.SnapShotNumber:
                    return 4;
                case RTOptions.Signature:
                    return 16;
                case RTOptions.IsSafe:
                case RTOptions.IsDefaultApp:
                    return sizeof(byte);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Encodes a value only for BreakTasksMode, ControllerFeatures, OemInfo (object or raw
        /// bytes), ReplyToBroadCast and TimeUTC, and only when value has the expected type;
        /// everything else yields an empty array.
        /// </summary>
        private byte[] GetOptionData(RTOptions id, object value)
        {
            switch (id)
            {
                case RTOptions.BreakTasksMode:
                    if (value is RTBreakTasksModes)
                        return new byte[] { (byte)value };
                    break;
                case RTOptions.ControllerFeatures:
                    if (value is ControllerFeatures)
                        return BitConverter.GetBytes((UInt16)value);
                    break;
                case RTOptions.OemInfo:
                    if (value is OemInfo)
                        return ((OemInfo)value).GetBytes();
                    else if (value is byte[])
                        return (byte[])value;
                    break;
                case RTOptions.ReplyToBroadCast:
                    if (value is bool)
                        return new byte[] { (byte)(((bool)value) ? 1 : 0) };
                    break;
                case RTOptions.TimeUTC:
                    if (value is DateTime)
                        return BitConverter.GetBytes(CommUtils.ToDeviceTime((DateTime)value));
                    break;
            }

            return new byte[0];
        }

        /// <summary>
        /// Decodes an option's bytes only when their length matches the expected size, choosing the
        /// CommissioningCrc layout by minor version; otherwise, and for options without a decoder,
        /// returns null.
        /// </summary>
        private object GetOptionValue(RTOptions id, byte[] data)
        {
            int size;

            switch (id)
            {
                case RTOptions.BreakTasksMode:
                    if ((data.Length == 1) && (Enum.IsDefined(typeof(RTBreakTasksModes), data[0])))
                        return (RTBreakTasksModes)data[0];
                    break;
                case RTOptions.OemInfo:
                    size = GetOptionSize(id);
                    if (data.Length == size)
                        return new OemInfo(data);
                    break;
                case RTOptions.LastErrorInfo:
                    size = GetOptionSize(id);
                    if (data.Length == size)
                        return new LastErrorInfo(data);
                    break;
                case RTOptions.ReplyToBroadCast:
                    if (data.Length == 1)
                        return (data[0] != 0) ? true : false;
                    break;
                case RTOptions.TimeUTC:
                    if (data.Length == 4)
                        return CommUtils.FromDeviceTime(BitConverter.ToUInt32(data, 0));
                    break;
                case RTOptions.CommissioningCrc:
                    if (compatibilityInfo.MinorCompatibilityVersion <= 6)
                    {
                        if (data.Length == 16)
                        {
                            return new CommissioningCrcInfo(new CommissioningCrcInfoV1(data));
                        }
                    }
                    else
                    {
                        if (data.Length == 22)
                        {
                            return new CommissioningCrcInfo(data);
                        }
                    }
                    break;
                case RTOptions.DisableConfigCheckOnSerial:
                case RTOptions.DisableBroadCastOnSerial:
                    return null;
                case RTOptions.ContainerInfo:
                    if (data.Length == 8)
                    {
                        return new ContainerInfo(data);
                    }
                    break;
                case RTOptions.SnapShotNumber:
                    if (data.Length == 4)
                    {
                        return new SnapshotInfo(data);
                    }
                    break;
                case RTOptions.Signature:
                    if (data.Length == 16)
                    {
                        return new SignatureInfo(data);
                    }
                    break;
                case RTOptions.IsSafe:
                case RTOptions.IsDefaultApp:
                    if (data.Length == 1)
                    {
                        return data[0];
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Opens the link and runs the handshake: encapsulation check against the device's forced
        /// type, compatibility check, RT info, optional password validation, then reads
        /// commissioning and container info and serial speed limits and writes controller features.
        /// The option reads and feature write run even when GetRTInfo failed, but that error is
        /// still returned; the password is stored only on success.
        /// </summary>
        public string Connect(out string warning, string password = "")
        {
            // Memory layout from an earlier connection is no longer trusted.
            memoryInfoIsValid = false;
            warning = null;
            var err_desc = string.Empty;
            var err = Proto.Connect(OnDisconnectProto);
            if (err == Err.Ok)
            {
                // These returns leave the protocol connected; they only refuse further setup.
                if (Proto.TargetExtraData.ForceModbusEncapsulation && !(Channel is CommChannelModbus))
                    return CommErr.GetErrDescr(Err.Master_TransportOrEncapsulationNotSupported);
                if (Proto.TargetExtraData.ForceFramesEncapsulation && !(Channel is CommChannelFrames))
                    return CommErr.GetErrDescr(Err.Master_TransportOrEncapsulationNotSupported);

                // retrieve compatibility info
                err_desc = GetCompatibilityInfo(out compatibilityInfo);
                if (string.IsNullOrEmpty(err_desc))
                {

                    // A device with a newer major version, or one reporting a 64-bit CPU, is
                    // refused.
                    if (CompatibilityMajorVersion < compatibilityInfo.MajorCompatibilityVersion)
                        return CommErr.GetErrDescr(CommErr.SetErr(Err.Master_IncompatibilityMajor, CompatibilityMajorVersion, compatibilityInfo.MajorCompatibilityVersion));

                    if ((compatibilityInfo.Flags).HasFlag(CompatibilityInfo.CompatibilityFlags.Cpu64bit) && !CompatibilityCpu64Bit)
                        return CommErr.GetErrDescr(Err.Master_IncompatibilityCpu64Bit);

                    // A newer minor version only sets warning, and setup continues.
                    if ((CompatibilityMajorVersion == compatibilityInfo.MajorCompatibilityVersion) && (CompatibilityMinorVersion < compatibilityInfo.MinorCompatibilityVersion))
                        warning = CommErr.GetErrDescr(CommErr.SetErr(Err.Master_IncompatibilityMinor, CompatibilityMinorVersion, compatibilityInfo.MinorCompatibilityVersion));

                    // retrieve RT info
                    err_desc = GetRTInfo();
                    if (string.IsNullOrEmpty(err_desc))
                    {
                        if ((DeviceFlags).HasFlag(DevFlags.ConnectionSecurityEnabled))
                        {
                            // A null or empty password fails at once when the device requires one.
                            if ((password != null) && (password != ""))
                                err_desc = SecurityConnection(password, DeviceID.ID);
                            else
                                err_desc = CommErr.GetErrDescr(Err.Master_ConnectionPasswordWrong);
                        }

                        if (string.IsNullOrEmpty(err_desc))
                        {
                            if (OnConnection != null)
                                OnConnection(this, new EventArgs());
                        }
                        else
                            return err_desc;
                    }

                    // Retrieve Commissioning Crc Info
                    object value = null;
                    if (string.IsNullOrEmpty(GetRTOption(RTOptions.CommissioningCrc, out value)))
                        commissioningCrcinfo = (CommissioningCrcInfo)value;
                    // Retrieve container info
                    value = null;
                    if (string.IsNullOrEmpty(GetRTOption(RTOptions.ContainerInfo, out value)))
                        containerInfo = (ContainerInfo)value;

                    byte[] valueBytes;
                    // Only a serial transport under an encapsulation layer is considered here.
                    var serCh2 = channel as ICommChannel2ndLevel;
                    if (serCh2 != null && serCh2.BaseChannel is CommChannel485)
                    {
                        if (string.IsNullOrEmpty(GetExtraInfo(ExtraInfos.MaxSerialSpeedSupported, out valueBytes)))
                        {
                            var maxSpeedInfo = new MaxSerialSpeedSupportedInfo(valueBytes);

                            maxSpeedSerialCfg = new SerialCfg(null)
                            {
                                ComPort = "",
                                BaudRate = maxSpeedInfo.Baudrate,
                                DataBits = maxSpeedInfo.Bits,
                                Parity = maxSpeedInfo.Parity,
                                StopBits = maxSpeedInfo.StopBits,
                            };
                        }
                    }

                    // The result is not checked, so a refusal does not fail Connect.
                    SetRTOption(RTOptions.ControllerFeatures, controllerFeatures);
                }


                targetAppStatus = TargetAppStatus.Unknown;
            }
            else
            {
                err_desc = CommErr.GetErrDescr(err);
            }

            if (string.IsNullOrEmpty(err_desc))
                passwordConnection = password;

            return err_desc;
        }

        /// <summary>
        /// Challenge check: a random 16-byte secret is AES-encrypted with the password and sent;
        /// the answer is AES-decrypted with the secret as key and must equal the device ID in
        /// lowercase hex, e.g. ID 0x1A2B gives 1a2b. A mismatch is Master_ConnectionPasswordWrong
        /// unless the password equals CommSecurity.GetPassepartout().
        /// </summary>
        private string SecurityConnection(string password, UInt64 serialNumber)
        {
            var secret = CommSecurity.GenerateRandomPassword(16);
            var res = CommSecurity.AES.Encode(secret, 0, 16, password, out byte[] req);
            if (res == Err.Ok)
            {
                var err = GetConnectValidation(req, out byte[] answer);
                if (string.IsNullOrEmpty(err))
                {
                    res = CommSecurity.AES.Decode(answer, 0, 16, secret, out byte[] resp);
                    if (res == Err.Ok)
                    {
                        if ($"{DeviceID.ID:x}" == System.Text.Encoding.ASCII.GetString(resp).TrimEnd('\0'))
                            res = Err.Ok;
                        else if (password != CommSecurity.GetPassepartout())
                            res = Err.Master_ConnectionPasswordWrong;
                    }
                }
                else
                {
                    return err;
                }
            }

            return CommErr.GetErrDescr(res);
        }

        /// <summary>
        /// Invalidates memory info, disconnects the protocol if there is one, raises
        /// OnConnectionClose and clears cached application and RT state so the next Connect starts
        /// fresh.
        /// </summary>
        public string Disconnect()
        {
            memoryInfoIsValid = false;
            Err err = Proto != null ? Proto.Disconnect() : Err.Ok;
            if (OnConnectionClose != null)
                OnConnectionClose(this, new EventArgs());

            targetAppStatus = TargetAppStatus.Unknown;
            rtInfoDone = false;
            return CommErr.GetErrDescr(err);
        }

        /// <summary>
        /// Callback given to Proto.Connect for a lost link; clears the same cached state as
        /// Disconnect and raises OnConnectionLost instead.
        /// </summary>
        public string OnDisconnectProto()
        {
            memoryInfoIsValid = false;
            if (OnConnectionLost != null)
                OnConnectionLost(this, new EventArgs());

            targetAppStatus = TargetAppStatus.Unknown;
            rtInfoDone = false;
            return CommErr.GetErrDescr(Err.Ok);
        }

        /// <summary>
        /// Compares a payload size with the protocol's receive data limit.
        /// </summary>
        public bool DataCanFitResponseMessage(UInt32 dataSize)
        {
            return dataSize <= Proto.MaxReceiveCommandDataSize;
        }

        /// <summary>
        /// Compares a payload size with the protocol's send data limit.
        /// </summary>
        public bool DataCanFitSendMessage(UInt32 dataSize)
        {
            return dataSize <= Proto.MaxSendCommandDataSize;
        }

        /// <summary>
        /// Forwards to the protocol; callers here pass an allowance for their own request header,
        /// usually 6.
        /// </summary>
        public int GetMaxSendSize(int subtractExtra = 0)
        {
            return Proto.GetMaxSendSize(subtractExtra);
        }
        public int GetMaxReceiveSize(int subtractExtra = 0)
        {
            return Proto.GetMaxReceiveSize(subtractExtra);
        }

        /// <summary>
        /// Does nothing unless the outermost channel is a CommChannelModbus.
        /// </summary>
        public void SetSerialModbusNode(byte node)
        {
            if (channel is CommChannelModbus)
                ((CommChannelModbus)channel).SetTargetNode(node);
        }

        public int ExtimatedTimeToEmptyCommQueue()
        {
            return Proto.ExtimatedTimeToEmptyCommQueue();
        }

        public bool IsConnected()
        {
            return Proto.Connected;
        }

        /// <summary>
        /// With an Unknown state this queries project info first; a failed query leaves Unknown,
        /// which reads as not running.
        /// </summary>
        public bool IsAppRunning()
        {
            if (targetAppStatus == TargetAppStatus.Unknown)
                GetProjectInfo(out ProjectInfo info);

            return (targetAppStatus == TargetAppStatus.Runnnig);
        }

        /// <summary>
        /// Runs the action through the protocol's own guarded execution.
        /// </summary>
        public void ExectuteSafeProtoAction(Action action)
        {
            Proto.ExectuteSafeAction(action);
        }

        /// <summary>
        /// TCP settings from the outermost channel or the transport under it; null for other
        /// transports.
        /// </summary>
        public TcpCfg TcpConfiguration
        {
            get
            {
                if (channel is CommChannelTcp)
                    return ((CommChannelTcp)this.channel).TcpConfig;
                else if (channel is ICommChannel2ndLevel)
                {
                    var channel2 = (ICommChannel2ndLevel)channel;
                    if (channel2.BaseChannel is CommChannelTcp)
                        return ((CommChannelTcp)channel2.BaseChannel).TcpConfig;
                }

                return null;
            }
        }

        /// <summary>
        /// Serial counterpart of TcpConfiguration, returning null when no CommChannel485 is found.
        /// </summary>
        public SerialCfg SerialConfiguration
        {
            get
            {
                if (channel is CommChannel485)
                    return ((CommChannel485)this.channel).SerialConfig;
                else if (channel is ICommChannel2ndLevel)
                {
                    var channel2 = (ICommChannel2ndLevel)channel;
                    if (channel2.BaseChannel is CommChannel485)
                        return ((CommChannel485)channel2.BaseChannel).SerialConfig;
                }

                return null;
            }

        }

        /// <summary>
        /// Bluetooth LE counterpart of TcpConfiguration, returning null when no
        /// CommChannelBluetoothLE is found.
        /// </summary>
        public BLEConfiguration BLEConfiguration
        {
            get
            {
                if (channel is CommChannelBluetoothLE)
                    return ((CommChannelBluetoothLE)this.channel).BLEConfig;
                else if (channel is ICommChannel2ndLevel)
                {
                    var channel2 = (ICommChannel2ndLevel)channel;
                    if (channel2.BaseChannel is CommChannelBluetoothLE)
                        return ((CommChannelBluetoothLE)channel2.BaseChannel).BLEConfig;
                }

                return null;
            }
        }

        /// <summary>
        /// True when the device has the given major version and at least the given minor, e.g.
        /// device 1.5 passes (1, 3) and device 2.0 fails.
        /// </summary>
        private bool DeviceIsCompatibleWith(int majorVer, int minorVer)
        {
            if (compatibilityInfo.MajorCompatibilityVersion != majorVer)
                return false;

            if (compatibilityInfo.MinorCompatibilityVersion < minorVer)
                return false;

            return true;
        }
    }
}
