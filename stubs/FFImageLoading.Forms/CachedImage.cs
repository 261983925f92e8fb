// Stand-in for the outside library FFImageLoading.Forms (not served by NuGet here), written from its callers.
// Built on Xamarin.Forms' Image: a web source is fetched through its own download cache (UriImageSource, caching
// on), so the platform's image loader finds it there, and a failed fetch raises Error.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// An image whose web source is downloaded once into a cache and reports when it cannot be loaded.
    /// </summary>
    public class CachedImage : Image
    {
        private CancellationTokenSource loading;

        /// <summary>Raised, on the main thread, when the image source could not be loaded.</summary>
        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;

        /// <inheritdoc />
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == SourceProperty.PropertyName)
                LoadSource(Source);
        }

        /// <summary>Fetches a web source into the cache; a fetch that a newer source replaces is dropped.</summary>
        private async void LoadSource(ImageSource source)
        {
            loading?.Cancel();
            loading = null;

            if (!(source is UriImageSource uriSource) || uriSource.Uri == null)
                return;

            var cts = new CancellationTokenSource();
            loading = cts;

            Exception failure = null;
            try
            {
                using (Stream stream = await uriSource.GetStreamAsync(cts.Token).ConfigureAwait(false))
                {
                    if (stream == null)
                        failure = new IOException($"The image could not be loaded from {uriSource.Uri}.");
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                failure = ex;
            }

            if (failure == null || cts.IsCancellationRequested)
                return;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (!cts.IsCancellationRequested)
                    Error?.Invoke(this, new CachedImageEvents.ErrorEventArgs(failure));
            });
        }
    }
}
