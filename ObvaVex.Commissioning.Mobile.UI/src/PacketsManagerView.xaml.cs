/*
 * Package manager page: it starts loading the package list when it appears, and opens a context
 * menu for a tapped package built from that item's own action delegate.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Mobile.ViewModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.ViewModels;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PacketsManagerView : InitContentPage
    {
        PacketsManagerViewModel ViewModel => BindingContext as PacketsManagerViewModel;

        public PacketsManagerView()
        {
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            if (BindingContext is null)
            {
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
                return;
            }

            base.OnAppearing();
            // The returned task is not awaited, so the page shows while the list is still loading.
            this.ViewModel.InitListAsync();
        }

        void CustomViewCell_Clicked(object sender, EventArgs e)
        {
            // Items without a GetMenuActions delegate, and taps on other contexts, open no menu.
            if (((sender as View)?.BindingContext is ManifestPackageAdapter item) && item.GetMenuActions != null)
            {
                // The menu is anchored to the tapped view and gets the actions that the item
                // builds for itself.
                IoC.Instance.Resolve<IContextMenuService>().ShowContextMenu(item, sender as View, item.GetMenuActions(item));
            }
        }
    }
}
