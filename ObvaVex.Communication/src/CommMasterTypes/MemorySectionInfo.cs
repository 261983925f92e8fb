using System;

namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>
    /// An area of device memory: its address, its size, a bit mask (0xFF: the whole bytes), and the last value read or
    /// the value to write.
    /// </summary>
    public class MemorySectionInfo : IComparable<MemorySectionInfo>
    {
        /// <summary>The mask that selects whole bytes.</summary>
        private const byte NoMask = 0xFF;

        /// <summary>What <see cref="DataChanged"/> reports.</summary>
        public class DataChangedEventArgs : EventArgs
        {
            public DataChangedEventArgs(uint address, byte[] data, DateTime time)
            {
                Address = address;
                Data = data;
                Time = time;
            }

            /// <summary>The address of the first byte of <see cref="Data"/>.</summary>
            public uint Address { get; }

            /// <summary>The new value.</summary>
            public byte[] Data { get; }

            /// <summary>When the value was read.</summary>
            public DateTime Time { get; }
        }

        /// <summary>Raised when a new value is set.</summary>
        public event EventHandler<DataChangedEventArgs> DataChanged;

        public MemorySectionInfo(uint address, uint size, byte mask)
        {
            Address = address;
            Size = size;
            Mask = mask;
        }

        /// <summary>The device address of the first byte.</summary>
        public uint Address { get; protected set; }

        /// <summary>The number of bytes.</summary>
        public uint Size { get; protected set; }

        /// <summary>The bits of a one-byte area that count; 0xFF for whole bytes.</summary>
        public byte Mask { get; protected set; }

        /// <summary>Whether only some bits of the byte count.</summary>
        public bool HasMask => Mask != NoMask;

        /// <summary>The last value read, or the value to write.</summary>
        public virtual byte[] Data { get; set; }

        /// <summary>When <see cref="Data"/> was last set from the device.</summary>
        public DateTime Time { get; protected set; }

        /// <summary>Stores a value read at <paramref name="time"/> and raises <see cref="DataChanged"/>.</summary>
        public virtual void SetValue(byte[] data, DateTime time)
        {
            Data = data;
            Time = time;
            OnDataChanged(Address, data, time);
        }

        /// <summary>Raises <see cref="DataChanged"/>.</summary>
        protected void OnDataChanged(uint address, byte[] data, DateTime time)
        {
            DataChanged?.Invoke(this, new DataChangedEventArgs(address, data, time));
        }

        /// <summary>Orders areas by address, then by size.</summary>
        public int CompareTo(MemorySectionInfo other)
        {
            if (other == null)
                return 1;
            int result = Address.CompareTo(other.Address);
            return result != 0 ? result : Size.CompareTo(other.Size);
        }
    }
}
