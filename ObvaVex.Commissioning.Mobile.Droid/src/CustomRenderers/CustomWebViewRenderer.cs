/*
 * Renders CustomWebView as a native Android WebView that starts with web storage and cookies
 * wiped, then adds back the element's own cookies before loading its Uri. The private Client
 * reports finished pages and main-frame errors to the element. It also intercepts navigations to
 * the element's handled redirect prefixes and to mailto links, and lets every other URL load. The
 * renderer forwards Client.Error to the element and reloads when Uri changes. It also registers a
 * clean-up action with the element that detaches the client and stops the page.
 */
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using ObvaVex.Commissioning.Mobile.Droid.CustomRenderers;
using ObvaVex.Commissioning.Mobile.Droid.Helpers;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using Plugin.BluetoothLE;
using System;
using System.Linq;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Android.Runtime;
using Android.OS;
using Xamarin.CommunityToolkit.Effects;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomWebView), typeof(CustomWebViewRenderer))]
namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    public class CustomWebViewRenderer : ViewRenderer<CustomWebView, global::Android.Webkit.WebView>
    {

        #region Constructor

        public CustomWebViewRenderer(Context context) : base(context)
        {
        }

        #endregion

        #region Protected Methods

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change named Uri triggers a reload; Control may still be null before the
            // native view exists.
            if (e.PropertyName == "Uri")
            {
                Control?.LoadUrl(Element.Uri);
            }
            base.OnElementPropertyChanged(sender, e);
        }
        protected override void OnElementChanged(ElementChangedEventArgs<CustomWebView> e)
        {
            base.OnElementChanged(e);
            // The native view is built only on the first element change; later changes reuse it
            // and just reload.
            if (Control == null)
            {
                WebView.SetWebContentsDebuggingEnabled(Element.IsDebuggable);
                WebStorage.Instance.DeleteAllData();
                global::Android.Webkit.WebView webView = new global::Android.Webkit.WebView(Xamarin.Essentials.Platform.CurrentActivity);
                var client = new Client(Element, webView);

                // Clear cookies
                CookieManager.Instance.SetAcceptCookie(true);
                // Wiping first means the cookie store ends up holding only the element's cookies.
                CookieManager.Instance.RemoveAllCookie();
                CookieManager.Instance.SetAcceptThirdPartyCookies(webView, true);

                // Resave them
                Element.Cookies?.ForEach(c =>
                {
                    // Builds a Set-Cookie style string; for example, Name sid, Value 42, Path /,
                    // Secure and HttpOnly with a future expiry gives sid=42; Path=/; Secure;
                    // SameSite=None; HttpOnly; Expires=<RFC1123 UTC time>;. An expiry that is not
                    // after now is left out, which makes it a session cookie.
                    var cookieValue = c.Name + "=" + c.Value
                        + "; Path=" + c.Path + ";"
                        + (c.Secure ? " Secure; SameSite=None;" : "")
                        + (c.HttpOnly ? " HttpOnly;" : "")
                        + (c.Expires > DateTime.Now ? $" Expires={c.Expires.ToUniversalTime():r};" : "");
                    CookieManager.Instance.SetCookie((c.Secure ? "https://" : "") + c.Domain, cookieValue);
                });

                client.Error += Client_Error;
                webView.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.DomStorageEnabled = true;
                webView.Settings.AllowFileAccess = true;
                // NoCache sends every load to the network instead of serving it from the HTTP
                // cache.
                webView.Settings.CacheMode = CacheModes.NoCache;
                webView.Settings.MixedContentMode = MixedContentHandling.CompatibilityMode;
                webView.SetWebViewClient(client);
                webView.SetBackgroundColor(Android.Graphics.Color.Transparent);
                if(Element.AllowZoom)
                {
                    webView.Settings.BuiltInZoomControls = true;
                    // Pinch zoom is turned on, while the on-screen zoom buttons stay hidden.
                    webView.Settings.DisplayZoomControls = false;
                }

                SetNativeControl(webView);
            }

            if (e.NewElement != null)
            {
                Element.RegisterRendererCleanUp(() =>
                {
                    CleanUpWebView(Control);
                });
                Control.LoadUrl(e.NewElement.Uri);
            }
        }

        private void Client_Error(object sender, string error)
        {
            Element?.NotifyError(error);
        }

        private void CleanUpWebView(global::Android.Webkit.WebView webView)
        {
            if (webView == null)
            {
                return;
            }

            try
            {
                // Tears down in this order: unsubscribe from the client, detach it, turn off
                // JavaScript, stop any load and remove child views. Any exception is ignored, so
                // clean-up never throws.
                if (webView.WebViewClient is Client client)
                    client.Error -= Client_Error;

                webView.SetWebViewClient(null);
                webView.Settings.JavaScriptEnabled = false;
                webView.StopLoading();
                webView.RemoveAllViews();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Client Private Class 

        class Client : WebViewClient
        {
            #region Private Variables

            private readonly CustomWebView customWebView;

            #endregion

            #region Constructor

            public Client(CustomWebView customWebView, global::Android.Webkit.WebView androidWebView)
            {
                // Only the element is kept. It is required, and passing null throws
                // ArgumentNullException.
                this.customWebView = customWebView ?? throw new ArgumentNullException(nameof(customWebView));
            }

            #endregion

            #region Events

            public event EventHandler<string> Error;

            #endregion

            #region Overrides

            public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, IWebResourceRequest request)
            {
                var scheme = request?.Url?.Scheme;
                var uriWithUserAndHost = request?.Url?.SchemeSpecificPart;
                var url = request?.Url?.ToString();

                if (!String.IsNullOrWhiteSpace(url))
                {
                    // Both sides are lower-cased, so the prefix match ignores case. On a match,
                    // the URL's query string goes to NotifyRedirect, and returning true keeps the
                    // WebView from loading the URL.
                    if (customWebView.HandledRedirects?.Any(redirect => url.ToLower().StartsWith(redirect.ToLower())) ?? false)
                    {
                        customWebView.NotifyRedirect(request?.Url?.Query);
                        return true;
                    }
                }

                // For a mailto link, the scheme-specific part (the text after the colon) becomes
                // the only recipient of a mail draft opened through IMailSender.
                if (!String.IsNullOrWhiteSpace(uriWithUserAndHost) && scheme.Equals("mailto"))
                {
                    IoC.Instance.Resolve<IMailSender>().ShowDraft(string.Empty, string.Empty, false, new[] { uriWithUserAndHost }, new string[0], new string[0], null);
                    return true;
                }

                return false;
            }

            public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
            {
                base.OnPageFinished(view, url);
                customWebView.NotifyPageContentLoaded();
            }

            public override void OnReceivedError(global::Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
            {
                // Errors from sub-resources such as images are ignored; only the main frame's
                // error description is raised.
                if (request != null && request.IsForMainFrame)
                    Error.Invoke(this, error?.Description);
            }

            #endregion
        }

        #endregion
    }
}
