using ObvaVex.Components.ViewModels;
using ObvaVex.Mobile.Views.Contracts;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses
{
    /// <summary>
    /// A page that the navigator shows for a view model: appearing binds the view model and hands the page to the
    /// <see cref="IMobileNavigator"/>; disappearing takes it off the navigation stack.
    /// </summary>
    public abstract class BaseNavigableContentPage : ContentPage, INavigableView, IIsDisappeared
    {
        /// <inheritdoc/>
        public string BindId { get; set; }

        /// <inheritdoc/>
        public bool IsDisappeared { get; private set; } = true;

        /// <summary>
        /// Set once the page has left its navigation stack, so a later <see cref="Disappear"/> pops nothing.
        /// </summary>
        internal bool IsClosed { get; set; }

        private readonly object syncRoot = new object();
        private bool appeared;
        private bool leaveWhenShown;

        /// <inheritdoc/>
        public virtual void Appear(INavigableViewModel viewModel)
        {
            // Already on screen for this view model: nothing to show again.
            if (!IsClosed && !IsDisappeared && BindingContext == viewModel)
                return;

            IsClosed = false;
            lock (syncRoot)
                appeared = !IsDisappeared;
            BindingContext = viewModel;
            IoC.Instance.Resolve<IMobileNavigator>()?.NavigateTo(this, viewModel?.IsModal ?? false);
        }

        /// <inheritdoc/>
        public virtual void Disappear()
        {
            if (IsClosed)
                return;

            IsClosed = true;
            // Asked to leave before its push has landed, the page leaves once it appears.
            lock (syncRoot)
            {
                if (!appeared)
                {
                    leaveWhenShown = true;
                    return;
                }
            }
            GoBack();
        }

        /// <summary>
        /// Takes the page off its navigation stack.
        /// </summary>
        private void GoBack() => IoC.Instance.Resolve<IMobileNavigator>()?.GoBack((BindingContext as INavigableViewModel)?.IsModal ?? false);

        /// <summary>
        /// Raises the appearing hooks by hand (the application coming back from sleep).
        /// </summary>
        public void ForcedOnAppearing() => OnAppearing();

        /// <summary>
        /// Raises the disappearing hooks by hand (the application going to sleep).
        /// </summary>
        public void ForcedOnDisappearing() => OnDisappearing();

        /// <inheritdoc/>
        protected override void OnAppearing()
        {
            IsDisappeared = false;
            base.OnAppearing();
            lock (syncRoot)
            {
                appeared = true;
                if (!leaveWhenShown)
                    return;
                leaveWhenShown = false;
            }
            IsClosed = true;
            Device.BeginInvokeOnMainThread(GoBack);
        }

        /// <inheritdoc/>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IsDisappeared = true;
        }
    }
}
