using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class LogManagementViewModel : BaseMobileNavigableViewModel
    {
        #region Lifecycle

        /// <summary>
        /// Shows the page and loads the presets and the data of the selected tab.
        /// </summary>
        public override void Appear()
        {
            base.Appear();
            InitializeData();
        }

        /// <summary>
        /// Stops the live trend refresh when the page goes away.
        /// </summary>
        public override void Release()
        {
            Cts?.Cancel();
            base.Release();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checks the device for new logs (when asked or not yet done), reloads the stored logs and rebuilds
        /// the table or the series of the selected page: <see cref="LoadAsync"/>, waited for.
        /// </summary>
        /// <param name="operation">The running loading operation.</param>
        private void Update(LoadingOperation operation)
        {
            LoadAsync(operation).GetAwaiter().GetResult();
        }

        #endregion
    }
}
