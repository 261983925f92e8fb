/*
 * Runs the NFC manager's pending request inside a loading operation whenever the base adapter asks
 * for pending requests to be processed. The loading service is resolved from the IoC container on
 * first use. An executing flag stops a second run from starting while one is still in progress.
 */
using System;
using ObvaVex.Commissioning.Mobile.NFC;
using Xamarin.Forms;
using ObvaVex.Components.Services;
using ObvaVex.Commissioning.Mobile.Resources;
using BaseNFCManager = ObvaVex.Commissioning.Mobile.NFC.BaseNFCManager;

namespace ObvaVex.Commissioning.Mobile.Droid.NFC
{
    public class SToneNFC : ObvaVex.Mobile.NFC.BaseNFCAdapter
    {
        readonly BaseNFCManager nfcManager;

        private ILoadingService loadingService;
        public ILoadingService LoadingService =>
            loadingService ?? (loadingService = ObvaVex.IoC.Instance.Resolve<ILoadingService>());

        bool executing;

        public SToneNFC(BaseNFCManager nfcManager)
        {
            if (nfcManager == null)
                throw new ArgumentNullException(nameof(nfcManager));

            this.nfcManager = nfcManager;
        }

        protected override void ProcessNfcPendigRequests()
        {
            // Nothing is shown or run while the manager is paused.
            if (!nfcManager.IsPaused)
            {
                var loadOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 100);

                // The returned task is not awaited, so this method returns before the request
                // finishes.
                LoadingService.ExecuteOperationAsync(loadOperation, async () =>
                {   
                    if(executing)
                    {
                        return;
                    }
                    executing = true;
                    try
                    {
                        // Only a request that exists and has not yet been performed is run, and
                        // the same loading operation is passed to ManageRequest.
                        if (nfcManager.PendingRequest != null && !nfcManager.PendingRequestAlreadyPerformed())
                        {
                            await nfcManager.ManageRequest(loadOperation);
                        }
                    }
                    finally
                    {
                        // The flag is reset in finally, so an exception from ManageRequest does
                        // not block every later run.
                        executing = false;
                    }
                });
            }
        }
    }
}
