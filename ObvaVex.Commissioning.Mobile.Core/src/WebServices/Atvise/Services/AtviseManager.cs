using System;
using System.Collections.Generic;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
    /// <summary>
    /// Keeps the stack of the displays that the HTML UI has opened in the web views, builds their URLs on the local
    /// server and tells the navigation when the UI asks to open a display (openDisplay request).
    /// </summary>
    public class AtviseManager
    {
        /// <summary>Query key that names the display to show in the page <see cref="WebServicesConstants.INDEX_FILE_NAME"/>.</summary>
        public const string DISPLAY_QUERY_KEY = "display";

        private readonly object syncRoot = new object();
        private readonly List<string> displayStack = new List<string>();

        /// <summary>Raised when the HTML UI asks to open a display.</summary>
        public event EventHandler<OpenDisplayRequest> OpenDisplayRequested;

        /// <summary>Raises <see cref="OpenDisplayRequested"/>.</summary>
        public void NotifyOpenDisplayRequested(OpenDisplayRequest request)
            => OpenDisplayRequested?.Invoke(this, request);

        /// <summary>The display on top of the stack: null for the main page or when the stack is empty.</summary>
        public string CurrentDisplay
        {
            get
            {
                lock (syncRoot)
                    return displayStack.Count == 0 ? null : displayStack[displayStack.Count - 1];
            }
        }

        /// <summary>Pushes a display on the stack; null (the default) stands for the main page.</summary>
        public void AddDisplayToStack(string displayName = null)
        {
            lock (syncRoot)
                displayStack.Add(displayName);
        }

        /// <summary>
        /// Removes the display on top of the stack and returns the one shown below it (null for the main page or
        /// when the stack is left empty).
        /// </summary>
        public string RemoveAndGetLastStackDisplay()
        {
            lock (syncRoot)
            {
                if (displayStack.Count > 0)
                    displayStack.RemoveAt(displayStack.Count - 1);
                return displayStack.Count == 0 ? null : displayStack[displayStack.Count - 1];
            }
        }

        /// <summary>Empties the stack.</summary>
        public void Clear()
        {
            lock (syncRoot)
                displayStack.Clear();
        }

        /// <summary>
        /// Gets the URL on the local server of <paramref name="displayName"/>: the page
        /// <see cref="WebServicesConstants.INDEX_FILE_NAME"/>, with the display as query when one is named.
        /// Without a name, the display on top of the stack is used.
        /// </summary>
        public string GetWebContentUrl(string displayName = null)
        {
            string display = displayName ?? CurrentDisplay;
            var builder = new UriBuilder(new Uri(LocalServersManager.GetBaseUri(), WebServicesConstants.INDEX_FILE_NAME));
            if (!string.IsNullOrEmpty(display))
                builder.Query = DISPLAY_QUERY_KEY + "=" + Uri.EscapeDataString(display);
            return builder.Uri.AbsoluteUri;
        }
    }
}
