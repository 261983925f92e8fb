using System;

namespace ObvaVex.Utils
{
    /// <summary>A thread-safe first-in first-out queue of bytes that grows as needed.</summary>
    public class ByteQueue
    {
        private readonly object syncRoot = new object();
        private byte[] buffer = new byte[1024];
        private int head;
        private int count;

        /// <summary>The number of bytes waiting to be read.</summary>
        public int Available
        {
            get { lock (syncRoot) return count; }
        }

        /// <summary>Discards every waiting byte.</summary>
        public void Reset()
        {
            lock (syncRoot)
            {
                head = 0;
                count = 0;
            }
        }

        /// <summary>Appends <paramref name="length"/> bytes of <paramref name="data"/> from <paramref name="offset"/>.</summary>
        public void Write(byte[] data, int offset, int length)
        {
            lock (syncRoot)
            {
                if (count + length > buffer.Length)
                {
                    var larger = new byte[Math.Max(buffer.Length * 2, count + length)];
                    CopyOut(larger, 0, count);
                    buffer = larger;
                    head = 0;
                }

                int tail = (head + count) % buffer.Length;
                int first = Math.Min(length, buffer.Length - tail);
                Buffer.BlockCopy(data, offset, buffer, tail, first);
                Buffer.BlockCopy(data, offset + first, buffer, 0, length - first);
                count += length;
            }
        }

        /// <summary>Moves up to <paramref name="length"/> waiting bytes into <paramref name="data"/> at <paramref name="offset"/>; returns how many were moved.</summary>
        public int Read(byte[] data, int offset, int length)
        {
            lock (syncRoot)
            {
                int read = Math.Min(length, count);
                CopyOut(data, offset, read);
                head = (head + read) % buffer.Length;
                count -= read;
                return read;
            }
        }

        private void CopyOut(byte[] data, int offset, int length)
        {
            int first = Math.Min(length, buffer.Length - head);
            Buffer.BlockCopy(buffer, head, data, offset, first);
            Buffer.BlockCopy(buffer, 0, data, offset + first, length - first);
        }
    }
}
