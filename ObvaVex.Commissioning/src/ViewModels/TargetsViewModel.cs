using System;
using ObvaVex.Components.ViewModels;
using ObvaVex.Targeting.Services;

namespace ObvaVex.Commissioning.ViewModels
{
    /// <summary>
    /// The targets of the application: it loads them into the registered <see cref="ITargetsManager"/> and releases them.
    /// </summary>
    /// <seealso cref="ObvaVex.Components.ViewModels.BaseViewModel" />
    public class TargetsViewModel : BaseViewModel
    {
        private ITargetsManager targetsManager;

        /// <summary>
        /// The registered <see cref="ITargetsManager"/>.
        /// </summary>
        public ITargetsManager TargetsManager => targetsManager ?? (targetsManager = IoC.Instance.Resolve<ITargetsManager>());

        /// <summary>
        /// Loads the targets of <paramref name="filePath"/> (and the default targets beside it) into <see cref="TargetsManager"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">No <see cref="ITargetsManager"/> is registered.</exception>
        public void Initialize(string filePath)
        {
            ITargetsManager manager = TargetsManager;
            if (manager == null)
                throw new InvalidOperationException($"No {nameof(ITargetsManager)} is registered.");

            manager.Initialize(filePath);
            OnPropertyChanged(nameof(TargetsManager));
        }

        /// <summary>
        /// Saves and releases the targets of <see cref="TargetsManager"/>; with no manager registered there is nothing to release.
        /// </summary>
        public void Deinitialize()
        {
            TargetsManager?.Deinitialize();
        }
    }
}
