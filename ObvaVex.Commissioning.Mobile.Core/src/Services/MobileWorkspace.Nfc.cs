using ObvaVex.Commissioning.Mobile.DataModels.NFC;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.ViewModels;
using System;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// The state and handlers of the NFC load (<see cref="EnsureWorkspace"/>) that the other parts name.
    /// </summary>
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        /// <summary>
        /// The header of the NFC tag being loaded: <see cref="LoadWorkspaceNFC"/> stores it, <see cref="EnsureWorkspace"/> reads it.
        /// </summary>
        private NFCHeader nfcHeader;

        /// <summary>
        /// The second button of a load error in verbose debug mode: sends the diagnostic log (device info and the debug
        /// lines gathered so far) to the cloud, so that support can see why the load failed.
        /// </summary>
        private void ConfigDebugAccount()
        {
            UploadDiagnosticLog().ConfigureAwait(false);
        }

        /// <summary>
        /// The NFC manager read every section once: the monitoring runs, the load is completed.
        /// </summary>
        private void NFCManager_FirstMonitoringCompleted(object sender, EventArgs e)
        {
            if (sender is BaseNFCManager manager)
            {
                manager.FirstMonitoringCompleted -= NFCManager_FirstMonitoringCompleted;
            }
            FirstMonitoringCompleted = true;
            OnLoadCompleted();
        }

        /// <summary>
        /// The NFC manager started (<c>true</c>) or finished (<c>false</c>) writing to the tag.
        /// </summary>
        private void NfcManager_WriteStatusChanged(object sender, bool e)
        {
            WritePending = e;
        }
    }
}
