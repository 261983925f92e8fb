using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// The base of the mobile view models: the services they use, resolved from IoC, and the wireless state changes
    /// that the platform service reports.
    /// </summary>
    public class BaseServicesViewModel : BaseViewModel
    {
        private IPlatformService platformService;

        public IDialogService DialogService => IoC.Instance.Resolve<IDialogService>();

        public ILoadingService LoadingService => IoC.Instance.Resolve<ILoadingService>();

        public IDispatcherService DispatcherService => IoC.Instance.Resolve<IDispatcherService>();

        public IRegistryService RegistryService => IoC.Instance.Resolve<IRegistryService>();

        public IPlatformService PlatformService
        {
            get
            {
                if (platformService == null)
                {
                    platformService = IoC.Instance.Resolve<IPlatformService>();
                    if (platformService != null)
                        platformService.ConnectionStatusChanged += PlatformService_ConnectionStatusChanged;
                }
                return platformService;
            }
        }

        public BaseServicesViewModel()
        {
            _ = PlatformService;
        }

        ~BaseServicesViewModel()
        {
            OnFinalize();
        }

        /// <summary>Called when the platform reports that the network came or went.</summary>
        protected virtual void OnPlatformServiceStateChanged(WirelessInterfaceState obj)
        {
        }

        /// <summary>Called when the view model is finalized.</summary>
        protected virtual void OnFinalize()
        {
        }

        protected override void OnDispose()
        {
            if (platformService != null)
                platformService.ConnectionStatusChanged -= PlatformService_ConnectionStatusChanged;
            base.OnDispose();
        }

        private void PlatformService_ConnectionStatusChanged(object sender, ConnectionStatusEventArgs e)
        {
            OnPlatformServiceStateChanged(e.IsConnected ? WirelessInterfaceState.Connected : WirelessInterfaceState.Disconnected);
        }
    }
}
