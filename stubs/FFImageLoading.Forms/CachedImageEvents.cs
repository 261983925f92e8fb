// Stand-in for the outside library FFImageLoading.Forms (not served by NuGet here), written from its callers.
using System;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// The event arguments of <see cref="CachedImage"/>.
    /// </summary>
    public static class CachedImageEvents
    {
        /// <summary>
        /// Arguments of <see cref="CachedImage.Error"/>: why the image could not be loaded.
        /// </summary>
        public class ErrorEventArgs : EventArgs
        {
            /// <summary>Creates the arguments.</summary>
            public ErrorEventArgs(Exception exception)
            {
                Exception = exception;
            }

            /// <summary>Gets the failure.</summary>
            public Exception Exception { get; }
        }
    }
}
