using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// The application's <see cref="ILoadingService"/>: it keeps the running operations and shows the newest visible one
    /// in the progress popup (<see cref="IPopupService.ShowProgress"/>), hiding the popup when the last one ends.
    /// </summary>
    public class MobileLoadingService : ILoadingService
    {
        private readonly object syncRoot = new object();
        private readonly List<LoadingOperation> operations = new List<LoadingOperation>();
        private IPopupService popupService;
        private LoadingOperation shown;

        /// <summary>
        /// The popup service that shows the progress; resolved from IoC at first use.
        /// </summary>
        protected IPopupService PopupService => popupService ?? (popupService = IoC.Instance.Resolve<IPopupService>());

        /// <summary>
        /// The operations running now, oldest first (a copy).
        /// </summary>
        public IEnumerable<LoadingOperation> Operations
        {
            get
            {
                lock (syncRoot)
                    return operations.ToList();
            }
        }

        /// <inheritdoc/>
        public Task ExecuteOperationAsync(LoadingOperation operation, Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            return RunAsync(operation, () => Task.Run(action));
        }

        /// <inheritdoc/>
        public Task ExecuteOperationAsync(LoadingOperation operation, Func<Task> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            return RunAsync(operation, () => Task.Run(action));
        }

        /// <inheritdoc/>
        public async Task<T> ExecuteOperationAsync<T>(LoadingOperation operation, Func<T> func)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));

            T result = default;
            await RunAsync(operation, async () => result = await Task.Run(func).ConfigureAwait(false)).ConfigureAwait(false);
            return result;
        }

        /// <inheritdoc/>
        public async Task<T> ExecuteOperationAsync<T>(LoadingOperation operation, Func<Task<T>> func)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));

            T result = default;
            await RunAsync(operation, async () => result = await Task.Run(func).ConfigureAwait(false)).ConfigureAwait(false);
            return result;
        }

        /// <inheritdoc/>
        public void EndOperation(LoadingOperation operation)
        {
            if (operation == null)
                return;

            operation.IsCompleted = true;
            Remove(operation);
        }

        /// <summary>
        /// Adds <paramref name="operation"/>, runs the work, and removes the operation when the work is over, however it ends.
        /// </summary>
        private async Task RunAsync(LoadingOperation operation, Func<Task> work)
        {
            if (operation != null)
            {
                operation.IsCompleted = false;
                operation.StartTime = DateTime.Now;
                lock (syncRoot)
                    operations.Add(operation);
                // not awaited: a popup may complete its task only when it closes
                _ = UpdatePopupAsync();
            }

            try
            {
                await work().ConfigureAwait(false);
            }
            finally
            {
                if (operation != null)
                {
                    operation.IsCompleted = true;
                    Remove(operation);
                }
            }
        }

        private void Remove(LoadingOperation operation)
        {
            bool removed;
            lock (syncRoot)
                removed = operations.Remove(operation);
            if (removed)
                _ = UpdatePopupAsync();
        }

        /// <summary>
        /// Shows the newest operation that is not hidden, or hides the popup when there is none.
        /// </summary>
        private async Task UpdatePopupAsync()
        {
            LoadingOperation next;
            bool hide;
            lock (syncRoot)
            {
                next = operations.LastOrDefault(item => !item.Hidden && !item.IsCompleted);
                if (ReferenceEquals(next, shown))
                    return;
                hide = next == null;
                shown = next;
            }

            IPopupService popup = PopupService;
            if (popup == null)
                return;

            try
            {
                if (hide)
                    await popup.HideProgress().ConfigureAwait(false);
                else
                    await popup.ShowProgress(next).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // the popup is only a view of the operations: a failure to show it does not stop the work
            }
        }
    }
}
