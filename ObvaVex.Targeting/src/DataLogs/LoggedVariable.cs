using System;
using System.Collections.Generic;
using System.Text;

namespace ObvaVex.Targeting.DataLogs
{
    /// <summary>
    /// A variable recorded by a data log: where it sits inside each sample (a bit offset, little-endian, bit 0 being
    /// the low bit of the sample's first byte), its kind, the scaling that turns the raw value into the variable's
    /// value (<c>raw * Factor + Increment</c>), and the samples decoded so far.
    /// </summary>
    public class LoggedVariable
    {
        #region Properties

        public string Name { get; }

        public DataKind DataKind { get; set; }

        public uint BitOffset { get; set; }

        public double Factor { get; set; } = 1;

        public int Increment { get; set; }

        public LogSample[] Samples
        {
            get => samples.ToArray();
            set
            {
                samples.Clear();
                if (value != null)
                {
                    samples.AddRange(value);
                }
            }
        }

        #endregion Properties

        #region Fields

        private readonly List<LogSample> samples = new List<LogSample>();

        #endregion Fields

        #region Constructors

        public LoggedVariable(string name)
        {
            Name = name;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Decodes this variable from the payload of one sample and adds it at <paramref name="timeStamp"/>.
        /// <paramref name="sampleLen"/> is the number of bits from <see cref="BitOffset"/> up to the next variable (or to
        /// the end of the sample): the variable takes the size of its kind, at most that many bits. A null
        /// <paramref name="data"/> (the device was off) adds a sample with no value.
        /// </summary>
        public void AddSample(uint timeStamp, byte[] data, int sampleLen)
        {
            samples.Add(new LogSample(timeStamp, data == null ? null : Decode(data, sampleLen)));
        }

        private object Decode(byte[] data, int sampleLen)
        {
            int available = data.Length * 8 - (int)BitOffset;
            int width = DataKind.GetSizeBit();
            if (width == 0 || width > sampleLen)
            {
                width = sampleLen;
            }
            if (width > available)
            {
                width = available;
            }
            if (width <= 0)
            {
                return null;
            }

            if (DataKind.MatchWith(DataKind.STRING | DataKind.CHAR))
            {
                return ReadText(data, width, Encoding.UTF8, 1);
            }
            if (DataKind.MatchWith(DataKind.WSTRING | DataKind.WCHAR))
            {
                return ReadText(data, width, Encoding.Unicode, 2);
            }

            if (width > 64)
            {
                width = 64;
            }
            ulong raw = ReadBits(data, BitOffset, width);

            object value;
            if (DataKind.MatchWith(DataKind.BOOL))
            {
                return raw != 0;
            }
            else if (DataKind == DataKind.REAL && width == 32)
            {
                value = BitConverter.ToSingle(BitConverter.GetBytes((uint)raw), 0);
            }
            else if (DataKind == DataKind.LREAL && width == 64)
            {
                value = BitConverter.Int64BitsToDouble((long)raw);
            }
            else if (DataKind.MatchWith(DataKind.ALLINTTypes | DataKind.TIME | DataKind.LTIME))
            {
                value = width == 64 ? (long)raw : ((long)(raw << (64 - width))) >> (64 - width);
            }
            else
            {
                value = raw;
            }

            if (Factor != 1 || Increment != 0)
            {
                value = Convert.ToDouble(value) * Factor + Increment;
            }
            return value;
        }

        private string ReadText(byte[] data, int width, Encoding encoding, int charSize)
        {
            int start = (int)(BitOffset / 8);
            int count = width / 8;
            if (BitOffset % 8 != 0 || count < charSize)
            {
                return null;
            }
            return DataTypeConverter.ReadText(data.Slice(start, count), encoding, charSize);
        }

        private static ulong ReadBits(byte[] data, uint bitOffset, int width)
        {
            ulong raw = 0;
            if (bitOffset % 8 == 0 && width % 8 == 0)
            {
                int start = (int)(bitOffset / 8);
                for (int i = width / 8 - 1; i >= 0; i--)
                {
                    raw = (raw << 8) | data[start + i];
                }
                return raw;
            }
            for (int i = 0; i < width; i++)
            {
                uint bit = bitOffset + (uint)i;
                if ((data[bit / 8] & (1 << (int)(bit % 8))) != 0)
                {
                    raw |= 1UL << i;
                }
            }
            return raw;
        }

        #endregion Methods
    }
}
