using System.Collections.Generic;
using System.Linq;
using ObvaVex.Components.Services;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses
{
    /// <summary>
    /// A page with an options menu. iOS shows no overflow menu for secondary toolbar items, so there they are
    /// gathered behind one options item that opens an action sheet; Android shows them natively.
    /// </summary>
    public abstract class OptionMenuContentPage : InitContentPage
    {
        private const string OptionsIcon = "ic_toolbar_options.png";
        private const string NewFunctionalityIcon = "ic_toolbar_new_feature.png";

        private readonly ToolbarItem optionsToolbarItem;

        /// <summary>
        /// Registry flags (key, value) of new features of this page that the user has not seen yet.
        /// </summary>
        protected List<KeyValuePair<string, string>> newFunctionalityFlags = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// The toolbar item that points the user at new features; tapping it marks them as seen.
        /// </summary>
        protected ToolbarItem newFunctionalityToolbarItem;

        /// <summary>
        /// Creates the page and its options and new-features items.
        /// </summary>
        protected OptionMenuContentPage()
        {
            optionsToolbarItem = new ToolbarItem
            {
                IconImageSource = OptionsIcon,
                Order = ToolbarItemOrder.Primary,
                Priority = int.MaxValue,
                Command = new Command(ShowOptions)
            };
            newFunctionalityToolbarItem = new ToolbarItem
            {
                IconImageSource = NewFunctionalityIcon,
                Order = ToolbarItemOrder.Primary,
                Command = new Command(MarkNewFunctionalitySeen)
            };
        }

        /// <summary>
        /// Shows <paramref name="icon"/> as the title icon of the navigation bar.
        /// </summary>
        protected void SetToolbarIcon(string icon)
        {
            NavigationPage.SetTitleIconImageSource(this, icon);
        }

        /// <summary>
        /// Call after adding toolbar items: refreshes the options menu.
        /// </summary>
        protected void OnToolbarItemAdded()
        {
            RefreshOptionsMenu();
        }

        /// <summary>
        /// Call after removing <paramref name="item"/> from the toolbar (or finding it absent): refreshes the options menu.
        /// </summary>
        protected void OnToolbarItemRemoved(ToolbarItem item)
        {
            RefreshOptionsMenu();
        }

        private IEnumerable<ToolbarItem> SecondaryItems => ToolbarItems.Where(item => item.Order == ToolbarItemOrder.Secondary);

        private void RefreshOptionsMenu()
        {
            if (Device.RuntimePlatform != Device.iOS)
                return;

            bool hasOptions = SecondaryItems.Any();
            if (hasOptions && !ToolbarItems.Contains(optionsToolbarItem))
                ToolbarItems.Add(optionsToolbarItem);
            else if (!hasOptions && ToolbarItems.Contains(optionsToolbarItem))
                ToolbarItems.Remove(optionsToolbarItem);
        }

        private async void ShowOptions()
        {
            List<ToolbarItem> items = SecondaryItems.Where(item => item.IsEnabled).ToList();
            if (items.Count == 0)
                return;

            string cancel = ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.Cancel;
            string choice = await DisplayActionSheet(Title, cancel, null, items.Select(item => item.Text).ToArray());
            ToolbarItem chosen = items.FirstOrDefault(item => item.Text == choice);
            if (chosen?.Command?.CanExecute(chosen.CommandParameter) ?? false)
                chosen.Command.Execute(chosen.CommandParameter);
        }

        private void MarkNewFunctionalitySeen()
        {
            IRegistryService registry = IoC.Instance.Resolve<IRegistryService>();
            foreach (KeyValuePair<string, string> flag in newFunctionalityFlags ?? new List<KeyValuePair<string, string>>())
                registry?.TrySetValue(flag.Key, true);
            newFunctionalityFlags?.Clear();

            if (ToolbarItems.Contains(newFunctionalityToolbarItem))
                ToolbarItems.Remove(newFunctionalityToolbarItem);
            OnToolbarItemRemoved(newFunctionalityToolbarItem);
        }
    }
}
