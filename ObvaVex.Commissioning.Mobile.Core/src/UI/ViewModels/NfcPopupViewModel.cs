/*
 * Drives one NFC read or write from a popup. Setting NfcRequest asks the shared NFC manager to
 * start the request, and the constructor subscribes to the manager's completion,
 * read-needed-before-write and project-changed events. Each completion handler stops the manager,
 * logs an analytics event, marks the request completed, hides the popup and raises
 * OperationCompleted. Because completion can come before Appear, the completed flag lets Appear
 * close the popup at once. Cancel stops the manager, runs CancelAction and clears the pending
 * request, while a separate project-changed handler, attached from Initialize to Release, shows a
 * message and closes the workspace.
 */
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.NFC.Events;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.Services;
using System;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class NfcPopupViewModel : CustomPopupViewModel
    {
        NfcRequest nfcRequest;

        public NfcRequest NfcRequest
        {
            get => nfcRequest;
            set
            {
                // The request starts only when SetProperty reports a new value, so assigning the
                // same value twice issues no second request.
                if (SetProperty(ref nfcRequest, value))
                {
                    // Any value other than Read or Write starts nothing on the manager.
                    switch (nfcRequest)
                    {
                        case NfcRequest.Read:
                            MobileWorkspace.Current.NfcManager.ReadRequest();
                            break;
                        case NfcRequest.Write:
                            MobileWorkspace.Current.NfcManager.WriteRequest();
                            break;
                    }
                }
            }
        }

        public Action CancelAction { get; set; }
        public event EventHandler OperationCompleted;

        // Set once the request is over: a tag already on the phone may end it before the popup is shown.
        volatile bool completed;

        /// <summary>
        /// Subscribes at construction rather than in Appear, so a tag handled before the popup is
        /// shown still counts; write and header-write completion share one handler.
        /// </summary>
        public NfcPopupViewModel()
        {
            CancelText = ApplicaStrings.Cancel;
            MobileWorkspace.Current.NfcManager.NfcReadDataCompleted += NfcService_NfcReadDataCompleted;
            MobileWorkspace.Current.NfcManager.NfcWriteCompleted += NfcService_NfcOperationCompleted;
            MobileWorkspace.Current.NfcManager.NfcWriteHeaderCompleted += NfcService_NfcOperationCompleted;
            MobileWorkspace.Current.NfcManager.NfcReadNeededBeforeWrite += NFCManager_NfcReadNeededBeforeWrite;
            MobileWorkspace.Current.NfcManager.ProjectChanged += NFCManager_ProjectChanged;
        }

        protected override void OnDispose()
        {
            MobileWorkspace.Current.NfcManager.NfcReadDataCompleted -= NfcService_NfcReadDataCompleted;
            MobileWorkspace.Current.NfcManager.NfcWriteCompleted -= NfcService_NfcOperationCompleted;
            MobileWorkspace.Current.NfcManager.NfcWriteHeaderCompleted -= NfcService_NfcOperationCompleted;
            MobileWorkspace.Current.NfcManager.NfcReadNeededBeforeWrite -= NFCManager_NfcReadNeededBeforeWrite;
            MobileWorkspace.Current.NfcManager.ProjectChanged -= NFCManager_ProjectChanged;
            base.OnDispose();
        }

        /// <summary>
        /// Removes the same handlers as OnDispose; removing a delegate that is no longer attached
        /// does nothing, so disappearing and then disposing is harmless.
        /// </summary>
        public override void Disappear()
        {
            MobileWorkspace.Current.NfcManager.NfcReadDataCompleted -= NfcService_NfcReadDataCompleted;
            MobileWorkspace.Current.NfcManager.NfcWriteCompleted -= NfcService_NfcOperationCompleted;
            MobileWorkspace.Current.NfcManager.NfcWriteHeaderCompleted -= NfcService_NfcOperationCompleted;
            MobileWorkspace.Current.NfcManager.NfcReadNeededBeforeWrite -= NFCManager_NfcReadNeededBeforeWrite;
            MobileWorkspace.Current.NfcManager.ProjectChanged -= NFCManager_ProjectChanged;
            base.Disappear();
        }

        /// <summary>
        /// Shows the popup; a popup whose request ended before it was shown leaves at once.
        /// </summary>
        public override void Appear()
        {
            base.Appear();
            if (completed)
                Disappear();
        }

        /// <summary>
        /// Stops the manager before CancelAction runs, and clears the pending request only after
        /// it.
        /// </summary>
        protected override void ExecuteOnCancel()
        {
            IoC.Instance.Resolve<BaseNFCManager>().Stop();
            CancelAction?.Invoke();
            MobileWorkspace.Current.NfcManager.ClearPendingRequest();
            base.ExecuteOnCancel();
        }

        /// <summary>
        /// Only an OK answer acts: this popup is cancelled, then a fresh popup from IoC is titled
        /// for reading and set to Read, which starts the read before it is shown.
        /// </summary>
        private void NFCManager_NfcReadNeededBeforeWrite(object sender, EventArgs e)
        {
            var alertResult = DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.DataHasChanged + ApplicaStrings.ANewReadIsRquired, ApplicaStrings.Error, DialogMessageType.Warning, DialogButton.OK));
            if (alertResult == DialogResult.Ok)
            {
                ExecuteOnCancel();
                var vm = IoC.Instance.Resolve<NfcPopupViewModel>();
                vm.Title = ApplicaStrings.ApproachNFCToRead;
                vm.NfcRequest = NfcRequest.Read;
                vm.Appear();
            }
        }

        /// <summary>
        /// The read bytes are dropped; a finished read ends the popup like any other operation.
        /// </summary>
        private void NfcService_NfcReadDataCompleted(object sender, byte[] e)
        {
            NfcService_NfcOperationCompleted(sender, EventArgs.Empty);
        }

        private void NfcService_NfcOperationCompleted(object sender, EventArgs e)
        {
            IoC.Instance.Resolve<BaseNFCManager>().Stop();
            // The event name carries the request, e.g. Read gives "Action_NFCRead_V2".
            IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent($"Action_NFC{NfcRequest}_V2");

            // Set before Disappear so an Appear that runs afterwards sees it and closes at once.
            completed = true;
            Disappear();
            OperationCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void NFCManager_ProjectChanged(object sender, NFCHeaderEventArg e)
        {
            NFCManager.ProjectChanged -= NFCManager_ProjectChanged;
            // A project change is treated as the end of the operation, passing null event
            // arguments.
            NfcService_NfcOperationCompleted(sender, null);
        }

        /// <summary>
        /// Shown, this popup covers the page below, which stops listening: from then on, until it leaves, the popup
        /// reports a tag of another project in its stead. A tag read before it covered the page is the page's to report.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            MobileWorkspace.Current.NfcManager.ProjectChanged += NFCManager_ProjectChangedReport;
        }

        /// <inheritdoc/>
        public override void Release()
        {
            MobileWorkspace.Current.NfcManager.ProjectChanged -= NFCManager_ProjectChangedReport;
            base.Release();
        }

        private void NFCManager_ProjectChangedReport(object sender, NFCHeaderEventArg e)
        {
            // Detaches itself before the dialog, so it reports at most once per Initialize; on OK
            // the workspace close is started but not awaited.
            MobileWorkspace.Current.NfcManager.ProjectChanged -= NFCManager_ProjectChangedReport;
            if (DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ProjectChanged, null, DialogMessageType.Information, DialogButton.OK)) == DialogResult.Ok)
                MobileWorkspace.Current.Close(true).ConfigureAwait(false);
        }
    }
}
