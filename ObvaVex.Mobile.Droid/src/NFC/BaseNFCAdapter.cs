/*
 * Turns Android reader-mode tag discoveries into byte-level read and write operations.
 * OnTagDiscovered classifies the tag as MIFARE Ultralight (wrapped as NTAGI2C) or NFC-V, then
 * stores the tag, its technology and the wrapper, connects, and hands control to the subclass to
 * process queued requests. Read, ReadAll, Write and Size switch on Tech and call
 * technology-specific routines. These routines widen a byte range to whole 4-byte blocks, perform
 * block I/O, and trim the result back to the requested bytes. Failures come back as error strings
 * inside result tuples rather than as exceptions, and every operation depends on state left by the
 * last OnTagDiscovered.
 */
using System;
using System.Linq;
using Android.Nfc;
using Android.Nfc.Tech;
using ObvaVex.Mobile.NFC.Contracts;
using ObvaVex.Mobile.NFC.NXP;
using ObvaVex.Mobile.Resources;
using Java.Lang;
using Android.Runtime;
using System.Text;
using System.Threading.Tasks;
using Android.OS;
using ObvaVex.Mobile.NFC.Extensions;

namespace ObvaVex.Mobile.NFC {
    /// <summary>
    /// Subclasses supply ProcessNfcPendigRequests, which runs after each discovered tag has been
    /// wrapped and a connection attempted.
    /// </summary>
    public abstract class BaseNFCAdapter : Java.Lang.Object, INFCSource, NfcAdapter.IReaderCallback {
        #region Var
        /// <summary>
        /// Stores the basic tag.
        /// </summary>
        private ITagTechnology basicTag;

        /// <summary>
        /// Occurs when TAG is terminated.
        /// </summary>
        public event EventHandler<EventArgs> SessionTerminated;

        /// <summary>
        /// Processes the NFC pendig requests.
        /// </summary>
        protected abstract void ProcessNfcPendigRequests();

        #endregion

        #region Props

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <value>The tag.</value>
        public Tag Tag {
            get; private set;
        }

