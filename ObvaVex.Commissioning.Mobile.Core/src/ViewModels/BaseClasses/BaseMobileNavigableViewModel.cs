/*
 * Base class for navigable mobile view models. Appear registers the instance with
 * Navigator.Instance. Disappear first runs the instance's Release hook through ReleaseContext and
 * then calls Navigator.Instance.Disappear. Parent links a page to an owning view model, and
 * refreshing all properties also refreshes that parent. Initialize and Release are empty hooks for
 * subclasses; InitializeContext and ReleaseContext call them on any object that implements
 * IInitializer or IReleaser.
 */
using ObvaVex.Commissioning.Contracts;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;

namespace ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses
{
    /// <summary>
    /// The BaseMobileNavigableViewModel class implements the INavigableViewModel interface.
    /// </summary>
    public class BaseMobileNavigableViewModel : BaseServicesViewModel, INavigableViewModel, IInitializer, IReleaser
    {
        public BaseNFCManager NFCManager => MobileWorkspace.Current.NfcManager;

        private string pageTitle = string.Empty;
        public string PageTitle
        {
            get => pageTitle;
            set => SetProperty(ref pageTitle, value);
        }

        public bool ShowInChildPage { get; set; } = true;

        public BaseViewModel? Parent { get; set; }

        public string? BindId { get; set; }

        public bool IsModal { get; set; }

        public bool ForceBack { get; set; }

        /// <summary>
        /// Null whenever Parent is unset or is some other kind of view model.
        /// </summary>
        public MasterPageViewModel? MasterPageViewModel => Parent as MasterPageViewModel;

        /// <inheritdoc/>
        public virtual void Appear()
        {
            Navigator.Instance.Appear(this);
        }

        /// <inheritdoc/>
        public virtual void Disappear()
        {
            // Release is called from here, so a subclass that overrides Disappear and calls base
            // still gets its teardown.
            ReleaseContext(this);
            Navigator.Instance.Disappear(this);
        }

        public virtual void Initialize() { }

        public virtual void Release() { }

        /// <summary>
        /// Does nothing when the object does not implement IInitializer; ReleaseContext treats
        /// IReleaser the same way.
        /// </summary>
        public static void InitializeContext(object context)
        {
            if (context is IInitializer initializer)
            {
                initializer.Initialize();
            }
        }

        public static void ReleaseContext(object context)
        {
            if (context is IReleaser releaser)
            {
                releaser.Release();
            }
        }

        public override void RefreshAllPublicProperties()
        {
            base.RefreshAllPublicProperties();
            // If the parent is also one of these view models, its override refreshes its own
            // parent in turn, so the refresh climbs the whole chain.
            Parent?.RefreshAllPublicProperties();
        }
    }
}
