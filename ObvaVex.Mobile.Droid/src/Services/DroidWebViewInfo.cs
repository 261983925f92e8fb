/*
 * Reports the package name and version of the active WebView provider. From Android O onward this
 * comes from WebView.CurrentWebViewPackage. On older versions the code creates a WebView, then
 * reflectively calls WebViewFactory.getLoadedPackageInfo. Any failure leaves both values null.
 */
using System;
using Android.Content.PM;
using Android.OS;
using Android.Webkit;
using ObvaVex.Mobile.Contracts;
using Java.Lang;

namespace ObvaVex.Mobile.Services {
    public class DroidWebViewInfo : IWebViewInfo {
        public WebViewInfo GetCurrent() {
            PackageInfo pi = null;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O) {
#pragma warning disable CA1416
                pi = WebView.CurrentWebViewPackage;
#pragma warning restore CA1416
            } else {
                WebView webView = null;
                try {
                    webView = new WebView(Xamarin.Essentials.Platform.CurrentActivity);
                    var webviewClass = Class.ForName("android.webkit.WebViewFactory");
                    var method = webviewClass.GetMethod("getLoadedPackageInfo");
                    pi = (PackageInfo)method.Invoke(null);
                } catch (System.Exception) {
                } finally {
                    // The temporary WebView is disposed whether or not reflection succeeded.
                    webView?.Dispose();
                    webView = null;
                }
            }

            return new WebViewInfo(pi?.PackageName, pi?.VersionName);
        }
    }
}
