using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Components.ViewModels;

namespace ObvaVex.Commissioning.ViewModels
{
    /// <summary>
    /// The dialog where the user picks a profile of the workspace and types its password, if it has one. Its view
    /// sets <see cref="BaseDialogViewModel.Result"/> (<see cref="Components.Services.DialogResult.Ok"/> to log in)
    /// before closing.
    /// </summary>
    public class ProfileLoginViewModel : BaseDialogViewModel
    {
        private Profile[] profiles;
        private Profile selectedProfile;
        private string password;

        /// <summary>
        /// Gets or sets the profiles to choose from.
        /// </summary>
        public Profile[] Profiles
        {
            get => profiles;
            set => SetProperty(ref profiles, value);
        }

        /// <summary>
        /// Gets or sets the chosen profile; choosing another one clears <see cref="Password"/>.
        /// </summary>
        public Profile SelectedProfile
        {
            get => selectedProfile;
            set
            {
                if (SetProperty(ref selectedProfile, value))
                {
                    Password = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the password typed for <see cref="SelectedProfile"/>.
        /// </summary>
        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }
    }
}
