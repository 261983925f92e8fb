using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Targeting.DataLogs.Utils
{
    /// <summary>
    /// Plans the reads of a log's samples: the records added by index are grouped into runs of consecutive indexes,
    /// and each run becomes one <see cref="LogMemorySection"/> to read at once.
    /// </summary>
    public class LogMemoryManager
    {
        #region Properties

        /// <summary>The runs of consecutive records, in index order.</summary>
        public IEnumerable<LogMemorySection> Sections
        {
            get
            {
                uint? start = null;
                uint previous = 0;
                foreach (uint index in indexes)
                {
                    if (start != null && index != previous + 1)
                    {
                        yield return CreateSection(start.Value, previous);
                        start = null;
                    }
                    if (start == null)
                    {
                        start = index;
                    }
                    previous = index;
                }
                if (start != null)
                {
                    yield return CreateSection(start.Value, previous);
                }
            }
        }

        #endregion Properties

        #region Fields

        private readonly uint baseOffset;
        private readonly SortedSet<uint> indexes = new SortedSet<uint>();
        private readonly uint sampleLength;

        #endregion Fields

        #region Constructors

        /// <param name="baseOffset">Where the sample of index 0 lies in the log area.</param>
        /// <param name="sampleLength">The size of one sample in bytes.</param>
        public LogMemoryManager(uint baseOffset, uint sampleLength)
        {
            this.baseOffset = baseOffset;
            this.sampleLength = sampleLength;
        }

        #endregion Constructors

        #region Methods

        /// <summary>Adds the record of <paramref name="index"/> to the ones to read; an index added twice counts once.</summary>
        public void AddRecord(uint index)
        {
            indexes.Add(index);
        }

        private LogMemorySection CreateSection(uint first, uint last)
        {
            uint count = last - first + 1;
            return new LogMemorySection(first, count, baseOffset + first * sampleLength, count * sampleLength);
        }

        #endregion Methods
    }

    /// <summary>
    /// <see cref="RecordsCount"/> consecutive samples from <see cref="StartRecordIndex"/>: <see cref="Size"/> bytes at
    /// <see cref="Offset"/> of the log area.
    /// </summary>
    public class LogMemorySection
    {
        public uint StartRecordIndex { get; }

        public uint RecordsCount { get; }

        public uint Offset { get; }

        public uint Size { get; }

        public LogMemorySection(uint startRecordIndex, uint recordsCount, uint offset, uint size)
        {
            StartRecordIndex = startRecordIndex;
            RecordsCount = recordsCount;
            Offset = offset;
            Size = size;
        }
    }
}
