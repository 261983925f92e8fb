/*
 * Shows each dialog as a popup page on the UI thread and, for dialogs that answer, holds the
 * caller until the dialog closes. Every waiting method creates an unset ManualResetEvent and gives
 * it to the view model, and in SelectInput also to the view. It then passes the event to
 * ShowAndWaitAsync, which pushes the view and awaits the event; the answer is read from the view
 * model or the view afterwards. A cancellation token, where one is passed, removes the popup and
 * sets the event. The progress dialog instead keeps one shared view, guarded by a lock and a hide
 * counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Red;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Commissioning.Mobile.UI.Views.Popups;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Services;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Shows the application's dialogs: each call builds the dialog's view model, pushes its popup view and, for the
    /// dialogs that answer, waits until the view signals the view model's event and returns the view model's result.
    /// </summary>
    public class PopupService : IPopupService
    {
        /// <summary>
        /// Guards progressView and progressHides, which ShowProgress and HideProgress touch from
        /// different threads. The popup stack itself is only changed on the UI thread, outside the
        /// lock.
        /// </summary>
        private readonly object progressLock = new object();
        private ProgressDialogView progressView;
        /// <summary>
        /// Counts HideProgress calls. ShowProgress compares it before and after switching threads
        /// to tell whether a hide came in between.
        /// </summary>
        private int progressHides;

        #region Parameters

        /// <inheritdoc/>
        public Task EditParam(Parameter parameter, Func<Task> onOK = null)
        {
            // The checks run in order, so a parameter listed by MultistateService gets the
            // multistate dialog whatever its data kind. A null parameter gives DataKind.None, and
            // a missing service counts as no multistate.
            ManualResetEvent done = new ManualResetEvent(false);
            DataKind kind = parameter?.DataKind ?? DataKind.None;
            bool multistate = parameter != null && (IoC.Instance.Resolve<MultistateService>()?.HasMultistate(parameter.Name) ?? false);

            if (multistate)
                return ShowAndWaitAsync(() => new MultistateParameterDialogView(), new MultistateParameterDialogViewModel(parameter, onOK, done), done);
            // Each group joins the short and long forms of a kind, e.g. DATE | LDATE, so either
            // form picks the same dialog.
            if (kind.MatchWith(DataKind.BOOL))
                return ShowAndWaitAsync(() => new BoolParameterDialogView(), new BoolParameterDialogViewModel(parameter, onOK, done), done);
            if (kind.MatchWith(DataKind.DATE | DataKind.LDATE))
                return ShowAndWaitAsync(() => new DateParameterDialogView(), new DateParameterDialogViewModel(parameter, onOK, done), done);
            if (kind.MatchWith(DataKind.DT | DataKind.LDT))
                return ShowAndWaitAsync(() => new DateTimeParameterDialogView(), new DateTimeParameterDialogViewModel(parameter, onOK, done), done);
            if (kind.MatchWith(DataKind.TOD | DataKind.LTOD))
                return ShowAndWaitAsync(() => new TimeParameterDialogView(), new TimeParameterDialogViewModel(parameter, onOK, done), done);
            if (kind.MatchWith(DataKind.TIME | DataKind.LTIME))
                return ShowAndWaitAsync(() => new DurationParameterDialogView(), new DurationParameterDialogViewModel(parameter, onOK, done), done);
            if (kind.MatchWith(DataKind.STRING | DataKind.WSTRING | DataKind.CHAR | DataKind.WCHAR))
                return ShowAndWaitAsync(() => new TextParameterDialogView(), new TextParameterDialogViewModel(parameter, onOK, done), done);
            // Any kind that matches none of the groups above gets the numeric dialog.
            return ShowAndWaitAsync(() => new NumericParameterDialogView(), new NumericParameterDialogViewModel(parameter, onOK, done), done);
        }

        #endregion

        #region Messages

        /// <inheritdoc/>
        public Task ShowAlarm(AlarmInfoModel alarmInfo)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            // The alarm dialog waits until it is closed but returns no answer.
            return ShowAndWaitAsync(() => new AlarmInfoDialogView(), new AlarmInfoDialogViewModel(alarmInfo, done), done);
        }

        /// <inheritdoc/>
        public async Task<bool?> ConfirmChanges(string title, string subtitle1, string subtitle2, IEnumerable<string> elements1, IEnumerable<string> elements2, DialogButton dialogButton = DialogButton.OkCancel)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new ConfirmChangesDialogViewModel(title, subtitle1, subtitle2, elements1, elements2, dialogButton, done);
            // The view model's Result is read only after the event is set, so it holds whatever
            // the dialog stored before closing.
            await ShowAndWaitAsync(() => new ConfirmChangesDialogView(), viewModel, done);
            return viewModel.Result;
        }

        /// <inheritdoc/>
        public async Task<DialogResult> ShowMessage(DialogMessageSettings settings)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new ShowMessageViewModel(settings, done);
            // A null settings object gives a null token, which ShowAndWaitAsync treats as
            // CancellationToken.None. The message then waits only for the user.
            await ShowAndWaitAsync(() => new ShowMessageView(), viewModel, done, settings?.Token);
            return viewModel.Result;
        }

        /// <inheritdoc/>
        public async Task ShowMessageAsync(DialogMessageSettings settings, int timeoutMilliseconds = 2000)
        {
            // This message does not wait for an answer: it is pushed, left up for
            // timeoutMilliseconds (2000 by default), then removed. The view is assigned inside the
            // UI-thread action, which has finished by the time the delay starts.
            PopupPage view = null;
            await OnUiThreadAsync(async () =>
            {
                view = new ShowMessageAsyncView { BindingContext = new ShowMessageAsyncViewModel(settings) };
                await PopupNavigation.Instance.PushAsync(view);
            });

            await Task.Delay(timeoutMilliseconds);
            // CloseAsync checks the popup stack first, so a message the user already dismissed is
            // not removed twice.
            await CloseAsync(view);
        }

        /// <inheritdoc/>
        public Task ShowTroubleshootingMessage(DialogTroubleshootingSettings settings)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            return ShowAndWaitAsync(() => new ShowTroubleshootingMessageView(), new ShowTroubleshootingMessageViewModel(settings, done), done, settings?.Token);
        }

        /// <inheritdoc/>
        public async Task<DialogResult> ShowFirmwareUpdate(DialogFirmwareUpdateSettings settings)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new ShowFirmwareUpdateViewModel(settings, done);
            await ShowAndWaitAsync(() => new ShowFirmwareUpdateView(), viewModel, done);
            return viewModel.Result;
        }

        /// <inheritdoc/>
        public async Task<DialogResult> ShowSetDateNotify(DialogConfirmSettings settings, bool warningOnly = false)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new ShowSetDateNotifyViewModel(settings, done, warningOnly);
            await ShowAndWaitAsync(() => new ShowSetDateNotifyView(), viewModel, done);
            return viewModel.Result;
        }

        /// <inheritdoc/>
        public Task AcceptMessage(string title, List<Func<string>> elements)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            return ShowAndWaitAsync(() => new AcceptMessageView(), new AcceptMessageViewModel(title, elements, done), done);
        }

        /// <inheritdoc/>
        public async Task<bool> ShowNFCWriteNotify()
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new ShowNFCWriteNotifyViewModel(done);
            await ShowAndWaitAsync(() => new ShowNFCWriteNotifyView(), viewModel, done);
            // This dialog answers with the view model's IsChecked flag rather than a Result
            // property.
            return viewModel.IsChecked;
        }

        #endregion

        #region Progress

        /// <inheritdoc/>
        public Task ShowProgress(LoadingOperation operation)
        {
            // The hide count is taken on the calling thread before the hop to the UI thread.
            // Example: the count is 3 here, then HideProgress runs before the UI action and raises
            // it to 4. The action sees 4 != 3 and shows nothing.
            int hides;
            lock (progressLock)
                hides = progressHides;

            return OnUiThreadAsync(async () =>
            {
                ProgressDialogView view;
                lock (progressLock)
                {
                    // a hide that came since this call, or an operation already over, wins: nothing is shown
                    if (hides != progressHides || operation?.IsCompleted == true)
                        return;
                    // Only one progress view exists at a time. A later ShowProgress updates the
                    // existing view model with its operation instead of stacking a second popup.
                    view = progressView;
                    if (view == null)
                        progressView = view = new ProgressDialogView { BindingContext = new ProgressDialogViewModel(operation) };
                    else
                        view.ViewModel?.Update(operation);
                }

                // The push happens outside the lock, since an await cannot sit inside a lock. The
                // stack check keeps a view that is already shown from being pushed again.
                if (!PopupNavigation.Instance.PopupStack.Contains(view))
                    await PopupNavigation.Instance.PushAsync(view);
            });
        }

        /// <inheritdoc/>
        public Task HideProgress()
        {
            // Clearing progressView and raising the counter under the lock makes any pending
            // ShowProgress give up. It also makes the next ShowProgress build a new view.
            ProgressDialogView view;
            lock (progressLock)
            {
                view = progressView;
                progressView = null;
                progressHides++;
            }

            // With no progress view shown, view is null and CloseAsync returns a completed task.
            return CloseAsync(view);
        }

        #endregion

        #region Inputs

        /// <inheritdoc/>
        public async Task<Extent> ShowLimits(Extent init)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new CustomLimitsDialogViewModel(init, done);
            await ShowAndWaitAsync(() => new CustomLimitsDialogView(), viewModel, done);
            return viewModel.Result;
        }

        /// <inheritdoc/>
        public async Task<(string, ExportType, (DateTime, DateTime)?)?> ShowExport(ExportRequest request)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new ExportDialogViewModel(request, done);
            await ShowAndWaitAsync(() => new ExportDialogView(), viewModel, done);
            // The answer is a nullable tuple of a string, an export type and an optional date
            // range, taken as the view model left it when the dialog closed.
            return viewModel.Result;
        }

        /// <inheritdoc/>
        public async Task<string> RequestInput(DialogInputSettings settings)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new RequestInputDialogViewModel(settings, done);
            await ShowAndWaitAsync(() => new RequestInputDialogView(), viewModel, done, settings?.Token);
            return viewModel.Result;
        }

        /// <inheritdoc/>
        public async Task<int?> RequestInteger(DialogInputIntegerSettings settings)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new RequestIntegerDialogViewModel(settings, done);
            await ShowAndWaitAsync(() => new RequestIntegerDialogView(), viewModel, done);
            return viewModel.Result;
        }

        /// <inheritdoc/>
        public async Task<T[]> SelectInput<T>(DialogInputSettings<T> settings)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new SelectInputDialogViewModel<T>(settings, done);
            SelectInputDialogView view = null;
            // The view is captured through the factory lambda because this dialog's answer comes
            // from the view's Result, not the view model's; the view also receives the event. A
            // null Result gives a null array; otherwise each item is cast to T.
            await ShowAndWaitAsync(() => view = new SelectInputDialogView { ManualResetEvent = done, MultiSelect = viewModel.MultiSelect }, viewModel, done, settings?.Token);
            return view?.Result?.Cast<T>().ToArray();
        }

        /// <inheritdoc/>
        public async Task<string> ShowHSLSliders(string title, string defaultColor, bool showAlpha)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new ShowHSLSlidersViewModel(title, defaultColor, showAlpha, done);
            await ShowAndWaitAsync(() => new ShowHSLSlidersView(), viewModel, done);
            return viewModel.Result;
        }

        /// <inheritdoc/>
        public async Task<Dictionary<string, bool>> RequestMultipleCheckbox(string message, string title, Dictionary<string, bool> checkboxDatas)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new RequestMultipleCheckboxViewModel(message, title, checkboxDatas, done);
            await ShowAndWaitAsync(() => new RequestMultipleCheckboxView(), viewModel, done);
            return viewModel.Result;
        }

        /// <inheritdoc/>
        public async Task<List<string>> RequestMultipleInput(string message, string title, List<EntryInputData> entryInputDatas)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new RequestMultipleInputViewModel(message, title, entryInputDatas, done);
            await ShowAndWaitAsync(() => new RequestMultipleInputView(), viewModel, done);
            return viewModel.Result;
        }

        /// <inheritdoc/>
        public async Task<List<string>> RequestMultipleInput(string message, string title, string label, string sourceIcon, List<EntryInputData> entryInputDatas)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new RequestMultipleInputIoTViewModel(message, title, label, sourceIcon, entryInputDatas, done);
            await ShowAndWaitAsync(() => new RequestMultipleInputIoTView(), viewModel, done);
            return viewModel.Result;
        }

        /// <inheritdoc/>
        public async Task<(string valueReturn, bool emailselected)?> RequestCustomInput(string message, string title, string subtitle1, string subtitle2)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new RequestCustomInputViewModel(message, title, subtitle1, subtitle2, done);
            await ShowAndWaitAsync(() => new RequestCustomInputView(), viewModel, done);
            return viewModel.Result;
        }

        /// <inheritdoc/>
        public async Task<(string plant, string community)?> CustomRequest(string message, string title, List<Usercommunitiestree> nodes)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new CustomRequestViewModel(message, title, nodes, done);
            await ShowAndWaitAsync(() => new CustomRequestView(), viewModel, done);
            return viewModel.Result;
        }

        /// <inheritdoc/>
        public async Task<(List<string>, bool gateway)?> RequestNewGateway(string message, string title, List<EntryInputData> entryInputDatas)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new RequestNewGatewayViewModel(message, title, entryInputDatas, done);
            // Unlike the settings-based dialogs, the cancellation token here comes from the view
            // model itself.
            await ShowAndWaitAsync(() => new RequestNewGatewayView(), viewModel, done, viewModel.Token);
            return viewModel.Result;
        }

        /// <inheritdoc/>
        public async Task<(RedModel model, string description, bool rescan)?> RequestNewRedUnit(IEnumerable<RedModel> models, RedModel preSelected = null)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            var viewModel = new NewRedUnitDialogViewModel(models, preSelected, done);
            await ShowAndWaitAsync(() => new NewRedUnitDialogView(), viewModel, done);
            return viewModel.Result;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Creates the view on the UI thread, binds it to <paramref name="viewModel"/>, pushes it and waits until
        /// <paramref name="done"/> is set (the view sets it when it closes). A cancelled <paramref name="token"/> closes
        /// the view and ends the wait.
        /// </summary>
        private async Task ShowAndWaitAsync(Func<PopupPage> createView, object viewModel, ManualResetEvent done, CancellationToken? token = null)
        {
            // The view is set inside the UI-thread action. It is known once that await finishes,
            // before the cancellation callback is registered.
            PopupPage view = null;
            await OnUiThreadAsync(async () =>
            {
                view = createView();
                view.BindingContext = viewModel;
                await PopupNavigation.Instance.PushAsync(view);
            });

            // With no token, CancellationToken.None is used. Its registration never fires, so only
            // the dialog can end the wait.
            CancellationToken cancellation = token ?? CancellationToken.None;
            // On cancellation the popup is removed and then the event is set. ContinueWith runs
            // whether the close succeeded or failed, so the wait still ends. A token that is
            // already cancelled runs the callback at once during Register. Disposing the
            // registration after the wait stops a later cancellation from touching the closed
            // view.
            using (cancellation.Register(() => CloseAsync(view).ContinueWith(t => done.Set())))
            {
                await done.WaitOneAsync();
            }
        }

        /// <summary>
        /// Removes <paramref name="view"/> from the popup stack if it is still there.
        /// </summary>
        private static Task CloseAsync(PopupPage view)
        {
            if (view == null)
                return Task.CompletedTask;

            return OnUiThreadAsync(async () =>
            {
                // The stack check lets a view be closed more than once. A view already removed by
                // the user, by a cancellation or by an earlier close is skipped.
                if (PopupNavigation.Instance.PopupStack.Contains(view))
                    await PopupNavigation.Instance.RemovePageAsync(view, true);
            });
        }

        /// <summary>
        /// Runs <paramref name="action"/> on the UI thread through the dispatcher service (Xamarin.Forms' main thread when
        /// none is registered).
        /// </summary>
        private static Task OnUiThreadAsync(Func<Task> action)
        {
            // The service is resolved on every call rather than cached, so a dispatcher registered
            // after this service was created is still used.
            IDispatcherService dispatcher = IoC.Instance.Resolve<IDispatcherService>();
            return dispatcher != null ? dispatcher.ExecuteOnUiThreadAsync(action) : Device.InvokeOnMainThreadAsync(action);
        }

        #endregion
    }
}
