/*
 * Reads and writes a tag's memory through an INFCSource, treating it as a header, then a parameter
 * data area of DataSize bytes, then a two-byte CRC16. A caller sets up one request in the shared
 * pendingRequest through ReadRequest, ReadCachedDataRequest, ReadHeaderAndCacheDataRequest or
 * WriteRequest. ManageRequest then switches on the request's Operation, does the source reads or
 * writes, marks the operation as performed, raises the matching events and ends by calling Stop.
 * Reads decode the data area into the registered memory sections and remember its CRC. Writes
 * rebuild a byte image from the sections, send only the changed ones as 4-byte aligned chunks, and
 * first check that the tag still holds the remembered CRC.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.DataModels.NFC;
using ObvaVex.Commissioning.Mobile.NFC.DataModels;
using ObvaVex.Commissioning.Mobile.NFC.Events;
using ObvaVex.Commissioning.Mobile.NFC.Messages;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Communication;
using ObvaVex.Components.Entities;
using ObvaVex.Mobile.NFC.Contracts;
using ObvaVex.Mobile.Services;
using ObvaVex.Mobile.Services.Contracts;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.NFC
{
    /// <summary>
    /// Subclasses supply the platform side through the virtual Enable, Start, Stop and the NFC
    /// availability properties. The data size and expected serial number come from SetNfcDataModel,
    /// and ManageRequest does nothing until SetNfcSource has given it a source.
    /// </summary>
    public abstract class BaseNFCManager : DisposableEntity
    {
        /// <summary>
        /// Size in bytes of the CRC16 stored right after the data area. The composed image carries
        /// these extra bytes so the CRC can sit at offset DataSize.
        /// </summary>
        protected const uint NFC_CRC_SIZE = 2;

        /// <summary>
        /// Tracks whether writeSections holds anything, so WriteStatusChanged is raised only when
        /// the list goes from empty to non-empty or back.
        /// </summary>
        private bool writingStatus = false;

        protected INFCSource nfcSource;

        private IDialogService dialogService;

        private ILoadingService loadingService;

        private CommunicationStatusService communicationStatus;

        /// <summary>
        /// The single request in flight. The request methods replace it, ManageRequest reads its
        /// Operation and writes its Error, and the closing Stop call passes that Error on.
        /// </summary>
        protected NFCMessage pendingRequest;

        /// <summary>
        /// Backing delegate for FirstMonitoringCompleted; OnFirstMonitoringCompleted invokes it at
        /// most once each time it is armed.
        /// </summary>
        private EventHandler firstMonitoringCompleted;

        public event EventHandler<NFCHeaderEventArg> NfcReadHeaderCompleted;

        public event EventHandler<byte[]> NfcReadDataCompleted;
        
        public event EventHandler NfcWriteCompleted;

        public event EventHandler NfcReadNeededBeforeWrite;

        public event EventHandler NfcWriteHeaderCompleted;

        public event EventHandler<NFCHeaderEventArg> ProjectChanged;

        public event EventHandler<NFCHeaderEventArg> BlockDetected;

        public event EventHandler SessionTerminated;

        /// <summary>
        /// Occurs when first monitoring has been completed.
        /// </summary>
        public event EventHandler FirstMonitoringCompleted
        {
            add
            {
                // Subscribing arms the one-shot notification. The next successful parameter decode
                // fires it and clears the flag, so a handler added later arms it again.
                this.FirstMonitoring = true;
                this.firstMonitoringCompleted += value;
            }
            remove
            {
                this.firstMonitoringCompleted -= value;
            }
        }

        public event EventHandler<bool> WriteStatusChanged;

        /// <summary>
        /// Sections decoded from and composed into the data area, kept sorted by BitOffset by
        /// AddSection. A section whose BitSize is a multiple of 8 holds BitSize/8 bytes starting at
        /// byte BitOffset/8. A section of any other size is handled as one bit.
        /// </summary>
        protected IList<NFCMemorySection> MemorySections { get; } = new List<NFCMemorySection>();

        /// <summary>
        /// Sections changed since the last write, also sorted by BitOffset. Only these reach the
        /// tag, and a successful write clears them.
        /// </summary>
        protected IList<NFCMemorySection> writeSections { get; } = new List<NFCMemorySection>();

        protected NFCHeader NfcHeader { get; set; }

        /// <summary>
        /// Length in bytes of the parameter data area, not counting header or CRC; set by
        /// SetNfcDataModel.
        /// </summary>
        protected int DataSize { get; set; }

        protected bool IsNfcAvailable { get; set; }

        /// <summary>
        /// CRC of the image composed from the sections after the last successful read or write;
        /// WriteMemoryDataWithCrcValidation compares the tag's stored CRC against it.
        /// </summary>
        protected byte[] ExpectedCrc { get; set; }

        /// <summary>
        /// Serial number the tag header must carry; any other value makes ValidateHeader raise
        /// ProjectChanged.
        /// </summary>
        protected ulong SerialNumber { get; set; }

        private bool FirstMonitoring { get; set; } = false;

        public bool CanPerformAction { get; set; } = true;

        /// <summary>
        /// Full tag image kept from the last ReadHeaderAndCacheData, so ReadCachedParametersData
        /// can decode without touching the tag.
        /// </summary>
        private byte[] CachedData { get; set; } = null;

        public virtual bool IsNfcEnabled { get; }

        public virtual bool IsNfcFeatureAvailable { get; }

        public virtual bool IsPaused { get; set; } = true;

        public INFCSource NFCSource => this.nfcSource;

        /// <summary>
        /// Each service is resolved from the container on first access and then kept in its field.
        /// </summary>
        protected IDialogService DialogService => this.dialogService ?? (this.dialogService = IoC.Instance.Resolve<IDialogService>());

        public ILoadingService LoadingService => this.loadingService ?? (this.loadingService = IoC.Instance.Resolve<ILoadingService>());

        public CommunicationStatusService CommunicationStatus => this.communicationStatus ?? (this.communicationStatus = IoC.Instance.Resolve<CommunicationStatusService>());

        public NFCMessage PendingRequest => this.pendingRequest;

        /// <summary>
        /// Reads the general header to learn the layout version, then the full header of that
        /// version's size, then the two CRC bytes after the data area. It returns false if any read
        /// fails or the header is rejected. If the stored CRC differs from ExpectedCrc, the tag no
        /// longer matches what this manager last read or wrote: NfcReadNeededBeforeWrite is raised
        /// and nothing is written.
        /// </summary>
        private async Task<bool> WriteMemoryDataWithCrcValidation(LoadingOperation loadingOperation)
        {
            //Obtener la cabecera general
            var (success, readedData, error) = await this.NFCSource.Read(0, GeneralNFCHeader.Size);
            if (!success) return false;
            var generalNFCHeader = new GeneralNFCHeader();
            if (!generalNFCHeader.TryLoad(readedData, out error)) return false;

            //Obtener la cabecera completa
            var size = generalNFCHeader.Version == 1 ? NFCHeader.SizeV1 : NFCHeader.SizeV2;
            (success, readedData, error) = await this.NFCSource.Read(0, size);
            // ValidateHeader has already raised BlockDetected or ProjectChanged when it returns
            // false for those reasons.
            if (!success || !ValidateHeader(readedData, out var readNFCHeader)) return false;

            //Obtener el Crc guardado
            (success, readedData, error) = await this.NFCSource.Read(size + this.DataSize, (int)NFC_CRC_SIZE);
            // The CRC just read starts at the header size plus DataSize; with a 64-byte header and
            // DataSize 100 it is bytes 164 and 165.
            this.pendingRequest.Error = error;
            if (!success) { this.ShowError(error); return false; }
            if (!Enumerable.SequenceEqual(readedData, this.ExpectedCrc))
            {
                this.NfcReadNeededBeforeWrite?.Invoke(this, EventArgs.Empty);
                return false;
            }

            //Escribir en memoria
            if (!await this.WriteMemoryData(loadingOperation)) return false;

            //Guarda flag en memoria
            if (readNFCHeader.GeneralNfcHeader.Version > 1)
            {
                // Only on layout versions above 1, the application header's WrittenFromRF flag is
                // set. That header alone is then rewritten at its offset, which comes after the
                // general, device info, OEM info and stone headers.
                readNFCHeader.ApplicationNfcHeader.WrittenFromRF = 1;
                await this.NFCSource.Write(
                    GeneralNFCHeader.Size + DeviceInfoNFCHeader.Size + OEMInfoNFCHeader.Size + StoneNFCHeader.Size,
                    readNFCHeader.ApplicationNfcHeader.GetBytes());
            }

            //Recalcular nuevo Crc
            this.UpdateExpectedCrc();
            // ExpectedCrc has been recomputed, so a following write compares against the values
            // just sent.
            return true;
        }

        /// <summary>
        /// Sends each chunk of the pending NFCWriteMessage at its own offset, with progress
        /// measured against that chunk's length. It stops at the first failed chunk, leaving that
        /// chunk's error in the request. The pending request must be an NFCWriteMessage.
        /// </summary>
        private async Task<bool> WriteMemoryData(LoadingOperation loadingOperation)
        {
            var writePendingRequest = this.pendingRequest as NFCWriteMessage;

            if (loadingOperation != null)
                loadingOperation.Title = ApplicaStrings.Writing;

            //Escribir en memoria
            foreach (var nfcData in writePendingRequest.NFCDatas)
            {
                var (success, error) = await this.NFCSource.Write((int)nfcData.Offset, nfcData.Data,
                    (progress) => loadingOperation?.UpdateProgress(progress, nfcData.Data.Length));
                this.pendingRequest.Error = error;
                if (!success) return false;
            }

            return true;
        }

        /// <summary>
        /// Recomputes ExpectedCrc over the first DataSize bytes of the image composed from the
        /// sections' current values.
        /// </summary>
        private void UpdateExpectedCrc()
        {
            byte[] bytesToWrite = this.ComposeNfcDataMemory();
            if (bytesToWrite == null) return;

            Crc16 crc16 = new Crc16();
            this.ExpectedCrc = crc16.ComputeChecksumBytes(bytesToWrite.Take(this.DataSize).ToArray(), 0);
        }

        /// <summary>
        /// Compose whole NFC memory data
        /// </summary>
        private byte[] ComposeNfcDataMemory()
        {
            // Starts from a zero-filled image of DataSize + 2 bytes, so bytes that no section
            // covers stay zero. Byte sections are copied first, then bit sections overwrite single
            // bits, and the CRC of the first DataSize bytes fills the last two.
            byte[] data = new byte[this.DataSize + (int)NFC_CRC_SIZE];

            //process byte parameters
            foreach (var section in this.MemorySections.Where(x => (x.BitSize % 8) == 0))
            {
                Array.Copy(section.Memory, 0, data, section.BitOffset / 8, section.BitSize / 8);
            }

            //process bit parameters
            BitArray bits = new BitArray(data);
            // BitArray numbers bits low-bit first within each byte. Bit index 13 is therefore byte
            // 1 under mask 0x20, and the section's single stored byte is tested with that same
            // mask.
            foreach (var section in this.MemorySections.Where(x => (x.BitSize % 8) != 0))
            {
                bits[(int)section.BitOffset] = (section.Memory[0] & 0x1 << ((int)section.BitOffset % 8)) != 0;
            }
            // BitArray keeps its own copy of the bytes, so the changed bits must be copied back
            // into data.
            bits.CopyTo(data, 0);

            //calcular la nueva crc
            var crc = new Crc16().ComputeChecksumBytes(data.Take(this.DataSize).ToArray(), 0);
            // The CRC is written at offset DataSize, the layout ReadNFCData expects when it checks
            // a read.
            Array.Copy(crc, 0, data, this.DataSize, (int)NFC_CRC_SIZE);

            return data;
        }

        /// <summary>
        /// Returns the current header's bytes, or null when GetBytes throws or no header is set.
        /// </summary>
        private byte[] ComposeHeaderDataMemory()
        {
            try
            {
                return this.NfcHeader.GetBytes();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Turns the pending write sections into 4-byte aligned chunks of the composed image.
        /// Overlapping or touching chunks are merged, and every chunk offset is shifted by
        /// fixedOffset. If an exception occurs, the list built up to that point is returned.
        /// </summary>
        private IList<NFCData> GetDataToWrite(byte[] fullData, uint fixedOffset)
        {
            var dataToWrite = new List<NFCData>();
            try
            {
                byte[] data = new byte[BytesUtils.AlignSize(fullData.Length, 4)];
                Array.Copy(fullData, data, fullData.Length);

                //Agregar contorl en la posición de los dos últimso bytes
                var CRC_ADDRESS = (uint)(fullData.Length - (int)NFC_CRC_SIZE);
                // The CRC bytes are added as a temporary write section so they always join the
                // chunks, and are removed again afterwards. When no other write section exists,
                // this add and remove raise WriteStatusChanged true and then false.
                var FRAM_FLAGS = new NFCMemorySection("Crc16", CRC_ADDRESS, 0, 16);
                FRAM_FLAGS.Memory = data.Slice((int)CRC_ADDRESS, (int)NFC_CRC_SIZE);
                this.AddWriteSection(FRAM_FLAGS);

                //Convertir los offsets anchos de variables a bytes corresponidientes
                foreach (var section in this.writeSections)
                {
                    // Byte sections cover BitSize/8 bytes and bit sections one byte; the start is
                    // then moved down and the count padded to 4-byte boundaries. Example:
                    // BitOffset 48 and BitSize 16 give offset 6, count 2, then offset 4, count 4.
                    // BitOffset 13 and BitSize 1 give offset 1, count 1, then offset 0, count 2,
                    // padded to 4.
                    uint offset = section.BitOffset / 8;
                    uint count = section.BitSize % 8 == 0 ? section.BitSize / 8 : 1;
                    if (offset % 4 != 0)
                    {
                        count += offset % 4;
                        offset -= offset % 4;
                    }
                    if (count % 4 != 0)
                        count += (4 - (count % 4));

                    // Finds a chunk that starts at or before this offset and ends at or after it,
                    // touching included. Its slice is then re-cut from its own start. Example: a
                    // chunk at 0 of 4 bytes and a new range at 4 of 4 give newCount 8, one 8-byte
                    // chunk at 0.
                    var rangeFound = dataToWrite.FirstOrDefault(item => item.Offset <= offset && !(offset > item.Offset + item.Data.Length));
                    if (rangeFound != null)
                    {
                        var newCount = (offset - rangeFound.Offset) + count;
                        rangeFound.Data = data.Slice((int)rangeFound.Offset, (int)newCount);
                    }
                    else
                    {
                        dataToWrite.Add(new NFCData()
                        {
                            Offset = offset,
                            Data = data.Slice((int)offset, (int)count)
                        });
                    }
                }
                this.RemoveWriteSection(FRAM_FLAGS);

                foreach (var nfcData in dataToWrite)
                {
                    // Offsets so far are relative to the data area; adding the header size makes
                    // them tag addresses.
                    nfcData.Offset += fixedOffset;
                }
            }
            catch (Exception)
            {
            }
            return dataToWrite;
        }

        private long GetVariableEndIndex(NFCMemorySection section)
        {
            return section.BitOffset / 8 + (section.Memory.Length - 1);
        }

        /// <summary>
        /// Parses the header, from the given bytes or, when data is null, from the pending read
        /// request. A header marked ApplicationNFCDisabled raises BlockDetected, and one with a
        /// different serial number raises ProjectChanged; both return false.
        /// </summary>
        private bool ValidateHeader(byte[] data, out NFCHeader nfcHeader)
        {
            if (this.TryReadNFCHeader(out nfcHeader, data))
            {
                if (nfcHeader.ApplicationNfcHeader?.ApplicationNFCDisabled == 1)
                {
                    this.NotifyBlockDetected(nfcHeader);
                    return false;
                }
                if (!this.SerialNumber.Equals(nfcHeader.DeviceInfoNfcHeader.SerialNumber))
                {
                    this.NotifyProjectChanged(nfcHeader);
                    return false;
                }

                return true;
            }
            return false;
        }
        #region Metodos reactivables por los parámetros del HEADER

        /// <summary>
        /// With no data given, the bytes come from the pending NFCReadMessage. If there is no such
        /// request it returns false; if it has no bytes, an error dialog is shown. A parse failure
        /// shows the loader's error and leaves nfcHeader null.
        /// </summary>
        private bool TryReadNFCHeader(out NFCHeader nfcHeader, byte[] data = null)
        {
            nfcHeader = null;

            if (data == null)
            {
                if (this.pendingRequest is NFCReadMessage readPendingRequest == false) return false;
                if (readPendingRequest.NFCData.Data.Length == 0)
                {
                    this.ShowError(ApplicaStrings.NoDataReceived);
                    return false;
                }
                data = readPendingRequest.NFCData.Data;
            }

            nfcHeader = new NFCHeader();
            if (!nfcHeader.TryLoad(data, out var error))
            {
                nfcHeader = null;
                ShowError(error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores the header parsed from the pending request as NfcHeader only on success, leaving
        /// any previous header in place otherwise.
        /// </summary>
        private bool ReadNFCHeader()
        {
            if (this.TryReadNFCHeader(out var nfcHeader))
            {
                this.NfcHeader = nfcHeader;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the pending read request's bytes and loads the data area into MemorySections. It
        /// uses the current NfcHeader's Size as the data start, so a header must already be known.
        /// It refreshes ExpectedCrc and fires the first-monitoring notification only when every
        /// check passes.
        /// </summary>
        private bool ReadNFCData()
        {
            if (this.pendingRequest is NFCReadMessage readPendingRequest == false)
                return false;

            if (!this.ValidateHeader(null, out var nfcHeader))
                return false;

            if (readPendingRequest.NFCData.Data.Length == 0)
            {
                this.ShowError(ApplicaStrings.NoDataReceived);
                return false;
            }
            // The buffer must hold header, data and CRC; with a 64-byte header and DataSize 100
            // that is at least 166 bytes.
            if (readPendingRequest.NFCData.Data.Length < NfcHeader.Size + this.DataSize + NFC_CRC_SIZE)
            {
                this.ShowError(ApplicaStrings.NotEnoughDataReceived);
                return false;
            }

            //Obtener el Crc recibido
            var data = readPendingRequest.NFCData.Data.Skip(NfcHeader.Size).Take(this.DataSize).ToArray();
            var crc = readPendingRequest.NFCData.Data.Skip(NfcHeader.Size + this.DataSize).Take((int)NFC_CRC_SIZE).ToArray();

            //Validar el Crc
            Crc16 crc16 = new Crc16();
            byte[] CalculatedCrc = crc16.ComputeChecksumBytes(data, 0);
            if (!Enumerable.SequenceEqual(crc, CalculatedCrc))
            {
                this.ShowError(ApplicaStrings.WrongDataCRC);
                return false;
            }

            // Sections are read from the data area alone, so their offsets are relative to the end
            // of the header.
            var byteSections = this.MemorySections.Where(section => (section.BitSize % 8) == 0);
            var bitSections = this.MemorySections.Where(section => (section.BitSize % 8) != 0);
            try
            {
                //procesas byte parameters
                foreach (var section in byteSections)
                {
                    section.Memory = data.Skip((int)section.BitOffset / 8).Take((int)section.BitSize / 8).ToArray();
                }
                //process bit parameters
                BitArray bits = new BitArray(data);
                foreach (var section in bitSections)
                {
                    // A bit section keeps one byte holding only its own bit in place: BitOffset 13
                    // set gives 0x20, clear gives 0. ComposeNfcDataMemory reads it back with the
                    // same mask.
                    section.Memory = new byte[] { (byte)(bits[(int)section.BitOffset] ? (0x1 << ((int)section.BitOffset % 8)) : 0) };
                }
            }
            catch (Exception)
            {
                ShowError(ApplicaStrings.ErrorParametersDataParsing);
                return false;
            }

            this.UpdateExpectedCrc();

            this.OnFirstMonitoringCompleted();
            return true;
        }

        private void NotifyNfcWriteCompleted()
        {
            this.CommunicationStatus.UpdateStatus(ApplicaStrings.NfcStatusMemWrite);
            this.NfcWriteCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void NotifyNfcWriteHeaderCompleted()
        {
            this.NfcWriteHeaderCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void NotifyNfcReadHeaderCompleted(NFCHeader nfcHeader)
        {
            this.NfcReadHeaderCompleted?.Invoke(this, new NFCHeaderEventArg(nfcHeader));
        }

        private void NotifyNfcReadDataCompleted(byte[] readedData)
        {
            this.CommunicationStatus.UpdateStatus(ApplicaStrings.NfcStatusMemRead);
            this.NfcReadDataCompleted?.Invoke(this, readedData);
        }

        private void NotifyProjectChanged(NFCHeader nfcHeader)
        {
            this.ProjectChanged?.Invoke(this, new NFCHeaderEventArg(nfcHeader));
        }

        private void NotifyBlockDetected(NFCHeader nfcHeader)
        {
            this.BlockDetected?.Invoke(this, new NFCHeaderEventArg(nfcHeader));
        }

        #endregion

        protected void ShowError(string errorMessage)
        {
            this.DialogService.ShowMessageAsync(new DialogMessageSettings(errorMessage), 2000);
        }

        /// <summary>
        /// Does nothing unless a subscription armed it; it disarms before invoking, so each arming
        /// fires once.
        /// </summary>
        protected void OnFirstMonitoringCompleted()
        {
            if (!this.FirstMonitoring) return;

            this.FirstMonitoring = false;
            this.firstMonitoringCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Forgets the header, all sections, the cached image and the pending request, so the next
        /// ReadRequest starts again from the header.
        /// </summary>
        public void Clear()
        {
            this.NfcHeader = null;
            this.MemorySections.Clear();
            this.writeSections.Clear();
            this.CachedData = null;
            this.ClearPendingRequest();
        }

        /// <summary>
        /// Ignores a section already present. Otherwise it inserts before the first section with a
        /// greater BitOffset, so equal offsets keep insertion order. With offsets 0, 16, 32, a new
        /// section at 16 lands at index 2.
        /// </summary>
        public void AddSection(NFCMemorySection memorySection)
        {
            if (this.MemorySections.Contains(memorySection)) return;

            int index = this.MemorySections.IndexOf(section => section.BitOffset > memorySection.BitOffset);
            if (index == -1)
                index = this.MemorySections.Count;

            this.MemorySections.Insert(index, memorySection);
        }

        public void RemoveSection(NFCMemorySection memorySection)
        {
            if (!this.MemorySections.Contains(memorySection)) return;
            this.MemorySections.Remove(memorySection);
        }

        /// <summary>
        /// Same sorted insert as AddSection. It raises WriteStatusChanged(true) only on the first
        /// section added while the status is off.
        /// </summary>
        public void AddWriteSection(NFCMemorySection memorySection)
        {
            if (this.writeSections.Contains(memorySection)) return;

            int index = this.writeSections.IndexOf(section => section?.BitOffset > memorySection.BitOffset);
            if (index == -1)
                index = this.writeSections.Count;

            this.writeSections.Insert(index, memorySection);

            if (!this.writingStatus)
            {
                this.writingStatus = true;
                this.WriteStatusChanged?.Invoke(this, this.writingStatus);
            }
        }

        /// <summary>
        /// Empties the write sections and, if the status was on, switches it off and raises
        /// WriteStatusChanged(false).
        /// </summary>
        public void ClearWriteSections()
        {
            this.writeSections.Clear();

            if (this.writingStatus)
            {
                if (this.writeSections != null || this.writeSections.Count == 0)
                {
                    this.writingStatus = false;
                    this.WriteStatusChanged?.Invoke(this, this.writingStatus);
                }
            }
        }

        /// <summary>
        /// Raises WriteStatusChanged(false) only when this removal leaves the list empty.
        /// </summary>
        public void RemoveWriteSection(NFCMemorySection memorySection)
        {
            if (!this.writeSections.Contains(memorySection)) return;

            this.writeSections.Remove(memorySection);

            if (this.writingStatus)
            {
                if (this.writeSections == null || this.writeSections.Count == 0)
                {
                    this.writingStatus = false;
                    this.WriteStatusChanged?.Invoke(this, this.writingStatus);
                }
            }
        }

        public void ClearPendingRequest()
        {
            this.pendingRequest = null;
        }

        /// <summary>
        /// A request counts as performed once ManageRequest has moved its Operation to the matching
        /// Performed value. An operation not listed here throws NotImplementedException.
        /// </summary>
        public bool PendingRequestAlreadyPerformed()
        {
            switch (this.pendingRequest.Operation)
            {
                case NFCOperation.ReadHeader:
                case NFCOperation.ReadParametersData:
                case NFCOperation.ReadHeaderAndCacheData:
                case NFCOperation.ReadCachedParametersData:
                case NFCOperation.Write:
                case NFCOperation.WriteHeader:
                case NFCOperation.Validate:
                    return false;
                case NFCOperation.ReadHeaderPerformed:
                case NFCOperation.ReadParametersDataPerformed:
                case NFCOperation.ReadHeaderAndCacheDataPerformed:
                case NFCOperation.ReadCachedParametersDataPerformed:
                case NFCOperation.WritePerformed:
                case NFCOperation.WriteHeaderPerformed:
                case NFCOperation.ValidatePerformed:
                    return true;
                default:
                    throw new NotImplementedException(this.pendingRequest.Operation.ToString());
            }
        }

        /// <summary>
        /// Returns without calling Stop when there is no source or request, when the action is
        /// disabled, or when the source is disconnected for anything but a cached read. Past that
        /// point, the finally block calls Stop for every outcome, early returns included.
        /// </summary>
        public async Task ManageRequest(LoadingOperation loadingOperation)
        {
            var notificationsUtility = IoC.Instance.Resolve<INotificationsUtility>();
            if (this.NFCSource == null
                || this.pendingRequest == null
                || (!this.NFCSource.IsConnected && this.pendingRequest.Operation != NFCOperation.ReadCachedParametersData)
                || !this.CanPerformAction)
                return;
            try
            {
                bool vibrate = false;
                switch (this.pendingRequest.Operation)
                {
                    case NFCOperation.ReadHeader: //Used for reading only the NFC Header, NO ISP supported
                        // Two reads are needed because the general header's version decides the
                        // full header size.
                        var readPendingRequest = this.pendingRequest as NFCReadMessage;
                        if (loadingOperation != null)
                            loadingOperation.Title = ApplicaStrings.Reading;

                        //Obtener la cabecera general
                        var (success, readedData, error) = await this.NFCSource.Read(0, GeneralNFCHeader.Size);
                        this.pendingRequest.Error = error;
                        if (!success) return;
                        var generalNFCHeader = new GeneralNFCHeader();
                        // The parse error goes straight into the request's Error, so the finally
                        // block stops with that message.
                        if (!generalNFCHeader.TryLoad(readedData, out this.pendingRequest.Error)) return;

                        //Obtener la cabecera completa
                        var size = generalNFCHeader.Version == 1 ? NFCHeader.SizeV1 : NFCHeader.SizeV2;

                        (success, readedData, error) = await this.NFCSource.Read(0, size,
                            progress => loadingOperation?.UpdateProgress(progress, size));
                        this.pendingRequest.Error = error;
                        readPendingRequest.NFCData.Data = readedData;

                        // The header is accepted and the request marked performed only when the
                        // read reported no error and the header parses.
                        if (string.IsNullOrEmpty(this.pendingRequest.Error) && this.ReadNFCHeader())
                        {
                            this.NotifyNfcReadHeaderCompleted(this.NfcHeader);
                            this.pendingRequest.Operation = NFCOperation.ReadHeaderPerformed;
                            vibrate = true;
                        }
                        break;

                    case NFCOperation.ReadParametersData: //Used on first reading, this monitoring
                        var readPendingRequest2 = this.pendingRequest as NFCReadMessage;
                        if (loadingOperation != null)
                            loadingOperation.Title = ApplicaStrings.Reading;


                        //Obtener los datos de todos los parámetros en memoria
                        (success, readedData, error) = await this.NFCSource.Read(0, (int)readPendingRequest2.DataLen,
                            (progress) => loadingOperation?.UpdateProgress(progress, (int)readPendingRequest2.DataLen));
                        // DataLen, set by ReadRequest, covers header, data and CRC, so one read
                        // from offset 0 gets all three.
                        this.pendingRequest.Error = error;
                        readPendingRequest2.NFCData.Data = readedData;

                        if (string.IsNullOrEmpty(this.pendingRequest.Error))
                        {
                            if (this.ReadNFCData())
                            {
                                if (this.pendingRequest.Operation == NFCOperation.ReadParametersData)
                                {
                                    this.pendingRequest.Operation = NFCOperation.ReadParametersDataPerformed;
                                }
                                this.NotifyNfcReadDataCompleted(readPendingRequest2.NFCData.Data);
                                vibrate = true;
                                notificationsUtility?.PerformPositiveBeep();
                            }
                            else
                            {
                                // Dropping the pending request means the finally block calls Stop
                                // without a message, even though listeners get null.
                                this.ClearPendingRequest();
                                this.NotifyNfcReadDataCompleted(null);
                            }
                        }
                        break;

                    case NFCOperation.ReadHeaderAndCacheData:
                        var readPendingRequest3 = this.pendingRequest as NFCReadMessage;
                        if (loadingOperation != null)
                            loadingOperation.Title = ApplicaStrings.Reading;

                        //Obtener todos los datos en memoria
                        (success, readedData, error) = await this.NFCSource.ReadAll(progress =>
                        {
                            loadingOperation?.UpdateProgress(progress, this.NFCSource.Size());
                            readPendingRequest3?.ActionProgress?.Invoke(progress, this.NFCSource.Size());
                        });
                        // The whole tag is read, with progress reported both to the loading dialog
                        // and to the caller's callback against NFCSource.Size().
                        this.pendingRequest.Error = error;
                        readPendingRequest3.NFCData.Data = readedData;

                        if (success)
                        {
                            if (this.ReadNFCHeader())
                            {
                                // The full image is kept for ReadCachedDataRequest, which decodes
                                // parameters later without another tag read.
                                this.CachedData = readPendingRequest3.NFCData.Data;
                                if (this.pendingRequest.Operation == NFCOperation.ReadHeaderAndCacheData)
                                {
                                    this.pendingRequest.Operation = NFCOperation.ReadHeaderAndCacheDataPerformed;
                                }
                                this.NotifyNfcReadHeaderCompleted(this.NfcHeader);
                                vibrate = true;
                                notificationsUtility?.PerformPositiveBeep();
                            }
                            else
                            {
                                // On a bad header everything is cleared, including the pending
                                // request, before listeners are told with null.
                                this.Clear();
                                this.NotifyNfcReadHeaderCompleted(null);
                            }
                        }
                        else
                        {
                            // A failed read resets the caller's progress to zero.
                            readPendingRequest3?.ActionProgress?.Invoke(0, this.NFCSource.Size());
                        }
                        break;

                    case NFCOperation.ReadCachedParametersData:
                        var readPendingRequest4 = this.pendingRequest as NFCReadMessage;
                        // Fails with a length error when no image has been cached yet; this
                        // operation needs no connected source.
                        this.pendingRequest.Error = this.CachedData == null || this.CachedData.Length == 0 ? ApplicaStrings.WrongLengthException : null;
                        if (string.IsNullOrEmpty(this.pendingRequest.Error))
                        {
                            // The cache is cut to DataLen so ReadNFCData sees the same bytes as a
                            // direct parameter read.
                            readPendingRequest4.NFCData.Data = this.CachedData.Slice(0, (int)readPendingRequest4.DataLen).ToArray();

                            if (this.ReadNFCData())
                            {
                                if (this.pendingRequest.Operation == NFCOperation.ReadCachedParametersData)
                                {
                                    this.pendingRequest.Operation = NFCOperation.ReadCachedParametersDataPerformed;
                                }
                                this.NotifyNfcReadDataCompleted(readPendingRequest4.NFCData.Data);
                            }
                            else
                            {
                                this.Clear();
                                this.NotifyNfcReadDataCompleted(null);
                            }
                        }
                        break;

                    case NFCOperation.Write:
                        // The CRC check must pass before any data is written; a mismatch ends here
                        // with NfcReadNeededBeforeWrite already raised.
                        if (await this.WriteMemoryDataWithCrcValidation(loadingOperation))
                        {
                            if (string.IsNullOrEmpty(this.pendingRequest.Error))
                            {
                                //Desactivar banderita de escritura en parámetros
                                foreach (var parameter in ((ParametersManager<Parameter>)((WorkspaceManagerViewModel)MobileWorkspace.Current).Workspace).Parameters)
                                {
                                    parameter.IsModified = false;
                                }

                                // Clearing the write sections after success raises
                                // WriteStatusChanged(false), and the next WriteRequest sends only
                                // sections changed after this point.
                                this.ClearWriteSections();

                                this.NotifyNfcWriteCompleted();
                                vibrate = true;
                                notificationsUtility?.PerformPositiveBeep();
                                if (this.pendingRequest.Operation == NFCOperation.Write)
                                {
                                    this.pendingRequest.Operation = NFCOperation.WritePerformed;
                                }
                            }
                        }
                        break;

                    case NFCOperation.WriteHeader:
                        // Header writes go straight to the tag, with no CRC check.
                        if (await this.WriteMemoryData(loadingOperation))
                        {
                            if (string.IsNullOrEmpty(this.pendingRequest.Error))
                            {
                                this.NotifyNfcWriteHeaderCompleted();
                                vibrate = true;
                                notificationsUtility?.PerformPositiveBeep();
                                if (this.pendingRequest.Operation == NFCOperation.WriteHeader)
                                {
                                    this.pendingRequest.Operation = NFCOperation.WriteHeaderPerformed;
                                }
                            }
                        }
                        break;
                }
                if (vibrate)
                {
                    notificationsUtility?.Vibrate(100);
                }
            }
            catch (Exception ex)
            {
                // The exception message is shown and stored on the request, so the finally block
                // passes it to Stop.
                this.ShowError(ex.Message);
                if (this.PendingRequest != null)
                    this.pendingRequest.Error = ex.Message;
            }
            finally
            {
                if (string.IsNullOrWhiteSpace(pendingRequest?.Error))
                    this.Stop();
                else
                    this.Stop(pendingRequest?.Error);
            }
        }

        /// <summary>
        /// Platform hooks, empty here. ManageRequest calls Stop with the request's error when there
        /// is one.
        /// </summary>
        public virtual void Enable() { }

        public virtual void Start(string message) { }

        public virtual void Stop(string message = null) { }

        /// <summary>
        /// If no header has been read yet, only the header is requested; once one is known, header,
        /// data and CRC are read in one go. Two calls are therefore needed to reach the parameters
        /// from a cleared state.
        /// </summary>
        public async Task ReadRequest()
        {
            var loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 100);
            await this.LoadingService.ExecuteOperationAsync(loadingOperation, async () =>
            {
                if (this.NfcHeader != null)
                    this.pendingRequest = new NFCReadMessage()
                    {
                        Operation = NFCOperation.ReadParametersData,
                        DataLen = (uint)(this.NfcHeader.Size + this.DataSize + NFC_CRC_SIZE)
                    };
                else
                    this.pendingRequest = new NFCReadMessage() { Operation = NFCOperation.ReadHeader };

                await this.ManageRequest(loadingOperation);
            });
        }

        /// <summary>
        /// Needs a header read earlier. It uses no loading dialog and decodes the cached image
        /// instead of reading the tag.
        /// </summary>
        public async Task ReadCachedDataRequest()
        {
            if (NfcHeader == null) return;
            this.pendingRequest = new NFCReadMessage()
            {
                Operation = NFCOperation.ReadCachedParametersData,
                DataLen = (uint)(this.NfcHeader.Size + this.DataSize + NFC_CRC_SIZE)
            };

            await this.ManageRequest(null);
        }

        /// <summary>
        /// The caller's onProgress receives progress and total size during the full read.
        /// Exceptions from ManageRequest are caught and dropped here.
        /// </summary>
        public async Task ReadHeaderAndCacheDataRequest(Action<double, double> onProgress = null)
        {
            var loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 100);
            await this.LoadingService.ExecuteOperationAsync(loadingOperation, async () =>
            {
                try
                {
                    this.pendingRequest = new NFCReadMessage() { Operation = NFCOperation.ReadHeaderAndCacheData, ActionProgress = onProgress };
                    await this.ManageRequest(loadingOperation);
                }
                catch (Exception ex)
                {
                } //Excepciones acumuladas en threads del gestor
            });
        }

        /// <summary>
        /// Needs a known header. The composed image is split into chunks whose offsets are shifted
        /// by the header size, because the data area follows the header on the tag.
        /// </summary>
        public async Task WriteRequest()
        {
            var loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 100);
            await this.LoadingService.ExecuteOperationAsync(loadingOperation, async () =>
            {
                if (this.NfcHeader == null) return;
                var data = this.ComposeNfcDataMemory();
                if (data == null) return;

                this.pendingRequest = new NFCWriteMessage()
                {
                    Operation = NFCOperation.Write,
                    DataLen = (uint)data.Length,
                    NFCDatas = this.GetDataToWrite(data, (uint)this.NfcHeader.Size)
                };

                await this.ManageRequest(loadingOperation);
            });
        }

        /// <summary>
        /// Rejects null. Any previous source is unsubscribed and disposed before the new one is
        /// taken, so only one source forwards SessionTerminated.
        /// </summary>
        public void SetNfcSource(INFCSource nfcSource)
        {
            if (nfcSource == null)
                throw new ArgumentNullException(nameof(nfcSource));

            if (this.NFCSource != null)
            {
                this.NFCSource.SessionTerminated -= this.OnSessionTerminated;
                this.NFCSource.Dispose();
            }

            this.nfcSource = nfcSource;
            this.NFCSource.SessionTerminated += this.OnSessionTerminated;
        }

        /// <summary>
        /// DataSize sets where the CRC sits and how much is decoded; serialNumber is the value each
        /// header is checked against.
        /// </summary>
        public void SetNfcDataModel(int size, ulong serialNumber)
        {
            this.DataSize = size;
            this.SerialNumber = serialNumber;
        }

        /// <summary>
        /// Re-raises the source's event with the source as sender.
        /// </summary>
        public void OnSessionTerminated(object sender, EventArgs args)
        {
            this.SessionTerminated?.Invoke(sender, args);
        }

        /// <summary>
        /// Disposes the current source along with this manager.
        /// </summary>
        protected override void OnDispose()
        {
            if (this.NFCSource != null)
                this.NFCSource.Dispose();

            base.OnDispose();
        }
    }
}
