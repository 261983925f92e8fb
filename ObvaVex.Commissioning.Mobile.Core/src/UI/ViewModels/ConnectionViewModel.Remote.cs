using System.Runtime.CompilerServices;
using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.Commands;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// The remote plants tab (Tera): its login form, then the plants and devices of the account.
    /// </summary>
    public partial class ConnectionViewModel : BaseMobileNavigableViewModel
    {
        private ICommand cmdLogin;

        /// <summary>
        /// The login button of the remote tab: signs in with the tenant, user and password typed and lists the plants.
        /// </summary>
        public ICommand CmdLogin => cmdLogin ?? (cmdLogin = new DelegateCommand(() => _ = DoLoginStonehenge(null, false)));

        /// <summary>
        /// Whether the remote tab shows its login form (until the plants are listed).
        /// </summary>
        public bool IsRemoteLoginShown => IsTeraSelected && SubpageIndex != 1;

        /// <summary>
        /// Whether the remote tab shows the plants and devices (<see cref="RemotePlantsViewModel"/>).
        /// </summary>
        public bool IsRemotePlantsShown => IsTeraSelected && SubpageIndex == 1;

        /// <inheritdoc/>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(PageIndex) || propertyName == nameof(SubpageIndex))
            {
                base.OnPropertyChanged(nameof(IsRemoteLoginShown));
                base.OnPropertyChanged(nameof(IsRemotePlantsShown));
            }
        }
    }
}
