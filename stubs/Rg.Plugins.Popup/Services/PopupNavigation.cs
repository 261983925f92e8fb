// Stand-in for the outside library Rg.Plugins.Popup (not served by NuGet here), written from its callers.
// PopupNavigation keeps the popup stack and shows each popup as a modal page of the current application.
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

            return OnNavigation(navigation => navigation.PushModalAsync(page, animate));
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

            return CloseAsync(new[] { page }, animate);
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

            return CloseAsync(pages, animate);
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

            return CloseAsync(new[] { page }, true);
        }

        /// <summary>Takes the pages off the modal stack.</summary>
        private static async Task CloseAsync(IEnumerable<PopupPage> pages, bool animate)
        {
            foreach (PopupPage page in pages)
                await OnNavigation(navigation => RemoveModalAsync(navigation, page, animate));
        }

        /// <summary>
        /// Pops a page from the modal stack; pages above it are popped first and pushed back after.
        /// </summary>
        private static async Task RemoveModalAsync(INavigation navigation, Page page, bool animate)
        {
            List<Page> modals = navigation.ModalStack.ToList();
            int index = modals.IndexOf(page);
            if (index < 0)
                return;

            List<Page> above = modals.Skip(index + 1).ToList();
            for (int i = 0; i < above.Count; i++)
                await navigation.PopModalAsync(false);

            await navigation.PopModalAsync(animate && above.Count == 0);

            foreach (Page restored in above)
                await navigation.PushModalAsync(restored, false);
        }

        /// <summary>
        /// Runs a navigation step on the main thread, on the navigation of the current application's main
        /// page; with no application (e.g. headless) only the popup stack changes.
        /// </summary>
        private static Task OnNavigation(Func<INavigation, Task> step)
        {
            INavigation navigation = Application.Current?.MainPage?.Navigation;
            if (navigation == null)
                return Task.CompletedTask;

            return Device.InvokeOnMainThreadAsync(() => step(navigation));
        }
    }
}
