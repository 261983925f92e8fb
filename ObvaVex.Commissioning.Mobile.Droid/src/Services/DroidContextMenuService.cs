/*
 * Shows a native Android popup menu anchored to the rendered view of a Xamarin.Forms element, with
 * one entry per dictionary key; picking an entry runs that key's action on the given context. Two
 * instance flags keep at most one menu open and allow one selection per showing, and both reset
 * when the menu is dismissed or fails to show.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Components;
using ObvaVex.Components.Services;
using ObvaVex.IoC;
using ObvaVex.Mobile.Droid.Handlers;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using static Android.Widget.PopupMenu;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidContextMenuService : IContextMenuService
    {
        /// <summary>
        /// Set while a menu is open; further calls return early until the dismiss handler clears
        /// it.
        /// </summary>
        private bool isShowing;
        private bool optionSelected;

        public void ShowContextMenu<T>(T context, Xamarin.Forms.View viewRoot, Dictionary<string, Action<T>> menuItems)
        {
            if (isShowing || menuItems == null || menuItems.Count == 0)
                return;

            isShowing = true;

            IoC.Instance.Resolve<IRegistryService>().TryGetValue<ThemeEnum>("DarkTheme", out ThemeEnum theme);

            var popupMenu = new PopupMenu(new Android.Views.ContextThemeWrapper(Android.App.Application.Context, theme == ThemeEnum.ObvaVexDark ? Resource.Style.ContextMenuDarkThemeStyle : Resource.Style.ContextMenuStyle),
                Xamarin.Forms.Platform.Android.Platform.GetRenderer(viewRoot).View, GravityFlags.End, Resource.Attribute.actionOverflowMenuStyle, 0);
            foreach (var item in menuItems)
            {
                popupMenu.Menu.Add(item.Key);
            }

            popupMenu.MenuItemClick += (sender, e) =>
            {
                // Only the first click counts until the menu is dismissed.
                if (optionSelected)
                    return;

                optionSelected = true;

                // Item titles are the dictionary keys, so the clicked title looks up its action.
                var title = e.Item.TitleFormatted.ToString();

                if (menuItems.ContainsKey(title))
                    menuItems[title].Invoke(context);
            };
            popupMenu.DismissEvent += (sender, e) =>
            {
                isShowing = false;
                optionSelected = false;
            };

            try
            {
                popupMenu.Show();
            }
            catch (Exception ex)
            {
                // No dismiss event will follow a failed Show, so both flags are cleared here or no
                // menu could open again.
                System.Diagnostics.Debug.WriteLine(ex);
                isShowing = false;
                optionSelected = false;
            }
        }
    }
}
