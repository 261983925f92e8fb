/*
 * Emulates an NFC tag with a file on disk so reads and writes can be exercised without hardware.
 * The file's bytes are the tag memory: Read seeks and returns a slice, ReadAll returns everything,
 * Size reports the file length and IsConnected is simply whether the file exists. Write first
 * reads the whole file, patches the new bytes into that copy and writes the copy back. Each
 * operation opens and closes its own stream. A failed read or write raises SessionTerminated and
 * returns success false with the exception message instead of throwing.
 */
using ObvaVex.Components.Entities;
using ObvaVex.Mobile.NFC.Contracts;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ObvaVex.Mobile.NFC
{
    /// <summary>
    /// Creates a file source for NFC testing purpose.
    /// </summary>
    /// <remarks>
    /// The source must exist before reading operation executions.
    /// If the source does not exist and a writing operation is executed, the source will be created and initialize with the number of bytes of the written matrix.
    /// Grown files are not supported.
    /// </remarks>
    /// <seealso cref="DisposableEntity" />
    /// <seealso cref="INFCSource" />
    public class NFCFileSource : DisposableEntity, INFCSource
    {
        /// <summary>
        /// Path of the backing file, fixed at construction and used by every operation.
        /// </summary>
        readonly string sourcePath;

        /// <summary>
        /// Occurs when [session terminated].
        /// </summary>
        public event EventHandler<EventArgs> SessionTerminated;

        /// <summary>
        /// Gets a value whether the source is connected.
        /// </summary>
        /// <value>
        /// true if connected; false, otherwise.
        /// </value>
        public bool IsConnected => File.Exists(sourcePath);

        /// <summary>
        /// Gets the tag identifier.
        /// </summary>
        /// <value>
        /// The tag identifier.
        /// </value>
        public string TagId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NFCFileSource"/> class.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        public NFCFileSource(string sourcePath)
        {
            // Null and empty paths are both rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(sourcePath))
            {
                throw new ArgumentNullException(nameof(sourcePath));
            }

            this.sourcePath = sourcePath;
            // Each instance gets a new GUID, so two sources over the same file still report
            // different tag ids.
            TagId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Reads a specific part of the tag.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <param name="progress">The progress.</param>
        /// <returns>Operation Result.</returns>
        public async Task<(bool success, byte[] data, string message)> Read(int offset, int count, Action<int> progress)
        {
            try
            {
                using (BinaryReader br = new BinaryReader(new StreamReader(sourcePath).BaseStream))
                {
                    // ReadBytes returns fewer bytes than count when the file ends first, for
                    // example offset 8 and count 4 on a 10-byte file yields 2 bytes, and it
                    // returns an empty array when offset is past the end; a negative count throws
                    // and lands in the catch.
                    br.BaseStream.Seek(offset, SeekOrigin.Begin);
                    var data = br.ReadBytes(count);
                    // The file access is synchronous; awaiting a completed task only satisfies the
                    // async signature and returns immediately.
                    await Task.CompletedTask;

                    return (true, data, null);
                }
            }
            catch (Exception ex)
            {
                SessionTerminated?.Invoke(this, EventArgs.Empty);
                return (false, null, ex.Message);
            }
        }

        /// <summary>
        /// Reads all information of the tag.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <returns>Operation Result.</returns>
        public async Task<(bool success, byte[] data, string message)> ReadAll(Action<int> progress)
        {
            try
            {
                using (BinaryReader br = new BinaryReader(new StreamReader(sourcePath).BaseStream))
                {
                    // Position is 0 on a freshly opened stream, so this is the whole file length.
                    var maxSize = br.BaseStream.Length - br.BaseStream.Position;
                    var data = br.ReadBytes((int)maxSize);
                    await Task.CompletedTask;

                    return (true, data, null);
                }
            }
            catch (Exception ex)
            {
                SessionTerminated?.Invoke(this, EventArgs.Empty);
                return (false, null, ex.Message);
            }
        }

        /// <summary>
        /// Writes the information in the tag.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="data">The data.</param>
        /// <param name="progress">The progress.</param>
        /// <returns>Operation Result.</returns>
        public async Task<(bool success, string message)> Write(int offset, byte[] data, Action<int> progress)
        {
            try
            {
                // The current contents are read first so the new bytes can be patched into them.
                // A missing file is not read and leaves null data; the branch below then treats
                // the tag as empty.
                byte[] tagData = null;
                if (File.Exists(sourcePath))
                    (_, tagData, _) = await ReadAll(progress: progress);

                using (BinaryWriter bw = new BinaryWriter(new FileStream(sourcePath, FileMode.OpenOrCreate, FileAccess.Write)))
                {
                    //i the source does not exist, but it called the overwritting process, let's create a file with the time of the
                    //matrix
                    if (tagData is null || tagData.Length < data.Length)
                    {
                        // When data is longer than the file, the whole file is replaced by data
                        // and offset is not used; for example, a 4-byte file written with 8 bytes
                        // at offset 2 becomes exactly those 8 bytes.
                        tagData = data;
                    }
                    else
                    {
                        //an easier Operation Result in case the position is overriding the final size of the tagData
                        if (tagData.Length < offset + data.Length)
                        {
                            // Clips data so the file never grows: a 10-byte file written with 4
                            // bytes at offset 8 keeps only the first 2 bytes, placed at positions
                            // 8 and 9.
                            data = data.Take(tagData.Length - offset).ToArray();
                        }

                        data.CopyTo(tagData, offset);
                    }

                    //just overwrites the original value.
                    //We cannot create a growing file in the struct with the data that we have.
                    bw.Write(tagData);
                }

                return (true, null);
            }
            catch (Exception ex)
            {
                SessionTerminated?.Invoke(this, EventArgs.Empty);
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Returns the size of the memory of the tag.
        /// </summary>
        /// <returns>The size, -1 if tag cannot be detected.</returns>
        public int Size()
        {
            try
            {
                using (BinaryReader br = new BinaryReader(new StreamReader(sourcePath).BaseStream))
                    return (int)br.BaseStream.Length;
            }
            catch
            {
                // Any failure, such as a missing file, is reported as -1 rather than thrown.
                return -1;
            }
        }
    }
}
