/*
 * Turns a named drawable resource into PNG bytes, returning null when the resource is not a bitmap
 * drawable.
 */
using System.IO;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.App;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    class DroidResourceStreamer : IResourceStreamer
    {
        public byte[] GetResourceBuffer(string resName)
        {
            // Load the icon from the resource
            var res = Android.App.Application.Context;
            var resourceId = res.Resources.GetIdentifier(resName, "drawable", res.PackageName);
            // Vector and other non-bitmap drawables fail the cast and give a null result rather
            // than an exception.
            var drawable = Android.App.Application.Context.GetDrawable(resourceId) as BitmapDrawable;

            Bitmap resourceBitmap = drawable?.Bitmap;
            byte[] buffer = null;

            if (resourceBitmap != null)
            {
                using (var streamer = new MemoryStream())
                {
                    // PNG is lossless, so the quality argument of 100 does not change the output.
                    resourceBitmap.Compress(Bitmap.CompressFormat.Png, 100, streamer);
                    buffer = streamer.ToArray();
                }
            }

            return buffer;
        }
    }
}
