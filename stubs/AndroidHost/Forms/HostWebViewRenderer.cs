// Stand-in for 005's CustomWebViewRenderer (the Android web view behind 006's CustomWebView), the part the app relies
// on: it loads the view's Uri (again when the Uri changes), follows the server's redirects, and reports a redirect to one
// of the view's HandledRedirects with the redirect's query (NotifyRedirect), a page loaded (NotifyPageContentLoaded) or
// a failure to load it (NotifyError). Nothing is drawn. A page that asks for a sign-in (HTTP Basic) is shown, then the
// user types the name and password of the host setting WebLogin (which takes a second); without it the page stays.
// A file:// page comes from the disk: reported loaded when its file is there, else failed to load.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using Xamarin.Forms;

namespace AndroidHost.Forms
{
    /// <summary>The web view of one <see cref="CustomWebView"/>.</summary>
    public class HostWebViewRenderer
    {
        /// <summary>How long the user takes to type the sign-in.</summary>
        private static readonly TimeSpan TypingTime = TimeSpan.FromSeconds(1);

        private readonly CustomWebView view;
        private CancellationTokenSource loading = new CancellationTokenSource();

        private HostWebViewRenderer(CustomWebView view)
        {
            this.view = view;
        }

        /// <summary>Gives <paramref name="element"/> its web view when it is a <see cref="CustomWebView"/>.</summary>
        public static void Attach(Element element)
        {
            if (!(element is CustomWebView view))
                return;
            var renderer = new HostWebViewRenderer(view);
            view.RegisterRendererCleanUp(() => renderer.loading.Cancel());
            view.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == CustomWebView.UriProperty.PropertyName)
                    renderer.Load(view.Uri);
            };
            renderer.Load(view.Uri);
        }

        private void Load(string url)
        {
            loading.Cancel();
            loading = new CancellationTokenSource();
            if (string.IsNullOrWhiteSpace(url))
                return;
            CancellationToken cancel = loading.Token;
            Task.Run(() => LoadAsync(url, cancel));
        }

        private async Task LoadAsync(string url, CancellationToken cancel)
        {
            string login = Host.Current?.Settings?.WebLogin;
            string[] parts = login?.Split(':', 2);
            var cookies = new CookieContainer();
            foreach (Cookie cookie in view.Cookies ?? Enumerable.Empty<Cookie>())
                cookies.Add(cookie);
            using (var handler = new HttpClientHandler
            {
                AllowAutoRedirect = false,
                CookieContainer = cookies,
            })
            using (var client = new HttpClient(handler))
            {
                try
                {
                    var current = new Uri(url);
                    HostLog.Write($"web view loads {current}");
                    if (current.IsFile)
                    {
                        // As the Android web view's client, on the UI thread: after the page has taken the view's events.
                        bool found = File.Exists(current.LocalPath);
                        Device.BeginInvokeOnMainThread(() => { if (found) view.NotifyPageContentLoaded(); else view.NotifyError("net::ERR_FILE_NOT_FOUND"); });
                        return;
                    }
                    for (int redirects = 0; redirects < 20; redirects++)
                    {
                        using (HttpResponseMessage response = await client.GetAsync(current, cancel))
                        {
                            if (response.StatusCode == HttpStatusCode.Unauthorized && parts?.Length == 2 && client.DefaultRequestHeaders.Authorization == null
                                && response.Headers.WwwAuthenticate.Any(challenge => challenge.Scheme == "Basic"))
                            {
                                // The sign-in page shows; the user types and sends.
                                view.NotifyPageContentLoaded();
                                await Task.Delay(TypingTime, cancel);
                                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(login)));
                                continue;
                            }
                            Uri location = response.Headers.Location;
                            if ((int)response.StatusCode < 300 || (int)response.StatusCode >= 400 || location == null)
                            {
                                view.NotifyPageContentLoaded();
                                return;
                            }
                            current = new Uri(current, location);
                        }

                        // ShouldOverrideUrlLoading: a handled redirect is reported with its query and not loaded.
                        string target = current.OriginalString;
                        if (view.HandledRedirects?.Any(redirect => target.ToLower().StartsWith(redirect.ToLower())) ?? false)
                        {
                            HostLog.Write($"web view redirect to {target}");
                            int query = target.IndexOf('?');
                            view.NotifyRedirect(query < 0 ? null : Uri.UnescapeDataString(target.Substring(query + 1).Split('#')[0]));
                            return;
                        }
                        if (current.Scheme != Uri.UriSchemeHttps && current.Scheme != Uri.UriSchemeHttp)
                            throw new HttpRequestException($"unknown URL scheme: {target}");
                    }
                    throw new HttpRequestException("too many redirects");
                }
                catch (Exception exception) when (exception is HttpRequestException || exception is UriFormatException)
                {
                    HostLog.Write($"web view error: {exception.Message}");
                    view.NotifyError(exception.Message);
                }
                catch (OperationCanceledException)
                {
                    // The view was cleaned up.
                }
            }
        }
    }
}
