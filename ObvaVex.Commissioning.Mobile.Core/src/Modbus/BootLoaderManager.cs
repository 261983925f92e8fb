using System;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Modbus.Models;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Communication;
using ObvaVex.Modbus;
using ObvaVex.Modbus.Device;
using ObvaVex.Targeting.Resources;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// Writes the firmware of a firmware package into a legacy (Modbus) device through its boot loader, at node
    /// <see cref="LegacyManager.DEFAULT_MODBUS_SLAVE_ADDRESS"/>.
    /// The package holds a firmware image (*.bin) that starts with the fields the device reports of its firmware
    /// (report slave id): hardware code, machine type and firmware release, big-endian 16 bits each.
    /// The procedure:
    /// 1. report slave id: the device must be of the image's machine type and, while its application runs, hardware code;
    ///    a hardware code of <see cref="BootModeHWCode"/> tells that the boot loader runs;
    /// 2. when the application runs, <see cref="EnterBootLoader"/> written to <see cref="CommandRegister"/> restarts the
    ///    device in its boot loader; report slave id is asked again until it answers from there;
    /// 3. <see cref="BeginImage"/> and the image size (32 bits, two registers) written from <see cref="CommandRegister"/>:
    ///    the boot loader clears its image;
    /// 4. the image as file records (write file record) of file <see cref="ImageFileNumber"/> and on, 10000 records of
    ///    two bytes each a file, <see cref="RecordsPerRequest"/> records a request;
    /// 5. register <see cref="ImageCrcRegister"/> reads the CRC-16/MODBUS of the image the boot loader received, which
    ///    must be the image's;
    /// 6. <see cref="RunApplication"/> written to <see cref="CommandRegister"/>: the boot loader installs the image and
    ///    restarts the device; report slave id is asked until the application answers, with the image's release.
    /// </summary>
    public class BootLoaderManager
    {
        /// <summary>The hardware code the device reports while its boot loader runs.</summary>
        public const ushort BootModeHWCode = 0x01E9;

        /// <summary>The register that takes the commands (above the application's registers).</summary>
        public const ushort CommandRegister = 0xFF00;

        /// <summary>The register that holds the CRC of the image received.</summary>
        public const ushort ImageCrcRegister = 0xFF03;

        /// <summary>Commands.</summary>
        public const ushort EnterBootLoader = 0xB007, BeginImage = 0xB001, RunApplication = 0xB002;

        /// <summary>The first file the image is written in.</summary>
        public const ushort ImageFileNumber = 0xB000;

        /// <summary>Records (registers) of one file.</summary>
        public const int RecordsPerFile = 10000;

        /// <summary>Records written by one request.</summary>
        public const int RecordsPerRequest = 100;

        /// <summary>Bytes of the image's header: hardware code, machine type, firmware release.</summary>
        public const int HeaderSize = 6;

        /// <summary>Report slave id requests while the device restarts, <see cref="RestartDelay"/> ms apart.</summary>
        public const int RestartAttempts = 20, RestartDelay = 500;

        private const byte SlaveAddress = LegacyManager.DEFAULT_MODBUS_SLAVE_ADDRESS;

        public BootLoaderManager(ModbusMaster master)
        {
            Master = master ?? throw new ArgumentNullException(nameof(master));
        }

        /// <summary>Raised after each write of the image.</summary>
        public event EventHandler<BootLoaderProgressEventArgs> Progress;

        public ModbusMaster Master { get; }

        /// <summary>Writes the firmware image found in <paramref name="packageFolder"/> (the unzipped package) into the device.</summary>
        public BootLoaderProcedureOutcome Start(string packageFolder)
        {
            string imagePath = Directory.Exists(packageFolder)
                ? Directory.GetFiles(packageFolder, "*.bin", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault()
                : null;
            byte[] image = imagePath == null ? null : File.ReadAllBytes(imagePath);
            if (image == null || image.Length <= HeaderSize)
                return new BootLoaderProcedureOutcome(OperationResponse.Error, ApplicaStrings.UpdateFileCorruptedOrNotValid);
            ushort hwCode = Read16(image, 0), machineType = Read16(image, 2), release = Read16(image, 4);

            try
            {
                ModbusReportSlaveData device = ModbusManager.ReportSlaveID(Master, SlaveAddress)?.Data;
                if (device == null)
                    return new BootLoaderProcedureOutcome(OperationResponse.Timeout, ApplicaStrings.UnableToConnect);
                if (device.MachineType != machineType || (device.HWCode != BootModeHWCode && device.HWCode != hwCode))
                    return new BootLoaderProcedureOutcome(OperationResponse.Error, TargetingStrings.SysUpdateOSBinNotCompatible);

                if (device.HWCode != BootModeHWCode)
                {
                    try
                    {
                        Master.WriteSingleRegister(SlaveAddress, CommandRegister, EnterBootLoader);
                    }
                    catch (Exception e) when (e is IOException || e is TimeoutException)
                    {
                        // the device may restart before it answers
                    }
                    if (WaitForRestart(true) == null)
                        return Timeout();
                }

                Master.WriteMultipleRegisters(SlaveAddress, CommandRegister, new[] { BeginImage, (ushort)(image.Length >> 16), (ushort)image.Length });
                byte[] records = image.Length % 2 == 0 ? image : image.Concat(new byte[1]).ToArray();
                for (int record = 0; record < records.Length / 2; record += RecordsPerRequest)
                {
                    int count = Math.Min(RecordsPerRequest, records.Length / 2 - record);
                    Master.ExecuteCustomMessage<ModbusWriteFileRequest>(new ModbusWriteFileRequest(SlaveAddress, (ushort)(ImageFileNumber + record / RecordsPerFile),
                        (ushort)(record % RecordsPerFile), records.Skip(record * 2).Take(count * 2).ToArray()));
                    Progress?.Invoke(this, new BootLoaderProgressEventArgs(Math.Min(image.Length, (record + count) * 2), image.Length));
                }

                if (Master.ReadHoldingRegisters(SlaveAddress, ImageCrcRegister, 1)[0] != CommUtils.Crc16Modbus.Crc16(image.Length, image))
                    return new BootLoaderProcedureOutcome(OperationResponse.Error, ApplicaStrings.WrongDataCRC);

                Master.WriteSingleRegister(SlaveAddress, CommandRegister, RunApplication);
                device = WaitForRestart(false);
                if (device == null)
                    return Timeout();
                return device.FWRelease == release
                    ? new BootLoaderProcedureOutcome(OperationResponse.Ok)
                    : new BootLoaderProcedureOutcome(OperationResponse.Warning, TargetingStrings.SysUpdateOSBinNotCompatible);
            }
            catch (SlaveException e)
            {
                return new BootLoaderProcedureOutcome(OperationResponse.Error, e.Message);
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is FormatException)
            {
                return new BootLoaderProcedureOutcome(OperationResponse.Timeout, e.Message);
            }
        }

        /// <summary>Asks the device's identity until it answers from its boot loader (or from its application); null when it does not.</summary>
        private ModbusReportSlaveData WaitForRestart(bool bootLoader)
        {
            for (int attempt = 0; attempt < RestartAttempts; attempt++)
            {
                TaskUtils.Delay(RestartDelay);
                ModbusReportSlaveData device = ModbusManager.ReportSlaveID(Master, SlaveAddress)?.Data;
                if (device != null && (device.HWCode == BootModeHWCode) == bootLoader)
                    return device;
            }
            return null;
        }

        private static BootLoaderProcedureOutcome Timeout()
            => new BootLoaderProcedureOutcome(OperationResponse.Timeout, string.Format(TargetingStrings.FullDownloadSmartConnectFailedAfterReboot, SlaveAddress));

        private static ushort Read16(byte[] bytes, int index) => (ushort)(bytes[index] << 8 | bytes[index + 1]);
    }
}
