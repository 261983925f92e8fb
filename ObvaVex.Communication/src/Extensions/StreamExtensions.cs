using System.IO;

namespace ObvaVex.Communication.Extensions
{
    /// <summary>Stream helpers of the communication layers.</summary>
    public static class StreamExtensions
    {
        /// <summary>All bytes of <paramref name="stream"/>: from its start when it can seek (a stream just written is read whole), else from where it stands.</summary>
        public static byte[] ReadAllBytes(Stream stream)
        {
            if (stream is MemoryStream memory)
                return memory.ToArray();

            if (stream.CanSeek)
                stream.Position = 0;
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
