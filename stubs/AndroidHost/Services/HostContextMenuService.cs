// Stand-in for the context menu service on Android (DroidContextMenuService, a popup menu anchored to a view): the
// host has no screen to show it on, so it keeps the open menu (Current), whose item a caller chooses with Choose, as
// the user would tap it; the menu closes when an item is chosen or on Dismiss.
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Services;
using Xamarin.Forms;

namespace AndroidHost.Services
{
    /// <summary>
    /// Shows a context menu.
    /// </summary>
    public class HostContextMenuService : IContextMenuService
    {
        private Action<string> choose;

        /// <summary>The titles of the items of the open menu; null when no menu is open.</summary>
        public IReadOnlyList<string> Current { get; private set; }

        public void ShowContextMenu<T>(T context, View viewRoot, Dictionary<string, Action<T>> menuItems)
        {
            if (Current != null || menuItems == null || menuItems.Count == 0)
                return;

            Current = menuItems.Keys.ToList();
            choose = title =>
            {
                if (menuItems.ContainsKey(title))
                    menuItems[title].Invoke(context);
            };
            HostLog.Write("context menu: " + string.Join(" | ", Current));
        }

        /// <summary>Chooses the item <paramref name="title"/> of the open menu and closes it.</summary>
        public void Choose(string title)
        {
            Action<string> action = choose;
            Dismiss();
            action?.Invoke(title);
        }

        /// <summary>Closes the open menu without choosing.</summary>
        public void Dismiss()
        {
            Current = null;
            choose = null;
        }
    }
}
