/*
 * Builds HTTP message handlers: the Android-native handler plain or with a shared cookie
 * container, and for the redirect-choosing overload either that native handler with redirects off
 * or a managed HttpClientHandler when redirects are allowed.
 */
using System.Net;
using System.Net.Http;
using ObvaVex.Components.Contracts;
using Xamarin.Android.Net;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidHttpClientHandler : IHttpClientHandler
    {
        public HttpClientHandler Get()
        {
            var androidClientHandler = new AndroidClientHandler();
            return androidClientHandler;
        }

        public HttpClientHandler Get(CookieContainer cookieContainer)
        {
            var androidClientHandler = new AndroidClientHandler();
            androidClientHandler.CookieContainer = cookieContainer;
            androidClientHandler.UseCookies = true;
            return androidClientHandler;
        }

        public HttpClientHandler Get(CookieContainer cookieContainer, bool allowAutoRedirect)
        {
            if (!allowAutoRedirect)
            {
                var androidClientHandler = new AndroidClientHandler();
                androidClientHandler.CookieContainer = cookieContainer;
                androidClientHandler.UseCookies = true;
                androidClientHandler.AllowAutoRedirect = allowAutoRedirect;

                return androidClientHandler;
            }

            // When redirects are allowed the managed handler is returned instead of the Android
            // one, with UseCookies left at its default.
            var httpClientHandler = new HttpClientHandler()
            {
                CookieContainer = cookieContainer,
                AllowAutoRedirect = allowAutoRedirect,
            };

            return httpClientHandler;
        }
    }
}
