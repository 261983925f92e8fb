/*
 * Models NXP NTAG I2C tags: it identifies the product from its version bytes and reads and writes
 * EEPROM pages through an abstract Transceive that a platform subclass implements. Callers pass
 * page numbers in which user memory starts at page 4. FixPageAddress turns such a number into a
 * 16-bit address whose high byte is the sector and low byte the page, skipping the gap after page
 * 225 of sector 0. ReadEEPROM and WriteEEPROM walk that range and call SectorSelect before each
 * transfer; it sends a command only when the cached CurrentSector differs. Both methods end in
 * sector 0. Only NTAG_I2C_2k_Plus gets past FixPageAddress.
 */
using ObvaVex.Mobile.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ObvaVex.Mobile.NFC.NXP
{
    /// <summary>
    /// Defines types of NTAG Registers.
    /// </summary>
    public enum NTAGI2CRegister : byte
    {
        Session = 0xF8,
        Session_PLUS = 0xEC,
        Configuration = 0xE8,
        SRAM_Begin = 0xF0,
        Capability_Container = 0x03,
        User_Memory_Begin = 0x04,
        UID = 0x0,
        AUTH0 = 0xE3,
        ACCESS = 0xE4,
        PWD = 0xE5,
        PACK = 0xE6,
        PT_I2C = 0xE7
    }

    /// <summary>
    /// Defines number of Bytes in a TAG.
    /// </summary>
    public enum NTAGProduct
    {
        /// <summary>
        /// Values are byte counts that WriteEEPROM uses as the memory limit; several members share
        /// a value, for example NTAG_I2C_1k and NTAG_I2C_1k_T are both 888, so they compare equal
        /// and cannot be told apart once cast.
        /// </summary>
        NTAG_I2C_1k = 888,
        NTAG_I2C_2k = 1904,
        NTAG_I2C_1k_T = 888,
        NTAG_I2C_2k_T = 1904,
        NTAG_I2C_1k_V = 888,
        NTAG_I2C_2k_V = 1904,
        NTAG_I2C_1k_Plus = 888,
        NTAG_I2C_2k_Plus = 1912,
        Unknown = 0,
        MTAG_I2C_1k = 720,
        MTAG_I2C_2k = 1440
    }

    // From the developer guide page 13
    /// <summary>
    /// Defines the product version.
    /// </summary>
    public class NTAGVersion
    {
        /// <summary>
        /// Reference versions that Product compares against; the constructor below reads each array
        /// and skips its first byte.
        /// </summary>
        public static readonly NTAGVersion NTAG_I2C_1k =
            new NTAGVersion(new byte[] { 0x00, 0x04, 0x04, 0x05, 0x01, 0x01, 0x13, 0x03 });

        public static readonly NTAGVersion NTAG_I2C_1k_T =
            new NTAGVersion(new byte[] { 0x00, 0x04, 0x04, 0x05, 0x02, 0x01, 0x13, 0x03 });
        public static readonly NTAGVersion NTAG_I2C_1k_V =
            new NTAGVersion(new byte[] { 0x00, 0x04, 0x04, 0x05, 0x02, 0x00, 0x13, 0x03 });

        public static readonly NTAGVersion NTAG_I2C_2k =
            new NTAGVersion(new byte[] { 0x00, 0x04, 0x04, 0x05, 0x01, 0x01, 0x15, 0x03 });
        public static readonly NTAGVersion NTAG_I2C_2k_T =
            new NTAGVersion(new byte[] { 0x00, 0x04, 0x04, 0x05, 0x02, 0x01, 0x15, 0x03 });
        public static readonly NTAGVersion NTAG_I2C_2k_V =
            new NTAGVersion(new byte[] { 0x00, 0x04, 0x04, 0x05, 0x02, 0x00, 0x15, 0x03 });

        public static readonly NTAGVersion NTAG_I2C_1k_Plus =
            new NTAGVersion(new byte[] { 0x00, 0x04, 0x04, 0x05, 0x02, 0x02, 0x13, 0x03 });
        public static readonly NTAGVersion NTAG_I2C_2k_Plus =
            new NTAGVersion(new byte[] { 0x00, 0x04, 0x04, 0x05, 0x02, 0x02, 0x15, 0x03 });

        public static readonly NTAGVersion MTAG_I2C_1k =
            new NTAGVersion(new byte[] { 0x00, 0x04, 0x05, 0x07, 0x02, 0x02, 0x13, 0x03 });

        public static readonly NTAGVersion MTAG_I2C_2k =
            new NTAGVersion(new byte[] { 0x00, 0x04, 0x05, 0x07, 0x02, 0x02, 0x15, 0x03 });

        /// <summary>
        /// TNPI_6230 and TNPI_3230 are not checked in Product, so a matching tag reports Unknown.
        /// </summary>
        public static readonly NTAGVersion TNPI_6230 =
            new NTAGVersion(new byte[] { 0x00, 0x04, 0x05, 0x05, 0x01, 0x01, 0x15, 0x03 });

        public static readonly NTAGVersion TNPI_3230 =
            new NTAGVersion(new byte[] { 0x00, 0x04, 0x05, 0x05, 0x01, 0x01, 0x13, 0x03 });

        // 0x00 -> FIXED HEADER
        // 0x04 -> VENDOR ID (FIXED)
        // 0x04 / 0x05 -> PRODUCT TYPE NTAG_I2C / MTAG_I2C
        public byte VendorID { get; private set; }
        public byte ProductType { get; private set; }
        public byte ProductSubtype { get; private set; }
        public byte MajorProductVersion { get; private set; }
        public byte MinorProductVersion { get; private set; }
        public byte StorageSize { get; private set; }
        public byte ProtocolType { get; private set; }

        /// <summary>
        /// Gets the product version information.
        /// </summary>
        public NTAGProduct Product
        {
            get
            {
                // The checks run in order and the first equal version wins; the T, V and 1k Plus
                // variants all report their base NTAG_I2C_1k or NTAG_I2C_2k product, and only the
                // 2k Plus keeps its own value, which is the one FixPageAddress accepts.
                if (Equals(NTAG_I2C_1k))
                    return NTAGProduct.NTAG_I2C_1k;

                if (Equals(NTAG_I2C_2k))
                    return NTAGProduct.NTAG_I2C_2k;

                if (Equals(NTAG_I2C_1k_T))
                    return NTAGProduct.NTAG_I2C_1k;

                if (Equals(NTAG_I2C_2k_T))
                    return NTAGProduct.NTAG_I2C_2k;

                if (Equals(NTAG_I2C_1k_V))
                    return NTAGProduct.NTAG_I2C_1k;

                if (Equals(NTAG_I2C_2k_V))
                    return NTAGProduct.NTAG_I2C_2k;

                if (Equals(NTAG_I2C_1k_Plus))
                    return NTAGProduct.NTAG_I2C_1k;

                if (Equals(NTAG_I2C_2k_Plus))
                    return NTAGProduct.NTAG_I2C_2k_Plus;


                if (Equals(MTAG_I2C_1k))
                    return NTAGProduct.MTAG_I2C_1k;

                if (Equals(MTAG_I2C_2k))
                    return NTAGProduct.MTAG_I2C_2k;


                return NTAGProduct.Unknown;
            }
        }

        /// <summary>
        /// Data needs at least eight bytes, otherwise indexing throws IndexOutOfRangeException;
        /// byte 0 is not stored.
        /// </summary>
        public NTAGVersion(byte[] Data)
        {
            VendorID = Data[1];                // Vendor ID
            ProductType = Data[2];             // Product Type NTAG_I2C
            ProductSubtype = Data[3];          // Product Subtype
            MajorProductVersion = Data[4];     // Major Product Version
            MinorProductVersion = Data[5];     // Minor Product Version
            StorageSize = Data[6];             // Storage Size
            ProtocolType = Data[7];            // Protocol Type
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object other)
        {
            if (this == other) return true;

            if (other.GetType() != GetType()) return false;

            NTAGVersion otherBase = (NTAGVersion)other;

            // Compares six stored fields and leaves ProtocolType out, so two versions that differ
            // only in their last byte are equal.
            return otherBase.VendorID == VendorID &&
                    otherBase.ProductType == ProductType &&
                    otherBase.ProductSubtype == ProductSubtype &&
                    otherBase.MajorProductVersion == MajorProductVersion &&
                    otherBase.MinorProductVersion == MinorProductVersion &&
                    otherBase.StorageSize == StorageSize;
        }

        public override int GetHashCode()
            => base.GetHashCode();
    }

    //https://www.nxp.com/docs/en/data-sheet/NT3H1101_1201.pdf
    /// <summary>
    /// Implements Operations in EEPROM of NTAG I2C Devices.
    /// </summary>
    public abstract class BaseNTAGI2C
    {
        public const int DEFAULT_COMMAND_TIMEOUT = 20;
        /// <summary>
        /// Bytes per page; every address calculation in this class converts bytes to 4-byte pages.
        /// </summary>
        public const int BLOCK_SIZE = 0x04;

        public const int S0_USER_MEMORY_START = 4;
        /// <summary>
        /// Last page of sector 0 treated as user memory; FixPageAddress shifts higher addresses
        /// into sector 1.
        /// </summary>
        public const int S0_USER_MEMORY_END = 225;

        /// <summary>
        /// Attempt limit for Write and FastRead.
        /// </summary>
        public const int MAXIMUM_RETRY = 5;

        public abstract int Timeout { get; set; }
        public abstract int MaxTransceiveLength { get; }
        public abstract Task<byte[]> Transceive(byte[] data);

        /// <summary>
        /// Cached sector from the last SectorSelect, so repeated selects of the same sector send
        /// nothing; it starts at 0, so on a fresh instance a select of sector 0 is skipped.
        /// </summary>
        protected byte CurrentSector { get; set; }
        protected int SectorSelectTimeout { get; set; }

        /// <summary>
        /// Gets the answer of the last command executed.
        /// </summary>
        /// <value>
        /// The answer.
        /// </value>
        public byte[] Answer { get; protected set; }

        /// <summary>
        /// Gets the last command executed.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public byte[] Command { get; protected set; }

        /// <summary>
        /// Gets the NTAG product information.
        /// </summary>
        /// <value>
        /// The NTAG product information.
        /// </value>
        public NTAGProduct Product { get; protected set; }

        /// <summary>
        /// Gets the SRAM Sector.
        /// </summary>
        public byte SRAMSector { get; protected set; }

        /// <summary>
        /// Integer division drops the position within a page, so byte offsets 8 to 11 all map to
        /// page 6.
        /// </summary>
        public static int GetPageAddress(int byteOffset)
        {
            //https://www.nxp.com/docs/en/data-sheet/NT3H1101_1201.pdf
            // [..]
            // To access the user memory of each sector, add 4 because the first 4 bytes (3 bytes of the Capability Container (CC)
            // and 1 byte of the Lock Block) of sector 0 are not available for I2C applications (see NFC data sheet).
            // [..]
            return S0_USER_MEMORY_START + (byteOffset / BLOCK_SIZE);

            // Eg. byteOffset 8 (so, page 6) => 4(S)+8(BO)/4 = 4+2 = 6
        }

        /// <summary>
        /// Widens the byte range to whole pages: byteOffset 6 and bytesCount 5 give startBlock
        /// 4+1=5, then count 5+2=7, rounded up to 8, and endBlock 5+2-1=6, covering bytes 6 to 10.
        /// An aligned offset with bytesCount 0 gives an endBlock one below startBlock.
        /// </summary>
        public static void GetBlocksAbsoluteAddress(int byteOffset, int bytesCount, out int startBlock, out int endBlock)
        {
            startBlock = S0_USER_MEMORY_START + (byteOffset / BLOCK_SIZE);

            if ((byteOffset % BLOCK_SIZE) != 0)
            {
                bytesCount += (byteOffset % BLOCK_SIZE);
            }

            if (bytesCount % BLOCK_SIZE != 0)
            {
                bytesCount += BLOCK_SIZE - (bytesCount % BLOCK_SIZE);
            }

            endBlock = startBlock + ((bytesCount / BLOCK_SIZE) - 1);
        }

        protected BaseNTAGI2C()
        {
            SectorSelectTimeout = DEFAULT_COMMAND_TIMEOUT;
            CurrentSector = 0;
        }

            /// <summary>
            /// Implements the Sector Select Operation.
            /// </summary>
            /// <param name="sector">The sector.</param>
            public async Task SectorSelect(byte sector)
        {
            // Skips the exchange when the cached sector already matches; if the first transceive
            // throws, the exception propagates and the cache stays unchanged.
            if (CurrentSector == sector) return;

            // Sector select takes two exchanges: this first packet, then the sector number padded
            // to four bytes.
            Command = new byte[] { 0xC2, 0xFF };
            await Transceive(Command);

            Command = new byte[] { sector, 0x00, 0x00, 0x00 };
            // The second packet runs with SectorSelectTimeout, and the default timeout is restored
            // afterwards whatever that packet's outcome.
            Timeout = SectorSelectTimeout;

            // from the NT3H2111_2211 we cannot rely on the result of the operation.
            try
            {
                await Transceive(Command);
            }
            catch (Exception)
            {
                //ignored
            }
            Timeout = DEFAULT_COMMAND_TIMEOUT;

            // The cache is updated even when the second packet failed, because its exception was
            // swallowed.
            CurrentSector = sector;
        }

        /// <summary>
        /// Writes the specified data to the EEPROM.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="blockNr">The block number (has to be start at 0).</param>
        async Task Write(byte[] data, byte blockNr)
        {
            // Answer is reset to empty so the loop below runs at least once; the command is the
            // opcode, the page number and exactly four data bytes, so data must hold at least
            // four.
            Answer = new byte[0];
            Command = new byte[6];
            Command[0] = 0xA2;
            Command[1] = blockNr;
            Command[2] = data[0];
            Command[3] = data[1];
            Command[4] = data[2];
            Command[5] = data[3];

            // Retries up to MAXIMUM_RETRY times, 100 ms apart, on an empty answer or an exception;
            // when every attempt fails the method throws an IOException.
            var retry = 0;
            while ((Answer is null || Answer.Length == 0) && retry < MAXIMUM_RETRY)
            {
                try
                {
                    Answer = await Transceive(Command);
                    if (Answer is null || Answer.Length == 0)
                    {
                        retry++;
                        await Task.Delay(100);
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine(e.ToString());
                    retry++;
                    await Task.Delay(100);
                }
            }
            if (Answer is null || Answer.Length == 0)
                throw new IOException(MobileStrings.PageFaultException);
        }

        async Task<byte[]> FastRead(byte startAddress, byte endAddress)
        {
            Command = new byte[] { 0x3A, startAddress, endAddress };

            // A longer timeout for the multi-page answer, set back to the default after the retry
            // loop.
            Timeout = 500;
            var retry = 0;
            Answer = new byte[0];
            // Up to five attempts, 100 ms apart; when every attempt fails the method throws an
            // IOException.
            while ((Answer.Length == 0) && retry < MAXIMUM_RETRY)
            {
                try
                {
                    Answer = await Transceive(Command) ?? new byte[0];
                    if (Answer is null || Answer.Length == 0)
                    {
                        retry++;
                        await Task.Delay(100);
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine(e.ToString());
                    retry++;
                    await Task.Delay(100);
                }
            }
            Timeout = DEFAULT_COMMAND_TIMEOUT;
            if (Answer.Length == 0)
                throw new IOException(MobileStrings.PageFaultException);

            return Answer;
        }

        /// <summary>
        /// Writes the specified data in the TAG.
        /// </summary>
        /// <param name="startPageAddr">The offset to write the data, starting at page address 00h.</param>
        /// <param name="data">The data.</param>
        /// <param name="onProgress">Callback Method to return the number of bytes written.</param>
        /// <returns>Task.</returns>
        /// <exception cref="FormatException">SectorNotSupportedException.</exception>
        /// <exception cref="IOException">
        /// DataTooLongException
        /// or
        /// PageFaultException
        /// </exception>
        public async Task WriteEEPROM(int startPageAddr, byte[] data, Action<int> onProgress = null)
        {
            // FixPageAddress shifts both ends and throws unless Product is NTAG_I2C_2k_Plus. The
            // end page counts only whole pages because data.Length / 4 truncates: 10 bytes at page
            // 4 give end page 5.
            var startAbs = FixPageAddress(startPageAddr, true);
            var endAbs = FixPageAddress(startPageAddr + (data.Length / BLOCK_SIZE) - 1, true);

            // A high byte above 0x100 means sector 2 or higher, which is rejected.
            if ((startAbs & 0xFF00) > 0x100 || (endAbs & 0xFF00) > 0x100)
                throw new FormatException(MobileStrings.SectorNotSupportedException);

            if (data.Length > (int)Product)
                throw new IOException(MobileStrings.DataTooLongException);

            // Checks that the written span, counted in bytes from page 4, fits the product size:
            // page 4 with 1912 bytes gives 0 + 1912, exactly the NTAG_I2C_2k_Plus limit, which is
            // allowed.
            if (((startPageAddr - S0_USER_MEMORY_START) * BLOCK_SIZE + data.Length) > (int)Product)
                throw new IOException(MobileStrings.PageFaultException);

            var currentPage = startAbs;
            for (var index = 0; index < data.Length;)
            {
                var pieceData = data.Slice(index, BLOCK_SIZE);

                // Splits the 16-bit page address into the sector for SectorSelect and the page
                // byte for the write command.
                var sector = (byte)((currentPage & 0xFF00) >> 8);
                var page = (byte)(currentPage & 0xFF);
                await SectorSelect(sector);
                await Write(pieceData, page);

                onProgress?.Invoke(index + BLOCK_SIZE); //send current overwrite position.

                // Advancing from page 225 gives 226, which FixPageAddress moves to 256 (0x100),
                // that is sector 1 page 0; addresses already in sector 1 pass through unchanged.
                currentPage = FixPageAddress(currentPage + 1, false);

                index += BLOCK_SIZE;
            }
            // Returns to sector 0 after every write, so the next operation starts from sector 0.
            await SectorSelect(0x00);
        }

        /// <summary>
        /// Reads data from the TAG.
        /// </summary>
        /// <param name="absStart">The absolute address to start reading.</param>
        /// <param name="absEnd">The absolute address to stop reading.</param>
        /// <param name="onProgress">Callback Method to return the number of bytes read.</param>
        /// <returns>The data read with the specified address.</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public async Task<byte[]> ReadEEPROM(int absStart, int absEnd, Action<int> onProgress = null)
        {
            var maxTransceiveLength = MaxTransceiveLength;
            // Pages per FastRead, taken from the transceive limit minus 2: a limit of 253 gives
            // 251 / 4 = 62 pages.
            var maxFastRead = (maxTransceiveLength - 2) / BLOCK_SIZE;

            var startAbs = FixPageAddress(absStart, true);
            var endPage = FixPageAddress(absEnd, true);

            var startOffset = startAbs;

            var data = new List<byte>();

            while (startOffset <= endPage)
            {
                // Each chunk ends at most maxFastRead pages later and never past endPage.
                var endOffset = FixPageAddress(startOffset + maxFastRead - 1, false);

                if (endOffset > endPage)
                    endOffset = endPage;

                // A chunk that crosses from sector 0 into sector 1 is cut at page 225: start 200
                // with 62 pages gives 261 (0x105), whose high byte differs, so this pass reads 200
                // to 225 and the next one starts at FixPageAddress(226) = 256.
                if ((startOffset & 0xFF00) != (endOffset & 0xFF00))
                {
                    if (Product != NTAGProduct.NTAG_I2C_2k_Plus)
                    {
                        throw new NotSupportedException($"{Product} TAG type is not supported.");
                    }
                    endOffset = S0_USER_MEMORY_END;

                    // Fast Read ignore the 2 bytes header for the address in Sector 0 in NT3H2111. Therefore fast Read would not pass last page of Sector 0
                    // the adress has to be splitted in 2 parts:
                    // read until page FF, then select sector 1 and read from sector 1 page 0.
                    // however, if the tag is not NT3H2111, will throw an exception. (at this point will be only NTAG2111 that reach this state)
                }

                await SectorSelect((byte)((startOffset & 0xFF00) >> 8));

                // FastRead takes only page bytes, so the sector must already have been selected on
                // the line above.
                var chunk = await FastRead((byte)(startOffset & 0xFF), (byte)(endOffset & 0xFF));
                data.AddRange(chunk);

                // Reports the cumulative number of bytes read so far.
                onProgress?.Invoke(data.Count);
                startOffset = FixPageAddress(endOffset + 1, false);
            }
            await SectorSelect(0x00);

            return data.ToArray();
        }

        int FixPageAddress(int pageAddress, bool isAbsoluteAddress)
        {
            // Every address conversion passes this guard, so ReadEEPROM and WriteEEPROM work only
            // for NTAG_I2C_2k_Plus.
            if (Product != NTAGProduct.NTAG_I2C_2k_Plus)
            {
                throw new NotSupportedException($"{Product} TAG type is not supported.");
            }

            // Absolute addresses, and relative ones still in sector 0, above page 225 move up by
            // 0x1E (30): 226 becomes 256, sector 1 page 0. Relative sector 1 addresses such as
            // 0x105 come back unchanged.
            if (isAbsoluteAddress || (pageAddress & 0xFF00) == 0)
            {
                if (pageAddress > S0_USER_MEMORY_END)
                {
                    return pageAddress + 0x1E; // The Session Registers                   
                }
            }
            return pageAddress;
        }
    }
}
