/*
 * Defines IWebViewInfo, whose GetCurrent reports the name and version of the device's WebView, and
 * WebViewInfo, the immutable pair it returns, with both values set once in the constructor.
 */
using System;

namespace ObvaVex.Mobile.Contracts
{
    /// <summary>
    /// Class to store information of a WebView.
    /// </summary>
    public class WebViewInfo
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebViewInfo"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="version">The version.</param>
        public WebViewInfo(string name, string version)
        {
            // Both values are stored exactly as given; null or empty strings are not checked.
            Name = name;
            Version = version;
        }
    }

    /// <summary>
    /// Provides how to fetch information of the WebView installed in device.
    /// </summary>
    public interface IWebViewInfo
    {
        /// <summary>
        /// Returns actual WebView information.
        /// </summary>
        /// <returns>WebView information.</returns>
        WebViewInfo GetCurrent();
    }
}
