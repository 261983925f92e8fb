using ObvaVex.Components.ViewModels;

namespace ObvaVex.Mobile.Views.BaseClasses
{
    /// <summary>
    /// A view without a page: appearing runs <see cref="OnAppear"/> on its view model and shows nothing.
    /// </summary>
    /// <typeparam name="TViewModel">The view model whose action the view runs.</typeparam>
    public abstract class FakeNavigableView<TViewModel> : INavigableView where TViewModel : class
    {
        /// <inheritdoc/>
        public string BindId { get; set; }

        /// <summary>
        /// The view model handed over by the last appearance.
        /// </summary>
        public TViewModel ViewModel { get; private set; }

        /// <inheritdoc/>
        public void Appear(INavigableViewModel viewModel)
        {
            ViewModel = viewModel as TViewModel;
            OnAppear();
        }

        /// <summary>
        /// Nothing to hide: the view shows nothing. <see cref="ViewModel"/> stays set for an action still running.
        /// </summary>
        public void Disappear()
        {
        }

        /// <summary>
        /// Runs the view model's action.
        /// </summary>
        protected abstract void OnAppear();
    }
}
