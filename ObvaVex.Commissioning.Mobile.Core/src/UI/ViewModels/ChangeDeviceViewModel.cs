/*
 * Hosts a remote plants list and, once the workspace reports a completed load, sets the menu
 * subtitle to the remote device's name and opens the home view. The LoadCompleted subscription
 * made in OnInizialize is removed in Release.
 */
using System;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Targeting.Services;
using ObvaVex.Utils;
using static ObvaVex.Commissioning.Mobile.UI.ViewModels.MasterPageViewModel;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ChangeDeviceViewModel : BaseMobileNavigableViewModel
    {
        public RemotePlantsViewModel RemotePlantsViewModel { get; } = new RemotePlantsViewModel();

        public ChangeDeviceViewModel()
        {
            // Initialized with the workspace's connection type at construction time.
            RemotePlantsViewModel.Init(true, null, false, MobileWorkspace.Current.ConnectionType);
        }

        public void OnInizialize()
        {
            MobileWorkspace.Current.LoadCompleted += MobileWorkspaceRemote_LoadCompleted;
        }

        public override void Release()
        {
            MobileWorkspace.Current.LoadCompleted -= MobileWorkspaceRemote_LoadCompleted;
            base.Release();
        }

        public void ShowNext()
        {
            // The factory comes from the static import of MasterPageViewModel; Appear runs only
            // when it returns a view model.
            HomeViewModelFactory()?.Appear();
        }

        private void MobileWorkspaceRemote_LoadCompleted(object sender, EventArgs e)
        {
            // The subtitle is a lambda, so it reads RemoteDevice each time it is shown and gives
            // null when there is no device.
            MobileWorkspace.Current.MenuSubTitle = () => RemotePlantsViewModel.RemoteDevice?.Name;
            TaskUtils.DoAction(ShowNext);
        }
    }
}
