using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses
{
    /// <summary>
    /// A navigable page that initializes its view model each time it appears and releases it each time it disappears.
    /// </summary>
    public abstract class InitContentPage : BaseNavigableContentPage
    {
        private BaseNFCManager nfcManager;

        /// <summary>
        /// The NFC manager of the application.
        /// </summary>
        protected BaseNFCManager NFCManager => nfcManager ?? (nfcManager = IoC.Instance.Resolve<BaseNFCManager>());

        /// <summary>
        /// Initializes the view model (<see cref="BaseMobileNavigableViewModel.InitializeContext"/>).
        /// </summary>
        protected virtual void OnAppear()
        {
            BaseMobileNavigableViewModel.InitializeContext(BindingContext);
        }

        /// <summary>
        /// Releases the view model (<see cref="BaseMobileNavigableViewModel.ReleaseContext"/>).
        /// </summary>
        protected virtual void OnDisappear()
        {
            BaseMobileNavigableViewModel.ReleaseContext(BindingContext);
        }

        /// <inheritdoc/>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            OnAppear();
        }

        /// <inheritdoc/>
        protected override void OnDisappearing()
        {
            OnDisappear();
            base.OnDisappearing();
        }
    }
}
