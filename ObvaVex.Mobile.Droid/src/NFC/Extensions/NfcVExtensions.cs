using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Nfc;
using Android.Nfc.Tech;
using ObvaVex.Mobile.NFC.NXP;
using ObvaVex.Mobile.Resources;

namespace ObvaVex.Mobile.NFC.Extensions {
    public static class NfcVExtensions {
        
        public const int BLOCK_SIZE = 4;

        public const byte BLOCKS_ALIGNMENT = 0x20;
        public const int MAXIMUM_RETRY = 5;

        /// <summary>
        /// Gets the block number for accessing an NFC-V byte.
        /// </summary>
        /// <param name="byteOffset">Byte offset.</param>
        public static int GetBlockNumber(int byteOffset) {
            return byteOffset / BLOCK_SIZE;
        }

        /// <summary>
        /// Reads data from the NfcV tag specified.
        /// </summary>
        /// <param name="nfcv">The NFCV tag from which to read the data.</param>
        /// <param name="startBlock">The 4 byte start block for the read operation.</param>
        /// <param name="blocksCount">The number of 4 byte blocks to read.</param>
        public static async Task<byte[]> ReadEEPROM(this NfcV nfcv, int startBlock, int blocksCount, Action<int> onProgress = null) {
            int blocksToRead = blocksCount;
            int retry = 0;
            var data = new List<byte>();

            while (blocksToRead > 0 && retry < MAXIMUM_RETRY) {

                byte nBlocks;
                // Se sono all'inizio di un settore e devo leggere più di un settore, leggo un settore
                if (startBlock % BLOCKS_ALIGNMENT == 0 && blocksToRead > BLOCKS_ALIGNMENT) {
                    nBlocks = BLOCKS_ALIGNMENT - 1;
                } else if ((startBlock % BLOCKS_ALIGNMENT) + blocksToRead > BLOCKS_ALIGNMENT) {
                    // Se sono all'interno di un settore e non posso leggere dall'inizio alla fine
                    // leggo fino alla fine del settore
                    nBlocks = (byte)(BLOCKS_ALIGNMENT - (startBlock % BLOCKS_ALIGNMENT) - 1);
                } else {
                    nBlocks = (byte)(blocksToRead - 1);
                }

                // First byte: flags (requires inventory set) and second byte: command code (see ST25DV datasheet for reference)
                var startBlockBytes = System.BitConverter.GetBytes(startBlock);
                var fullCommand = new byte[] { 0x02, 0x33, startBlockBytes[0], startBlockBytes[1], nBlocks, 0x00 };
                var answer = new byte[] { };

                try {
                    answer = await nfcv.TransceiveAsync(fullCommand);
                } catch (System.Exception) { }

                if (answer.Length > 0 && answer[0] == 0) {
                    retry = 0;
                    // La risposta è lunga (nBlocks + 1) * 4 byte + 1 byte di flag
                    

                    startBlock += nBlocks + 1;
                    blocksToRead -= (nBlocks + 1);

                    data.AddRange(answer.Skip(1));

                    if (onProgress != null) {
                        onProgress.Invoke(data.Count);
                    }
                } else {
                    retry++;
                    await Task.Delay(100);
                }
            }

            if (retry == MAXIMUM_RETRY) {
                throw new System.Exception(MobileStrings.MaxRetryException);
            }

            return data.ToArray();
        }


        /// <summary>
        /// Writes data to the NfcV tag specified.
        /// </summary>
        /// <param name="nfcv">The NFCV tag to which to write the data.</param>
        /// <param name="startBlock">The 4 byte start block for the write operation.</param>
        /// <param name="data">The data to write, this length of this array must be a multiple of 4.</param>
        public static async Task WriteEEPROM(this NfcV nfcv, int startBlock, byte[] data, Action<int> onProgress = null) {
            int blocksToWrite = data.Length / BLOCK_SIZE;
            for (int i = startBlock; i < startBlock + blocksToWrite; i++) {
                var buffer = new byte[4];
                System.Array.Copy(data, (i - startBlock) * BLOCK_SIZE, buffer, 0, BLOCK_SIZE);
                await nfcv.WriteBlock(i, buffer);

                if (onProgress != null) {
                    onProgress.Invoke(((i - startBlock) + 1) * BLOCK_SIZE);
                }
            }
        }

        public static async Task WriteBlock(this NfcV nfcv, int blockAddress, byte[] data) {
            if (data.Length != 4) {
                throw new System.Exception(string.Format(MobileStrings.WrongLengthException, BLOCK_SIZE));
            }

            int retry = 0;

            while (retry < MAXIMUM_RETRY) {
                var bytes = System.BitConverter.GetBytes(blockAddress);
                // First byte: flags (requires inventory set) and second byte: command code (see ST25DV datasheet for reference)
                var fullCommand = new byte[] { 0x02, 0x31, bytes[0], bytes[1], data[0], data[1], data[2], data[3] };
                var answer = new byte[] { };

                try {
                    answer = await nfcv.TransceiveAsync(fullCommand);
                } catch (System.Exception) { }

                if (answer.Length > 0 && answer[0] == 0) {
                    break;
                }
                retry++;
                await Task.Delay(100);
            }

            if (retry == MAXIMUM_RETRY) {
                throw new System.Exception(MobileStrings.MaxRetryException);
            }
        }
    }
}
