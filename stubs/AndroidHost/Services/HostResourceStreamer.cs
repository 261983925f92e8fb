// Stand-in for the resource streamer on Android (DroidResourceStreamer, which gives a drawable of the APK as PNG
// bytes): the host's drawables are the PNG files in Resources/drawable beside the host program.
using System;
using System.IO;
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace AndroidHost.Services
{
    /// <summary>
    /// Gives the bytes of a bundled image.
    /// </summary>
    public class HostResourceStreamer : IResourceStreamer
    {
        /// <summary>The PNG bytes of the drawable <paramref name="resName"/>, or null when there is none.</summary>
        public byte[] GetResourceBuffer(string resName)
        {
            if (string.IsNullOrEmpty(resName) || resName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return null;
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", Path.GetFileNameWithoutExtension(resName) + ".png");
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }
}
