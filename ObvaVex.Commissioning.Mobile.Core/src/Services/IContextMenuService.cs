using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Shows a platform context menu next to a view.
    /// </summary>
    public interface IContextMenuService
    {
        /// <summary>
        /// Shows a menu anchored to <paramref name="viewRoot"/> with one entry per key of <paramref name="menuItems"/>;
        /// choosing an entry runs its action on <paramref name="context"/>.
        /// </summary>
        /// <param name="context">The item the menu is about.</param>
        /// <param name="viewRoot">The view the menu is anchored to.</param>
        /// <param name="menuItems">The entries: text shown and action run.</param>
        void ShowContextMenu<T>(T context, View viewRoot, Dictionary<string, Action<T>> menuItems);
    }
}