        public string TagId { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:ObvaVex.Mobile.NFC.BaseNFCAdapter"/> is connected.
        /// </summary>
        /// <value><c>true</c> if is connected; otherwise, <c>false</c>.</value>
        public bool IsConnected {
            get {
                try {
                    // Any exception raised by the wrapped tag while reporting its state is treated
                    // as not connected.
                    return (basicTag is not null && basicTag.IsConnected);
                } catch {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets the NFC technology of the current tag.
        /// </summary>
        /// <value>The NFC technology.</value>
        public SyteriaNFCTech Tech { get; private set; }

        #endregion

        public BaseNFCAdapter() {
        }

        /// <summary>
        /// Reads data from the tag.
        /// </summary>
        /// <returns>The read.</returns>
        /// <param name="offset">Offset.</param>
        /// <param name="count">Count.</param>
        public async Task<(bool success, byte[] readed, string error)> Read(int offset, int count, Action<int> progress) {
            // When Tech is Unknown, including before any tag has been seen, the result is the
            // TagError message.
            switch (Tech) {
                case SyteriaNFCTech.MifareUltralight:
                    return await ReadMifareUltralight(offset, count, progress);
                case SyteriaNFCTech.NfcV:
                    return await ReadNfcV(offset, count, progress);
                default:
                return (false, null, TagError());
            }
        }

        public async Task<(bool success, byte[] readed, string error)> ReadAll(Action<int> progress) {
            switch (Tech) {
                case SyteriaNFCTech.MifareUltralight:
                return await ReadAllMifareUltralight(progress);
                case SyteriaNFCTech.NfcV:
                return await ReadAllNfcV(progress);
                default:
                    return (false, null, TagError());
            }
        }

        public async Task<(bool success, string error)> Write(int offset, byte[] data, Action<int> progress) {
            switch (Tech) {
                case SyteriaNFCTech.MifareUltralight:
                return await WriteMifareUltralight(offset, data, progress);
                case SyteriaNFCTech.NfcV:
                return await WriteNfcV(offset, data, progress);
                default:
                    return (false, TagError());
            }
        }

        /// <summary>
        /// For MIFARE Ultralight, the numeric Product value is used as the byte size, the same
        /// bound the read routines use. NFC-V reports a fixed 1912, and unknown tags report -1.
        /// </summary>
        public int Size() {
            switch (Tech) {
                case SyteriaNFCTech.MifareUltralight:
                    var mut = basicTag as BaseNTAGI2C;
                    return (int)mut.Product;
                case SyteriaNFCTech.NfcV:
                    return 1912;
                default:
                    return -1;
            }
        }

        #region Error / Readers / Writers

        /// <summary>
        /// With no tag, a generic message is returned. Otherwise the message lists the tag's
        /// technology strings, one per line.
        /// </summary>
        private string TagError() {
            if (Tag == null) {
                return MobileStrings.NoNFCTag;
            }
            return string.Format(MobileStrings.NoNFCSupportTechsList,
                                    string.Join(System.Environment.NewLine, Tag.GetTechList()));
        }

        /// <summary>
        /// readAction must return exactly totBytes, the whole blocks covering the range. The
        /// leading bytesToSkip bytes are dropped and then bytesCount bytes are kept.
        /// </summary>
        private async Task<(bool success, byte[] readed, string error)> ReadNfc(int bytesCount, int totBytes, int bytesToSkip,
            Func<Task<byte[]>> readAction) {
            byte[] readed;
            try {
                readed = await readAction.Invoke();
            }  catch (System.Exception ex) {
                return (false, null, ex.Message);
            }

            // A null result or one of any other length yields ByteReadError, reporting the length
            // actually read (0 for null) and the expected length.
            if (readed != null && readed.Length == totBytes) {
                readed = readed.Skip(bytesToSkip).Take(bytesCount).ToArray();
                return (true, readed, null);
            } else {
                string err = string.Format(MobileStrings.ByteReadError, 
                    readed?.Length ?? 0, totBytes);
                return (false, null, err);
            }
        }

        private async Task<(bool success, byte[] readed, string error)> ReadAllNfcV(Action<int> progress) {
            // Take NfcV from tag
            var nfcv = basicTag as NfcV;
            if (nfcv == null) {
                return (false, null, MobileStrings.CannotGetNfcVFromTag);
            }

            // Check if the tag is connected
            if (!nfcv.IsConnected) {
                return (false, null, MobileStrings.NfcVTagNotConnectedError);
            }

            // Reads 1912 bytes from offset 0. Since the end block comes from offset plus count,
            // this requests blocks 0 through 478.
            return await ReadNfcV(0, 1912, progress);
        }

        private async Task<(bool success, byte[] readed, string error)> ReadNfcV(int byteOffset, int bytesCount, Action<int> progress) {
            // Take NfcV from tag
            var nfcV = basicTag as NfcV;
            if (nfcV == null) {
                return (false, null, MobileStrings.CannotGetNfcVFromTag);
            }

            // Check if the tag is connected
            if (!nfcV.IsConnected) {
                return (false, null, MobileStrings.NfcVTagNotConnectedError);
            }

            // Block numbers are byte offset divided by 4. The end block is taken from the
            // exclusive end offset, so offset 0 with count 8 reads blocks 0 through 2 (12 bytes)
            // and keeps 8.
            int startBlock =  NfcVExtensions.GetBlockNumber(byteOffset);
            int endBlock = NfcVExtensions.GetBlockNumber(byteOffset + bytesCount);

            int skip = 0;
            // skip is the position of the first requested byte inside its block. For example,
            // offset 6 with count 5 gives blocks 1 through 2 (bytes 4 to 11), skip 2, and keeps
            // bytes 6 to 10.
            if (byteOffset % 4 != 0) {
                skip = byteOffset % 4;
            }

            int totBytes = (endBlock - startBlock + 1) * 4;

            // The NFC-V reader takes a start block and a block count.
            return await ReadNfc(bytesCount, totBytes, skip,
                async () => await nfcV.ReadEEPROM(startBlock, endBlock - startBlock + 1, progress));
        }

        private async Task<(bool success, string error)> WriteNfcV(int byteOffset, byte[] data, Action<int> progress) {
            var nfcV = basicTag as NfcV;
            if (nfcV == null) {
                return (false, MobileStrings.CannotGetNfcVFromTag);
            }

            // Check if the tag is connected
            if (!nfcV.IsConnected) {
                return (false, MobileStrings.NfcVTagNotConnectedError);
            }

            try {
                // Adjust buffer to respect blocks boundaries
                if (byteOffset % 4 != 0) {
                    // Leading zeros move the data back to the start of its block, and trailing
                    // zeros fill out the last block. For example, offset 6 with 5 bytes becomes 2
                    // zeros plus the 5 bytes plus 1 zero. That 8-byte buffer is written to blocks
                    // 1 and 2, so the padded positions receive 0x00.
                    var prepend = new byte[byteOffset % 4];
                    prepend.Fill((byte)0x00);
                    data = prepend.Concat(data).ToArray();
                }

                if (data.Length % 4 != 0) {
                    var append = new byte[4 - data.Length % 4];
                    append.Fill((byte)0x00);
                    data = data.Concat(append).ToArray();
                }

                int startBlock = NfcVExtensions.GetBlockNumber(byteOffset);
                await nfcV.WriteEEPROM(startBlock, data, progress);

                return (true, null);
            } catch (System.Exception ex) {
                return (false, ex.Message);
            }
        }

        private async Task<(bool success, byte[] readed, string error)> ReadAllMifareUltralight(Action<int> progress) {
            // Take NXP NTAG from tag
            var ntag = basicTag as NTAGI2C;
            if (ntag == null) {
                return (false, null, MobileStrings.UnableToGetMifareUltralight);
            }

            // Check if the tag is connected
            if (!ntag.IsConnected) {
                return (false, null, MobileStrings.MifareUltralightNotConnectedError);
            }

            // The whole memory is read as Product-many bytes from offset 0.
            return await ReadMifareUltralight(0, (int)ntag.Product, progress);
        }

        private async Task<(bool success, byte[] readed, string error)> ReadMifareUltralight(int byteOffset, int bytesCount, Action<int> progress) {
            // Take NXP NTAG from tag
            var ntag = basicTag as NTAGI2C;
            if (ntag == null) {
                return (false, null, MobileStrings.UnableToGetMifareUltralight);
            }

            // Check if the tag is connected
            if (!ntag.IsConnected) {
                return (false, null, MobileStrings.MifareUltralightNotConnectedError);
            }

            // byteOffset + bytesCount
            if ((byteOffset + bytesCount) > (int)ntag.Product) {
                return (false, null,
                    string.Format(MobileStrings.RequestToReadNBytesFromPos,
                        bytesCount, byteOffset, (int)ntag.Product
                    ));
            }

            BaseNTAGI2C.GetBlocksAbsoluteAddress(byteOffset, bytesCount, out int startBlock, out int endBlock);

            int skip = 0;
            if (byteOffset % 4 != 0) {
                skip = byteOffset % 4;
            }

            // totBytes treats endBlock as inclusive, matching the page range passed to ReadEEPROM.
            int totBytes = (endBlock - startBlock + 1) * 4;

            return await ReadNfc(bytesCount, totBytes, skip,
                async () => await ntag.ReadEEPROM(startBlock, endBlock, progress));
        }

        private async Task<(bool success, string error)> WriteMifareUltralight(int byteOffset, byte[] data, Action<int> progress) {
            // Take NXP NTAG from tag
            var ntag = basicTag as NTAGI2C;
            if (ntag == null) {
                return (false, MobileStrings.UnableToGetMifareUltralight);
            }

            // Check if the tag is connected
            if (!ntag.IsConnected) {
                return (false, MobileStrings.MifareUltralightNotConnectedError);
            }

            try {
                // Adjust buffer to respect blocks boundaries
                if (byteOffset % 4 != 0) {
                    var prepend = new byte[byteOffset % 4];
                    prepend.Fill((byte)0x00);
                    data = prepend.Concat(data).ToArray();
                }

                if (data.Length % 4 != 0) {
                    var append = new byte[4 - data.Length % 4];
                    append.Fill((byte)0x00);
                    data = data.Concat(append).ToArray();
                }

                // The start page comes from the unpadded byte offset. The prepended zeros line the
                // data up with the start of that page.
                int startBlock = BaseNTAGI2C.GetPageAddress(byteOffset);
                await ntag.WriteEEPROM(startBlock, data, progress);

                return (true, null);
            } catch (System.Exception ex) {
                return (false, ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Connect to the tag.
        /// </summary>
        private string Connect() {
            // Returns an empty string on success, the exception message (or a formatted fallback)
            // on failure, and TagError when there is no wrapper. OnTagDiscovered ignores this
            // result.
            if (basicTag != null) {
                try {
                    basicTag.Connect();
                } catch (System.Exception ex) {
                    if (ex.Message != null) {
                        return ex.Message;
                    } else {
                        return string.Format(MobileStrings.CannotConnectToTagException, Tag.GetId());
                    }
                }

                return string.Empty;
            } else {
                return TagError();
            }
        }

        /// <summary>
        /// Releases all resources.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // Closing happens only on explicit disposal, and failures while closing are ignored
            // before the base class releases the Java peer.
            if (disposing) {
                try {
                    basicTag?.Close();
                } catch { }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each call replaces Tag and Tech. The order matters: build the wrapper, record the id,
        /// connect, and only then run pending requests.
        /// </summary>
        public async void OnTagDiscovered(Tag tag) {
            Tag = tag;

            string[] techs = tag.GetTechList();

            // MIFARE Ultralight is checked first, so a tag listing both technologies takes the
            // NTAG path. An unsupported NTAG product makes NTAGI2C.Get return null, after which
            // reads and writes report UnableToGetMifareUltralight.
            if (Array.Exists(techs, t => t.Equals(NFCTechs.MifareUltralight))) {
                Tech = SyteriaNFCTech.MifareUltralight;
                basicTag = await NTAGI2C.Get(tag);
            } else if (Array.Exists(techs, t => t.Equals(NFCTechs.NfcV))) {
                Tech = SyteriaNFCTech.NfcV;
                basicTag = NfcV.Get(tag);
            } else {
                Tech = SyteriaNFCTech.Unknown;
            }

            // The id becomes uppercase hex without separators. For example, bytes 04 A1 become
            // "04A1".
            TagId = BitConverter.ToString(tag.GetId()).Replace("-", "");

            Connect();

            // Pending requests run even when Connect failed; the operations then report the
            // connection error themselves.
            ProcessNfcPendigRequests();
        }
    }
}
