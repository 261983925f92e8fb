using ObvaVex.Communication;
using ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Components.Services;
using ObvaVex.Services;
using ObvaVex.Targeting.DataLogs;
using ObvaVex.Targeting.Resources;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ObvaVex.Targeting.BusinessModels
{
    /// <summary>
    /// A controller reached through a <see cref="CommMaster"/>: connects over the configured link, monitors its
    /// memory, downloads smart packets and uploads application blocks, snapshots and data logs.
    /// </summary>
    public class RuntimeTarget : Target
    {
        #region Internal Constants

        /// <summary>
        /// Xml communication type element.
        /// </summary>
        private const string XmlTag_CommType = "CommType";

        /// <summary>
        /// Xml encapsulation element.
        /// </summary>
        private const string XmlTag_Encapsulation = "Encapsulation";

        /// <summary>
        /// Xml address element.
        /// </summary>
        private const string XmlTag_Address = "Address";

        /// <summary>
        /// Xml port element.
        /// </summary>
        private const string XmlTag_Port = "Port";

        /// <summary>
        /// Xml Modbus node element.
        /// </summary>
        private const string XmlTag_ModbusNode = "ModbusNode";

        /// <summary>
        /// Xml timeout element.
        /// </summary>
        private const string XmlTag_Timeout = "Timeout";

        /// <summary>
        /// Default TCP host.
        /// </summary>
        private const string DefaultAddress = "localhost";

        /// <summary>
        /// Default TCP port of the runtime.
        /// </summary>
        private const int DefaultPort = 4122;

        /// <summary>
        /// Default timeout (ms) added by the encapsulation to every command.
        /// </summary>
        private const int DefaultTimeout = 2500;

        /// <summary>
        /// Folder, under the application data folder, of the uploaded application blocks.
        /// </summary>
        private const string BlocksCacheFolder = "TargetBlocks";
        #endregion

        #region Private Members

        private readonly object syncRoot = new object();

        private CommMaster master;
        private bool masterOutdated;
        private CommTypes commType = CommTypes.TcpIp;
        private CommEncapsulationTypes encapsulation = CommEncapsulationTypes.Frames;
        private ICommChannel channel;
        private string address = DefaultAddress;
        private int port = DefaultPort;
        private byte modbusNode = 1;
        private int timeout = DefaultTimeout;
        private string password = string.Empty;
        private Dictionary<SegmentKind, uint> segmentAddress = new Dictionary<SegmentKind, uint>();
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the command master of the link; null until the first connection.
        /// </summary>
        public CommMaster Master
        {
            get => master;
            private set => SetProperty(ref master, value);
        }

        /// <summary>
        /// Gets the monitoring of the device memory (watched sections); null until the first connection.
        /// </summary>
        public CommMemory Memory { get; private set; }

        /// <summary>
        /// Gets the device address of each memory segment, read at connection.
        /// </summary>
        public IReadOnlyDictionary<SegmentKind, uint> SegmentAddress => segmentAddress;

        /// <summary>
        /// Gets the bootloader version of the connected device, as <see cref="DevVer.Format"/> writes it, or null.
        /// </summary>
        public string DevBootVer => Master?.DeviceVer != null ? DevVer.Format(Master.DeviceVer.Bootloader) : null;

        /// <summary>
        /// Gets the firmware version of the connected device, as <see cref="DevVer.Format"/> writes it, or null.
        /// </summary>
        public string DevFwVer => Master?.DeviceVer != null ? DevVer.Format(Master.DeviceVer.Firmware) : null;

        /// <summary>
        /// Gets the unique ID of the connected device as 16 hexadecimal digits, or null.
        /// </summary>
        public string DevUniqueID => Master?.DeviceID != null ? $"{Master.DeviceID.ID:X16}" : null;

        /// <summary>
        /// Gets or sets the physical link; a change applies at the next connection.
        /// </summary>
        public CommTypes CommType
        {
            get => commType;
            set => SetLinkSetting(ref commType, value);
        }

        /// <summary>
        /// Gets or sets the encapsulation over the link; a change applies at the next connection.
        /// </summary>
        public CommEncapsulationTypes Encapsulation
        {
            get => encapsulation;
            set => SetLinkSetting(ref encapsulation, value);
        }

        /// <summary>
        /// Gets or sets a channel opened by the caller (e.g. Bluetooth LE) to use instead of one built from
        /// <see cref="CommType"/>; not saved.
        /// </summary>
        public ICommChannel Channel
        {
            get => channel;
            set
            {
                if (SetProperty(ref channel, value))
                    masterOutdated = true;
            }
        }

        /// <summary>
        /// Gets or sets the host name (TCP) or the port name (serial) of a link built from <see cref="CommType"/>.
        /// </summary>
        public string Address
        {
            get => address;
            set => SetLinkSetting(ref address, value);
        }

        /// <summary>
        /// Gets or sets the TCP port of a link built from <see cref="CommType"/>.
        /// </summary>
        public int Port
        {
            get => port;
            set => SetLinkSetting(ref port, value);
        }

        /// <summary>
        /// Gets or sets the Modbus node addressed when <see cref="Encapsulation"/> is Modbus.
        /// </summary>
        public byte ModbusNode
        {
            get => modbusNode;
            set => SetPropertyModified(ref modbusNode, value);
        }

        /// <summary>
        /// Gets or sets the time (ms) the encapsulation adds to every command timeout.
        /// </summary>
        public int Timeout
        {
            get => timeout;
            set => SetLinkSetting(ref timeout, value);
        }

        /// <summary>
        /// Gets or sets the connection password used when <see cref="Connect"/> gets none; not saved.
        /// </summary>
        public string Password
        {
            get => password;
            set => SetProperty(ref password, value ?? string.Empty);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeTarget"/> class, with a TCP link to localhost.
        /// </summary>
        /// <param name="name">The name.</param>
        public RuntimeTarget(string name) : base(name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeTarget"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="isDefault">If set to <c>true</c> the target is a default target.</param>
        internal RuntimeTarget(string name, bool isDefault) : this(name)
        {
            IsDefault = isDefault;
        }

        #endregion

        #region Target Overrides

        /// <summary>
        /// Connects to the device: opens the link, reads the memory layout and starts the memory monitoring.
        /// </summary>
        /// <param name="password">The connection password; <see cref="Password"/> when empty.</param>
        /// <returns><c>true</c>, if the connection was established, <c>false</c> otherwise.</returns>
        public override bool Connect(string password = "")
        {
            lock (syncRoot)
            {
                if (OnLine)
                    return true;

                CommMaster commMaster = GetOrCreateMaster();
                if (commMaster == null)
                {
                    LoggerService.Error($"{Name}: {TargetingStrings.UnableToConnectToTarget} ({CommType})");
                    return false;
                }

                if (Encapsulation == CommEncapsulationTypes.Modbus)
                    commMaster.SetSerialModbusNode(ModbusNode);

                string error;
                string warning = null;
                try
                {
                    error = commMaster.Connect(out warning, string.IsNullOrEmpty(password) ? Password : password);
                }
                catch (Exception e)
                {
                    error = (e.InnerException ?? e).Message;
                }

                if (!string.IsNullOrEmpty(error))
                {
                    LoggerService.Error($"{Name}: {TargetingStrings.FailedToConnectToTarget}: {error}");
                    commMaster.Disconnect();
                    return false;
                }

                if (!string.IsNullOrEmpty(warning))
                    LoggerService.Error($"{Name}: {warning}");

                ReadSegmentAddresses();
                Memory.ActiveMonitoring();

                return base.Connect(password);
            }
        }

        /// <summary>
        /// Stops the memory monitoring and closes the link.
        /// </summary>
        /// <returns><c>true</c>, if the link closed without error, <c>false</c> otherwise.</returns>
        public override bool Disconnect()
        {
            lock (syncRoot)
            {
                Memory?.DeactiveMonitoring();
                string error = Master?.Disconnect();
                base.Disconnect();
                return string.IsNullOrEmpty(error);
            }
        }

        /// <summary>
        /// Reads again the device information and the memory layout (after a download).
        /// </summary>
        public override void Synchronize()
        {
            if (!OnLine)
                return;

            Master.GetRTInfo();
            ReadSegmentAddresses();
        }

        /// <summary>
        /// Saves the target and its link settings into XML.
        /// </summary>
        /// <returns>Returns the target as an XElement.</returns>
        public override XElement SaveToXml()
        {
            XElement element = base.SaveToXml();
            element.Add(
                new XElement(XmlTag_CommType, CommType),
                new XElement(XmlTag_Encapsulation, Encapsulation),
                new XElement(XmlTag_Address, Address),
                new XElement(XmlTag_Port, Port),
                new XElement(XmlTag_ModbusNode, ModbusNode),
                new XElement(XmlTag_Timeout, Timeout));
            return element;
        }

        /// <summary>
        /// Loads the link settings from XML; missing or invalid values keep their current value.
        /// </summary>
        /// <param name="element">The element.</param>
        public override void LoadFromXml(XElement element)
        {
            base.LoadFromXml(element);
            if (element == null)
                return;

            if (Enum.TryParse(element.Element(XmlTag_CommType)?.Value, out CommTypes type))
                CommType = type;
            if (Enum.TryParse(element.Element(XmlTag_Encapsulation)?.Value, out CommEncapsulationTypes encapsulationType))
                Encapsulation = encapsulationType;
            if (element.Element(XmlTag_Address) != null)
                Address = element.Element(XmlTag_Address).Value;
            if (int.TryParse(element.Element(XmlTag_Port)?.Value, out int portValue))
                Port = portValue;
            if (byte.TryParse(element.Element(XmlTag_ModbusNode)?.Value, out byte node))
                ModbusNode = node;
            if (int.TryParse(element.Element(XmlTag_Timeout)?.Value, out int timeoutValue))
                Timeout = timeoutValue;
        }

        /// <summary>
        /// Disconnects and releases the link.
        /// </summary>
        protected override void OnDispose()
        {
            Disconnect();
            ReleaseMaster();
            base.OnDispose();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Removes every watched section from the memory monitoring.
        /// </summary>
        public void ClearMonitoring()
        {
            Memory?.ClearReadSections();
        }

        /// <summary>
        /// Downloads a smart packet: its bootloader and firmware (when compatible and not already installed), then,
        /// after the device restarted and the link is back, its application.
        /// </summary>
        /// <param name="file">The smart packet.</param>
        /// <param name="operation">The operation that shows the progress and can cancel.</param>
        /// <param name="onWarning">Receives the warnings (a binary skipped, a compatibility warning).</param>
        /// <param name="onProgress">Receives each download step, as <see cref="FullDownloadSettings.DownloadProcess"/>.</param>
        /// <returns>The error text, or null on success.</returns>
        public string FullDownloadSmart(byte[] file, LoadingOperation operation, Action<string> onWarning = null, OnDownloadProcessDelegate onProgress = null)
        {
            if (!OnLine)
                return TargetingStrings.UnableToConnectToTarget;

            SmartPacket packet = new SmartPacket(file);
            if (!packet.IsOk)
                return TargetingStrings.FullDownloadFailedMsg;

            TargetInfo targetInfo = IoC.Instance.Resolve<TargetsInfoManager>()?.GetTargetInfo(Master.DeviceID.DevFamilyID, Master.DeviceID.DevModelID);

            string error = CheckSmartBinary(packet, SmartPacketBinary.Boot, targetInfo, onWarning, out bool bootNeeded);
            if (!string.IsNullOrEmpty(error))
                return error;

            error = CheckSmartBinary(packet, SmartPacketBinary.Firmware, targetInfo, onWarning, out bool firmwareNeeded);
            if (!string.IsNullOrEmpty(error))
                return error;

            if (bootNeeded || firmwareNeeded)
            {
                SmartPacketBinary binaries = (bootNeeded ? SmartPacketBinary.Boot : SmartPacketBinary.None) | (firmwareNeeded ? SmartPacketBinary.Firmware : SmartPacketBinary.None);
                if (operation != null)
                    operation.Message = string.Format(bootNeeded && firmwareNeeded ? TargetingStrings.FullDownloadSmartFwPack : TargetingStrings.FullDownloadSmartDownloadFirmware, Name);

                SmartPacket update = packet.ExtractFwBoot(binaries);
                byte[] updateBytes = null;
                if (update == null || !string.IsNullOrEmpty(update.TryGetBytes(out updateBytes)) || updateBytes == null)
                    return string.Format(TargetingStrings.FullDownloadSmartFwBootExtractionErr_0, Name);

                error = Download(updateBytes, true, operation, onProgress);
                if (!string.IsNullOrEmpty(error))
                    return $"{string.Format(TargetingStrings.FullDownloadSmartFwBootDownloadKO_0, Name)} {error}";

                if (!ReconnectAfterReboot(operation))
                    return string.Format(TargetingStrings.FullDownloadSmartConnectFailedAfterReboot, Name);
            }

            if (packet.ContainsApplication)
            {
                if (operation != null)
                    operation.Message = string.Format(TargetingStrings.FullDownloadSmartDownloadApp, Name);

                byte[] application = null;
                if (!string.IsNullOrEmpty(packet.TryGetBytes(out application)) || application == null)
                    return string.Format(TargetingStrings.FullDownloadSmartAppExtractionErr_0, Name);

                error = Download(application, false, operation, onProgress);
                if (!string.IsNullOrEmpty(error))
                    return error;
            }

            Synchronize();
            return null;
        }

        /// <summary>
        /// Gets an application block from the cache of the running application, uploading it from the device when
        /// missing. A compressed block is stored uncompressed.
        /// </summary>
        /// <param name="code">The block code.</param>
        /// <param name="subCode">The block sub-code.</param>
        /// <param name="extension">The extension of the file (".stc", ".tar" ...).</param>
        /// <param name="operation">The operation that shows the progress and can cancel.</param>
        /// <returns>The path of the block file, or null when it cannot be had.</returns>
        public string GetOrUploadBlock(int code, int subCode, string extension, LoadingOperation operation = null)
        {
            if (!OnLine)
                return null;

            string error = Master.GetProjectInfo(out ProjectInfo projectInfo);
            if (!string.IsNullOrEmpty(error))
            {
                LoggerService.Error($"{Name}: {error}");
                return null;
            }

            string folder = PathUtils.Combine(GetBlocksCacheDirectory(), $"{Master.DeviceID.ID:X16}");
            string filePath = PathUtils.Combine(folder, $"{projectInfo.BinaryCrc:X8}_{code:X4}_{subCode:X4}{extension}");
            if (File.Exists(filePath))
                return filePath;

            error = Master.FullUpload(UploadTypes.AppBlock, out byte[] content, () => operation?.IsCanceled ?? false,
                (progress, total) => ReportProgress(operation, progress, total),
                (progress, total) => ReportProgress(operation, progress, total),
                code, subCode);
            if (!string.IsNullOrEmpty(error))
            {
                LoggerService.Error($"{Name}: {error}");
                return null;
            }

            if (CompressionHeader.Parse(content) != null)
            {
                content = CompressionHeader.Decompress(content);
                if (content == null)
                {
                    LoggerService.Error($"{Name}: {string.Format(TargetingStrings.CannotUploadBinaryFile, $"{code:X4}.{subCode:X4}")}");
                    return null;
                }
            }

            Directory.CreateDirectory(folder);
            string tempPath = filePath + ".tmp";
            File.WriteAllBytes(tempPath, content);
            if (File.Exists(filePath))
                File.Delete(filePath);
            File.Move(tempPath, filePath);

            return filePath;
        }

        /// <summary>
        /// Uploads a snapshot of the device.
        /// </summary>
        /// <param name="snapshotId">The snapshot number.</param>
        /// <param name="operation">The operation that shows the progress (in KB) and can cancel.</param>
        /// <param name="snapshot">The snapshot content.</param>
        /// <returns>The error text, or null on success.</returns>
        public string SnapshotUpload(int snapshotId, LoadingOperation operation, out byte[] snapshot)
        {
            snapshot = null;
            if (!OnLine)
                return TargetingStrings.UnableToConnectToTarget;

            return Master.FullUpload(UploadTypes.Snapshot, out snapshot, () => operation?.IsCanceled ?? false,
                (progress, total) => ReportProgress(operation, progress / 1024, total / 1024),
                (progress, total) => ReportProgress(operation, progress / 1024, total / 1024),
                snapshotId);
        }

        /// <summary>
        /// Reads the data logs of the device.
        /// </summary>
        /// <param name="commissioningInfo">The commissioning information of the running application (log layouts).</param>
        /// <param name="cacheTimeStamp">If set to <c>true</c> the time stamp of the newest record of each log is stored.</param>
        /// <param name="timeStamp">Only the records newer than this time stamp are read.</param>
        /// <param name="operation">The operation that shows the progress and can cancel.</param>
        /// <param name="deviceLogs">The logs read, or null on error.</param>
        /// <returns>The error text, or null on success.</returns>
        public string RetrieveLogs(CommissioningInfo commissioningInfo, bool cacheTimeStamp, uint timeStamp, LoadingOperation operation, out DeviceLogs deviceLogs)
        {
            deviceLogs = null;
            if (!OnLine)
                return TargetingStrings.UnableToConnectToTarget;

            DeviceLogs logs = new DeviceLogs(commissioningInfo, GetDeviceTime());
            string error = GetLogsOffset(out uint offset);
            if (string.IsNullOrEmpty(error))
                error = logs.RetrieveLogs(Master.GetDataLog, offset, cacheTimeStamp, timeStamp, operation);
            if (!string.IsNullOrEmpty(error))
                return error;

            deviceLogs = logs;
            return null;
        }

        /// <summary>
        /// Checks whether the device holds log records not read yet.
        /// </summary>
        /// <param name="commissioningInfo">The commissioning information of the running application.</param>
        /// <returns><c>true</c> if there are new records, <c>false</c> otherwise or on error.</returns>
        public bool CheckForLogUpdates(CommissioningInfo commissioningInfo)
        {
            if (!OnLine || commissioningInfo == null)
                return false;

            if (!string.IsNullOrEmpty(GetLogsOffset(out uint offset)))
                return false;

            DeviceLogs logs = new DeviceLogs(commissioningInfo, GetDeviceTime());
            return logs.CheckForNewLogs(Master.GetDataLog, offset, null, out _);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets a link setting, which makes the next connection build a new master.
        /// </summary>
        private void SetLinkSetting<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (SetPropertyModified(ref field, value, propertyName))
                masterOutdated = true;
        }

        /// <summary>
        /// Gets the master, building it (and its memory monitoring) from the link settings when missing or outdated.
        /// </summary>
        /// <returns>The master, or null when the link type has no device (snapshot).</returns>
        private CommMaster GetOrCreateMaster()
        {
            if (Master != null && !masterOutdated)
                return Master;

            ReleaseMaster();
            masterOutdated = false;
            if (CommType == CommTypes.Snapshot)
                return null;

            CommMaster commMaster = new CommMaster(CommType, Encapsulation, Channel, Timeout);
            if (Channel == null)
            {
                if (commMaster.TcpConfiguration != null)
                {
                    commMaster.TcpConfiguration.HostName = Address;
                    commMaster.TcpConfiguration.HostPort = Port;
                }
                else if (commMaster.SerialConfiguration != null && !string.IsNullOrEmpty(Address))
                {
                    commMaster.SerialConfiguration.ComPort = Address;
                }
            }

            commMaster.OnConnectionLost += Master_OnConnectionLost;
            Memory = new CommMemory(commMaster);
            Master = commMaster;
            return commMaster;
        }

        /// <summary>
        /// Releases the master and its memory monitoring; a channel given by the caller is not disposed.
        /// </summary>
        private void ReleaseMaster()
        {
            Memory?.Dispose();
            Memory = null;

            CommMaster commMaster = Master;
            if (commMaster == null)
                return;

            commMaster.OnConnectionLost -= Master_OnConnectionLost;
            bool callerChannel = Channel != null
                && (commMaster.Channel == Channel || (commMaster.Channel as ICommChannel2ndLevel)?.BaseChannel == Channel);
            if (!callerChannel)
                commMaster.Dispose();
            Master = null;
        }

        /// <summary>
        /// Marks the target off-line when the link drops.
        /// </summary>
        private void Master_OnConnectionLost(object sender, EventArgs e)
        {
            Memory?.DeactiveMonitoring();
            OnLine = false;
        }

        /// <summary>
        /// Reads the memory layout of the device into <see cref="SegmentAddress"/>.
        /// </summary>
        private void ReadSegmentAddresses()
        {
            string error = Master.GetMemoryInfo();
            MemoryInfo info = Master.MemoryInfo;
            if (!string.IsNullOrEmpty(error) || info == null)
            {
                LoggerService.Error($"{Name}: {error}");
                segmentAddress = new Dictionary<SegmentKind, uint>();
                return;
            }

            segmentAddress = new Dictionary<SegmentKind, uint>
            {
                [SegmentKind.Global] = info.GlobalAddress,
                [SegmentKind.Constant] = info.ConstantAddress,
                [SegmentKind.Input] = info.InputAddress,
                [SegmentKind.Output] = info.OutputAddress,
                [SegmentKind.Memory] = info.MemoryAddress,
                [SegmentKind.Retain] = info.RetainAddress,
            };
        }

        /// <summary>
        /// Checks the bootloader or firmware of a smart packet against the device: an invalid or incompatible
        /// binary is an error, one already installed is removed from the packet with a warning.
        /// </summary>
        /// <param name="needed">Set to <c>true</c> when the binary must be downloaded.</param>
        /// <returns>The error text, or null.</returns>
        private string CheckSmartBinary(SmartPacket packet, SmartPacketBinary binary, TargetInfo targetInfo, Action<string> onWarning, out bool needed)
        {
            needed = false;
            bool boot = binary == SmartPacketBinary.Boot;
            if (!(boot ? packet.ContainsBoot : packet.ContainsFirmware))
                return null;

            string incompatible = string.Format(boot ? TargetingStrings.FullDownloadSmartBootIncompatible : TargetingStrings.FullDownloadSmartFwIncompatible, Name);
            BinaryType type = boot ? BinaryType.Boot : BinaryType.OS;
            if (targetInfo?.Identity?.Signatures?.Any(item => item.Type == type) != true)
                return incompatible;

            Signature signature = targetInfo.GetSignature(type, Master.DeviceVer?.Core);
            if (signature == null)
                return incompatible;

            switch (packet.TryGetBinaryInfo(binary, signature.ToBinarySignatureInfo(), out BinaryFileInfo info))
            {
                case SmartPacketBinaryStatus.Present:
                    uint? installed = boot ? Master.DeviceVer?.Bootloader : Master.DeviceVer?.Firmware;
                    if (installed == (uint)info.Version)
                    {
                        packet.Remove(binary);
                        onWarning?.Invoke(string.Format(boot ? TargetingStrings.FullDownloadSmartBootAlreadyThere : TargetingStrings.FullDownloadSmartFwAlreadyThere, Name));
                    }
                    else
                        needed = true;
                    return null;
                case SmartPacketBinaryStatus.Unknown:
                    return string.Format(boot ? TargetingStrings.FullDownloadSmartBootInvalid : TargetingStrings.FullDownloadSmartFwInvalid, Name);
                case SmartPacketBinaryStatus.NotPresent:
                    return null;
                default:
                    return incompatible;
            }
        }

        /// <summary>
        /// Runs a full download of <paramref name="binary"/>, reporting its progress to <paramref name="operation"/>.
        /// </summary>
        /// <param name="doNotLoadApp">If set to <c>true</c> the device does not load and start it as an application.</param>
        /// <returns>The error text, or null on success.</returns>
        private string Download(byte[] binary, bool doNotLoadApp, LoadingOperation operation, OnDownloadProcessDelegate onProgress)
        {
            int total = binary.Length;
            FullDownloadSettings settings = new FullDownloadSettings(binary)
            {
                DoNotLoadApp = doNotLoadApp,
                DownloadProcess = info =>
                {
                    if (info.Status == DownloadStatus.DownloadStarted && info.Amount > 0)
                        total = info.Amount;
                    else if (info.Status == DownloadStatus.DownloadProgress)
                        operation?.UpdateProgress(info.Amount, total);

                    bool result = onProgress?.Invoke(info) ?? false;
                    if (info.Status == DownloadStatus.Abort)
                        return result || (operation?.IsCanceled ?? false);
                    return result;
                }
            };

            return Master.FullDownloadProcedure(settings);
        }

        /// <summary>
        /// Closes the link and connects again while the device restarts (<see cref="TargetingConstants.RetryReboot"/>
        /// attempts, <see cref="TargetingConstants.TimeoutReboot"/> seconds apart).
        /// </summary>
        /// <returns><c>true</c> when the link is back.</returns>
        private bool ReconnectAfterReboot(LoadingOperation operation)
        {
            string connectionPassword = Master.PasswordConnection;
            Disconnect();

            if (operation != null)
                operation.Message = string.Format(TargetingStrings.FullDownloadSmartTryConnect_0, Name);

            for (int attempt = 0; attempt < TargetingConstants.RetryReboot; attempt++)
            {
                if (operation?.IsCanceled ?? false)
                    return false;

                TaskUtils.Delay(TargetingConstants.TimeoutReboot * 1000);
                if (Connect(connectionPassword))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets where the data logs start in the log area: after a (not compressed) compression header, when the
        /// area has one.
        /// </summary>
        /// <returns>The error text, or null.</returns>
        private string GetLogsOffset(out uint offset)
        {
            offset = 0;
            (string error, byte[] data) = Master.GetDataLog(0, CompressionHeader.MinSize, null, 0, 0);
            if (!string.IsNullOrEmpty(error))
                return error;

            CompressionHeader header = CompressionHeader.Parse(data);
            if (header == null)
                return null;
            if (header.CompressionType != CompressionType.None)
                return TargetingStrings.NotSupported;

            offset = CompressionHeader.MinSize;
            return null;
        }

        /// <summary>
        /// Gets the device clock, or the current UTC time when the device does not tell it.
        /// </summary>
        private DateTime GetDeviceTime()
        {
            if (string.IsNullOrEmpty(Master.GetRTOption(RTOptions.TimeUTC, out object value)) && value is DateTime time)
                return time;

            return DateTime.UtcNow;
        }

        /// <summary>
        /// Reports a transfer progress to <paramref name="operation"/>.
        /// </summary>
        /// <returns><see cref="Err.Master_UserAbort"/> when the operation was cancelled, <see cref="Err.Ok"/> otherwise.</returns>
        private static Err ReportProgress(LoadingOperation operation, int progress, int total)
        {
            operation?.UpdateProgress(progress, total);
            return (operation?.IsCanceled ?? false) ? Err.Master_UserAbort : Err.Ok;
        }

        /// <summary>
        /// Gets the folder of the uploaded application blocks.
        /// </summary>
        private static string GetBlocksCacheDirectory()
        {
            string root = IoC.Instance.Resolve<IPlatformService>()?.ApplicationDataDirectory;
            if (string.IsNullOrEmpty(root))
                root = Path.GetTempPath();

            return PathUtils.Combine(root, BlocksCacheFolder);
        }

        #endregion
    }
}
