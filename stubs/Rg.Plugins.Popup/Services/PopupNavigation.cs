// Stand-in for the outside library Rg.Plugins.Popup (not served by NuGet here), written from its callers.
// PopupNavigation keeps the popup stack: popups are shown in a layer of their own over the application's pages, which
// stay on screen below them (the navigation's modal stack does not hold them); a popup page itself gets its Appearing
// when it opens and its Disappearing when it closes, on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// Opens and closes popup pages and keeps the stack of the open ones, the newest last.
    /// </summary>
    public class PopupNavigation
    {
        private static readonly Lazy<PopupNavigation> instance = new Lazy<PopupNavigation>(() => new PopupNavigation());

        private readonly List<PopupPage> stack = new List<PopupPage>();

        /// <summary>Gets the one popup navigation of the application.</summary>
        public static PopupNavigation Instance => instance.Value;

        /// <summary>Gets a copy of the open popups, the newest last.</summary>
        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (stack)
                {
                    return stack.ToArray();
                }
            }
        }

        /// <summary>Opens a popup above everything shown.</summary>
        /// <exception cref="InvalidOperationException">The page is already open.</exception>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            lock (stack)
            {
                if (stack.Contains(page))
                    throw new InvalidOperationException("The page is already in the popup stack.");
                stack.Add(page);
            }

            return OnMainThread(() =>
            {
                // The popup takes the application's resources, as a page of it.
                page.Parent = Application.Current;
                page.SendAppearing();
            });
        }

        /// <summary>Closes the newest popup.</summary>
        /// <exception cref="InvalidOperationException">No popup is open.</exception>
        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (stack)
            {
                page = stack.LastOrDefault() ?? throw new InvalidOperationException("No popup is open.");
                stack.RemoveAt(stack.Count - 1);
            }

            return CloseAsync(new[] { page });
        }

        /// <summary>Closes every open popup, the newest first.</summary>
        public Task PopAllAsync(bool animate = true)
        {
            PopupPage[] pages;
            lock (stack)
            {
                pages = stack.AsEnumerable().Reverse().ToArray();
                stack.Clear();
            }

            return CloseAsync(pages);
        }

        /// <summary>Closes an open popup wherever it is in the stack.</summary>
        /// <param name="page">The popup to close.</param>
        /// <param name="sendPopupNavigationEvents">Whether navigation events are sent; nothing here listens to them.</param>
        /// <exception cref="InvalidOperationException">The page is not open.</exception>
        public Task RemovePageAsync(PopupPage page, bool sendPopupNavigationEvents = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            lock (stack)
            {
                if (!stack.Remove(page))
                    throw new InvalidOperationException("The page is not in the popup stack.");
            }

            return CloseAsync(new[] { page });
        }

        /// <summary>Sends each closed popup its Disappearing on the main thread.</summary>
        private static Task CloseAsync(IEnumerable<PopupPage> pages)
        {
            return OnMainThread(() =>
            {
                foreach (PopupPage page in pages)
                {
                    page.SendDisappearing();
                    page.Parent = null;
                }
            });
        }

        /// <summary>Runs <paramref name="action"/> on the main thread: at once when called there, or with no application (headless).</summary>
        private static Task OnMainThread(Action action)
        {
            if (Application.Current != null && Device.IsInvokeRequired)
                return Device.InvokeOnMainThreadAsync(action);
            action();
            return Task.CompletedTask;
        }
    }
}
