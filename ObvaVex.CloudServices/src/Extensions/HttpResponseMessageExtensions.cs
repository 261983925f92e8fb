/*
 * Copies an HTTP response body into a destination stream and reports progress to a loading
 * operation when there is both an operation and a Content-Length header. Without those it uses the
 * built-in Stream.CopyToAsync; with them it uses the IProgress overload from StreamExtensions.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex.CloudServices.Extensions
{
    public static class HttpResponseMessageExtensions
    {
        public static async Task DownloadAsync(this HttpResponseMessage response, System.IO.Stream destination, Components.Services.LoadingOperation operation = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var contentLength = response.Content.Headers.ContentLength;

            using (var download = await response.Content.ReadAsStreamAsync())
            {
                if (operation is null || !contentLength.HasValue)
                {
                    await download.CopyToAsync(destination, 81920, cancellationToken);
                    return;
                }

                var relativeProgress = new Progress<long>(totalBytes =>
                {
                    operation.UpdateProgress(totalBytes, contentLength.Value);
                });

                await download.CopyToAsync(destination, 81920, relativeProgress, cancellationToken);
                // Sends a final full-length report, which also covers an empty body where the copy
                // loop never reports.
                operation.UpdateProgress(contentLength.Value, contentLength.Value);
            }
        }
    }
}
