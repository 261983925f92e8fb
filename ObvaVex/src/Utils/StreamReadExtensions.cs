using System.IO;

namespace ObvaVex.Utils
{
    /// <summary>Reading whole streams.</summary>
    public static class StreamReadExtensions
    {
        /// <summary>The bytes of <paramref name="stream"/> from where it stands to its end.</summary>
        public static byte[] ReadAllBytes(this Stream stream)
        {
            if (stream is MemoryStream memory && memory.Position == 0)
                return memory.ToArray();

            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
