using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.Contracts;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// The application's <see cref="IDialogService"/>: messages and inputs are shown by the <see cref="IPopupService"/>
    /// on the UI thread, files are picked with the platform's file picker and handed on through the share sheet.
    /// The synchronous members wait for the user's answer off the UI thread (as the view models call them inside their
    /// loading operations); on it they cannot, and go on without it. A platform head overrides the file members where it has better ones.
    /// </summary>
    public class MobileDialogService : IMobileDialogService
    {
        private readonly ManualResetEventSlim awake = new ManualResetEventSlim(true);

        /// <summary>
        /// Creates the service.
        /// </summary>
        public MobileDialogService(IDispatcherService dispatcherService, ILoadingService loadingService, IPopupService popupService)
        {
            DispatcherService = dispatcherService;
            LoadingService = loadingService;
            PopupService = popupService;
        }

        /// <summary>
        /// Runs code on the UI thread.
        /// </summary>
        protected IDispatcherService DispatcherService { get; }

        /// <summary>
        /// Runs the loading operations.
        /// </summary>
        protected ILoadingService LoadingService { get; }

        /// <summary>
        /// Shows the popups.
        /// </summary>
        protected IPopupService PopupService { get; }

        /// <summary>
        /// Whether the application is in the background (the application sets it in OnSleep and clears it in OnResume).
        /// While it is set, <see cref="ExecuteForeground{T}(Func{T})"/> waits.
        /// </summary>
        public bool IsSleeping
        {
            get => !awake.IsSet;
            set
            {
                if (value)
                    awake.Reset();
                else
                    awake.Set();
            }
        }

        /// <inheritdoc/>
        public DialogResult ShowMessage(DialogMessageSettings settings)
        {
            return WaitPopup(() => PopupService.ShowMessage(settings), DialogResult.None);
        }

        /// <inheritdoc/>
        public Task ShowMessageAsync(DialogMessageSettings settings, int timeoutMillis)
        {
            return OnUiThread(() => PopupService.ShowMessageAsync(settings, timeoutMillis));
        }

        /// <inheritdoc/>
        public IDialog NonModalShowMessage(DialogMessageSettings settings)
        {
            var dialog = new NonModalDialog();
            OnUiThread(() => PopupService.ShowMessage(settings)).ContinueWith(task =>
            {
                dialog.Result = task.Status == TaskStatus.RanToCompletion ? task.Result : DialogResult.None;
            }, TaskScheduler.Default);
            return dialog;
        }

        /// <inheritdoc/>
        public DialogResult ShowTroubleshootingMessage(DialogTroubleshootingSettings settings)
        {
            WaitPopup(async () =>
            {
                await PopupService.ShowTroubleshootingMessage(settings).ConfigureAwait(false);
                return true;
            }, false);
            return DialogResult.Ok;
        }

        /// <inheritdoc/>
        public string RequestInput(DialogInputSettings settings)
        {
            return WaitPopup(() => PopupService.RequestInput(settings), null);
        }

        /// <inheritdoc/>
        public T[] SelectInput<T>(DialogInputSettings<T> settings)
        {
            return WaitPopup(() => PopupService.SelectInput(settings), null);
        }

        /// <summary>
        /// Asks the user to pick a file with the platform's file picker.
        /// </summary>
        /// <returns>The picked file's path, or null when the user cancels or the file has not the expected extension.</returns>
        public virtual string[] BrowseFile(DialogFileSettings settings)
        {
            FileResult result = ExecuteForeground(() => PickAsync(settings?.Title).GetAwaiter().GetResult());
            if (result == null || !HasExtension(result.FileName, settings?.DefaultExtension))
                return null;
            return new[] { result.FullPath };
        }

        /// <summary>
        /// Asks the user to pick a file with the platform's file picker.
        /// </summary>
        /// <param name="title">Dialog title</param>
        /// <param name="defaultFileName">Default file name (not used by the platform picker)</param>
        /// <param name="defaultExtension">The extension the file must have, e.g. "*.zip"; null for any.</param>
        /// <returns>The content and name of the file, or (null, null) when the user cancels or the extension is not the expected one.</returns>
        public virtual async Task<(Stream FileData, string FileName)> BrowseFile(string title, string defaultFileName, string defaultExtension)
        {
            while (IsSleeping)
                await Task.Run(() => awake.Wait()).ConfigureAwait(false);

            FileResult result = await PickAsync(title).ConfigureAwait(false);
            if (result == null || !HasExtension(result.FileName, defaultExtension))
                return (null, null);

            Stream stream = await result.OpenReadAsync().ConfigureAwait(false);
            return (stream, result.FileName);
        }

        /// <inheritdoc/>
        async Task<(Stream, string)> IMobileDialogService.BrowseFile(string title, string defaultFileName, string defaultExtension)
        {
            return await BrowseFile(title, defaultFileName, defaultExtension).ConfigureAwait(false);
        }

        /// <summary>
        /// Asks the user to choose a folder. The portable service has no folder chooser, so it gives null (as a
        /// canceled choice); the platform head overrides it.
        /// </summary>
        public virtual string BrowseFolder(string defaultFolderName = null)
        {
            return null;
        }

        /// <summary>
        /// Gives the path where a file is to be saved: on a phone there is no save dialog, so it is the default file name
        /// in the default directory (the application's data directory when none is given); the file is then handed on
        /// with <see cref="SaveFile(string[])"/>.
        /// </summary>
        public virtual string SaveFile(DialogFileSettings settings)
        {
            string directory = !string.IsNullOrEmpty(settings?.DefaultDirectory) ? settings.DefaultDirectory : FileSystem.AppDataDirectory;
            string name = !string.IsNullOrEmpty(settings?.DefaultFileName) ? Path.GetFileName(settings.DefaultFileName) : "export";
            string extension = settings?.DefaultExtension?.Replace("*", string.Empty);
            if (!string.IsNullOrEmpty(extension) && !name.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                name += extension.StartsWith(".") ? extension : "." + extension;

            Directory.CreateDirectory(directory);
            return Path.Combine(directory, name);
        }

        /// <summary>
        /// Hands the files at <paramref name="path"/> to the platform's share sheet, where the user saves or sends them.
        /// </summary>
        /// <returns><c>true</c> if the share sheet was shown; <c>false</c> when no file exists or it could not be shown.</returns>
        public virtual async Task<bool> SaveFile(params string[] path)
        {
            string[] files = (path ?? new string[0]).Where(item => !string.IsNullOrEmpty(item) && File.Exists(item)).ToArray();
            if (files.Length == 0)
                return false;

            try
            {
                if (files.Length == 1)
                {
                    await Share.RequestAsync(new ShareFileRequest(Path.GetFileName(files[0]), new ShareFile(files[0]))).ConfigureAwait(false);
                }
                else
                {
                    await Share.RequestAsync(new ShareMultipleFilesRequest(files.Select(file => new ShareFile(file)).ToList())).ConfigureAwait(false);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Shows a cancelable progress popup for an operation whose caller reports the progress and ends it with
        /// <see cref="ILoadingService.EndOperation"/>; canceling it calls <see cref="BeginLoadingOperationSettings.OnCancel"/>.
        /// </summary>
        public LoadingOperation BeginLoadingOperation(BeginLoadingOperationSettings settings)
        {
            var operation = new LoadingOperation(settings?.Message) { Cancelable = settings?.OnCancel != null };
            if (settings?.OnCancel != null)
                operation.Cancelled += (sender, args) => settings.OnCancel();

            var ended = new TaskCompletionSource<bool>();
            operation.PropertyChanged += (sender, args) =>
            {
                if (operation.IsCompleted || operation.IsCanceled)
                    ended.TrySetResult(true);
            };

            if (LoadingService != null)
                _ = LoadingService.ExecuteOperationAsync(operation, () => ended.Task);
            else
                _ = OnUiThread(() => PopupService.ShowProgress(operation));
            return operation;
        }

        /// <inheritdoc/>
        public bool StillOpen(LoadingOperation operation)
        {
            return operation != null && !operation.IsCanceled && !operation.IsCompleted;
        }

        /// <summary>
        /// Waits while the application is in the background, then runs <paramref name="func"/> on the calling thread.
        /// </summary>
        protected T ExecuteForeground<T>(Func<T> func)
        {
            awake.Wait();
            return func();
        }

        /// <summary>
        /// Waits while the application is in the background, then runs <paramref name="action"/> on the calling thread.
        /// </summary>
        protected void ExecuteForeground(Action action)
        {
            awake.Wait();
            action();
        }

        /// <summary>
        /// Starts a popup on the UI thread and gives its task.
        /// </summary>
        private Task<T> OnUiThread<T>(Func<Task<T>> popup)
        {
            if (DispatcherService == null)
                return popup();

            var source = new TaskCompletionSource<T>();
            DispatcherService.ExecuteOnUiThreadAsync(async () =>
            {
                try
                {
                    source.TrySetResult(await popup());
                }
                catch (Exception exception)
                {
                    source.TrySetException(exception);
                }
            });
            return source.Task;
        }

        private Task OnUiThread(Func<Task> popup)
        {
            return OnUiThread(async () =>
            {
                await popup();
                return true;
            });
        }

        /// <summary>
        /// Shows a popup on the UI thread (once the application is in the foreground) and waits for its answer.
        /// Called on the UI thread, which the popup needs, it shows the popup and returns the fallback at once.
        /// </summary>
        private T WaitPopup<T>(Func<Task<T>> popup, T fallback)
        {
            awake.Wait();
            if (DispatcherService is ObvaVex.Mobile.Services.MobileDispatcherService dispatcher && dispatcher.CheckAccess())
            {
                _ = OnUiThread(popup);
                return fallback;
            }
            try
            {
                return OnUiThread(popup).GetAwaiter().GetResult();
            }
            catch (OperationCanceledException)
            {
                return fallback;
            }
        }

        private static Task<FileResult> PickAsync(string title)
        {
            return FilePicker.PickAsync(new PickOptions { PickerTitle = title });
        }

        private static bool HasExtension(string fileName, string pattern)
        {
            string extension = pattern?.Replace("*", string.Empty);
            if (string.IsNullOrWhiteSpace(extension))
                return true;
            if (!extension.StartsWith("."))
                extension = "." + extension;
            return string.Equals(Path.GetExtension(fileName), extension, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A message shown without waiting; its result is set when the user answers.
        /// </summary>
        private class NonModalDialog : IDialog
        {
            public DialogResult Result { get; set; } = DialogResult.None;

            public void AppearForeground()
            {
            }

            public void Disappear()
            {
            }
        }
    }
}
