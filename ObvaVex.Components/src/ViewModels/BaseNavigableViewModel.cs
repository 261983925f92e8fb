using System;
using System.Collections.Generic;
using ObvaVex.Components.Input;
using ObvaVex.Components.Services;

namespace ObvaVex.Components.ViewModels
{
    /// <summary>
    /// Base class of the view models that have a view: <see cref="Appear"/> and <see cref="Disappear"/> go through the
    /// <see cref="Navigator"/>. It gives access to the application's services, resolved through IoC when first read,
    /// and keeps the keyboard shortcuts that its view hands over to <see cref="ExecuteKeyboardAction"/>.
    /// </summary>
    /// <seealso cref="ObvaVex.Components.ViewModels.BaseViewModel" />
    /// <seealso cref="ObvaVex.Components.ViewModels.INavigableViewModel" />
    public class BaseNavigableViewModel : BaseViewModel, INavigableViewModel
    {
        private readonly Dictionary<(InputKey, ModifierKey), Action> keyboardActions = new Dictionary<(InputKey, ModifierKey), Action>();

        private IDialogService dialogService;
        private IDispatcherService dispatcherService;
        private IPlatformService platformService;
        private IRegistryService registryService;

        /// <inheritdoc/>
        public string BindId { get; set; }

        /// <inheritdoc/>
        public bool IsModal { get; set; }

        /// <summary>
        /// The registered <see cref="IDialogService"/>.
        /// </summary>
        public IDialogService DialogService => dialogService ?? (dialogService = IoC.Instance.Resolve<IDialogService>());

        /// <summary>
        /// The registered <see cref="IDispatcherService"/>.
        /// </summary>
        public IDispatcherService DispatcherService => dispatcherService ?? (dispatcherService = IoC.Instance.Resolve<IDispatcherService>());

        /// <summary>
        /// The registered <see cref="IPlatformService"/>.
        /// </summary>
        public IPlatformService PlatformService => platformService ?? (platformService = IoC.Instance.Resolve<IPlatformService>());

        /// <summary>
        /// The registered <see cref="IRegistryService"/>.
        /// </summary>
        public IRegistryService RegistryService => registryService ?? (registryService = IoC.Instance.Resolve<IRegistryService>());

        /// <summary>
        /// Shows the view of this view model through the <see cref="Navigator"/>.
        /// </summary>
        public virtual void Appear()
        {
            Navigator.Instance.Appear(this);
        }

        /// <summary>
        /// Hides the view of this view model through the <see cref="Navigator"/>.
        /// </summary>
        public virtual void Disappear()
        {
            Navigator.Instance.Disappear(this);
        }

        /// <summary>
        /// Runs the action that <see cref="AddKeyboardAction"/> tied to <paramref name="key"/> pressed with <paramref name="modifiers"/>.
        /// </summary>
        /// <returns><c>true</c> if there was one.</returns>
        public bool ExecuteKeyboardAction(InputKey key, ModifierKey modifiers)
        {
            Action action;
            lock (keyboardActions)
            {
                if (!keyboardActions.TryGetValue((key, modifiers), out action))
                    return false;
            }

            action();
            return true;
        }

        /// <summary>
        /// Ties <paramref name="action"/> to <paramref name="key"/> pressed with <paramref name="modifiers"/>, replacing the action tied before.
        /// </summary>
        protected void AddKeyboardAction(InputKey key, ModifierKey modifiers, Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            lock (keyboardActions)
                keyboardActions[(key, modifiers)] = action;
        }
    }
}
