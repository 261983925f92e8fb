/*
 * Renders an HTML string to a PDF file by loading it into an off-screen WebView and driving the
 * WebView's print adapter. ToPdfAsync queues ToPdf on the UI thread and awaits a completion
 * source. ToPdf builds and loads the WebView and installs a WebViewCallBack that calls
 * OnPageFinished once the page is loaded. OnPageFinished sets up the print attributes and hands
 * the completion source and target path to a PdfLayoutResultCallback.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Android.Webkit;
using Android.Print;
using Android.Util;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidToPdfService : Java.Lang.Object, IToPdfService
    {
        public async Task<string> ToPdfAsync(string html, string path, PageSize pageSize, PageMargin margin)
        {
            var taskCompletionSource = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            IoC.Instance.Resolve<ObvaVex.Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(() =>
            {
                ToPdf(taskCompletionSource, html, path, pageSize, margin);
            });

            // The dispatch call itself is not awaited; the caller resumes only when the callbacks
            // set the completion source.
            return await taskCompletionSource.Task;
        }

        public void ToPdf(TaskCompletionSource<string> taskCompletionSource, string html, string path, PageSize pageSize, PageMargin margin)
        {
            WebView webView = new WebView(Android.App.Application.Context)
            {
                Settings = { JavaScriptEnabled = true }
            };
            webView.DrawingCacheEnabled = true;
            webView.SetLayerType(Android.Views.LayerType.Software, null);
            // Gives the unattached view a software-rendered layout sized to the page, rounded up
            // to whole pixels.
            webView.Layout(0, 0, (int)Math.Ceiling(pageSize.Width), (int)Math.Ceiling(pageSize.Height));

            var encodedHtml = Base64.EncodeToString(Encoding.UTF8.GetBytes(html), Base64Flags.NoPadding);
            webView.LoadData(encodedHtml, "text/html; charset=UTF-8", "base64");

            webView.SetWebViewClient(new WebViewCallBack(taskCompletionSource, path, pageSize, margin, OnPageFinished));
        }

        private async Task OnPageFinished(Android.Webkit.WebView webView, string path, PageSize pageSize, PageMargin margin, TaskCompletionSource<string> taskCompletionSource)
        {
            await Task.Delay(5);
            var builder = new PrintAttributes.Builder();
            // Page sizes are taken in 1/72-inch units and converted to the thousandths of an inch
            // MediaSize expects: a width of 612 becomes 612*1000/72 = 8500, i.e. 8.5 inches.
            // Margins below use the same conversion, or none when margin is null.
            builder.SetMediaSize(new PrintAttributes.MediaSize(pageSize.Name, pageSize.Name, (int)(pageSize.Width * 1000 / 72), (int)(pageSize.Height * 1000 / 72)));
            builder.SetResolution(new PrintAttributes.Resolution("pdf", "pdf", 72, 72));

            if (margin == null)
            {
                builder.SetMinMargins(PrintAttributes.Margins.NoMargins);
            }
            else
            {
                builder.SetMinMargins(new PrintAttributes.Margins((int)(margin.Left * 1000 / 72), (int)(margin.Top * 1000 / 72), (int)(margin.Right * 1000 / 72), (int)(margin.Bottom * 1000 / 72)));
            }

            var printAttrs = builder.Build();
            PrintDocumentAdapter adapter = webView.CreatePrintDocumentAdapter(Guid.NewGuid().ToString());
            var resultCallback = new PdfLayoutResultCallback();
            resultCallback.Adapter = adapter;
            resultCallback.TaskCompletionSource = taskCompletionSource;
            resultCallback.FilePath = path;
            adapter.OnLayout(null, printAttrs, null, resultCallback, null);
        }
    }
}
