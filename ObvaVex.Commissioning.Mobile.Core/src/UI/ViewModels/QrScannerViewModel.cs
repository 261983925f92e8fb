/*
 * Holds state for a QR scanning screen and lets another thread wait for its outcome. Code waiting
 * on ManualResetEvent is released when a Result is assigned or when the view model is disposed, so
 * the waiter wakes whether or not anything was scanned.
 */
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using System.Threading;
using ObvaVex.Commissioning.Mobile.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class QrScannerViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Null until a scan is assigned; holds the scanned text and a validity flag.
        /// </summary>
        private (string url, bool valid)? result;
        private bool isPermissionGranted;


        public (string url, bool valid)? Result
        {
            get { return result; }
            set { 
                SetProperty(ref result, value);
                ManualResetEvent?.Set();
            }
        }

        public bool IsButtonVisible => !string.IsNullOrWhiteSpace(ButtonText);

        public string ButtonText { get; set; }

        public bool CheckPermissionGranted { get; set; }

        public bool IsPermissionGranted
        {
            get { return isPermissionGranted; }
            set { SetProperty(ref isPermissionGranted, value); }
        }

        protected override void OnDispose()
        {
            ManualResetEvent?.Set();
            base.OnDispose();        
        }

        /// <summary>
        /// Starts unsignaled; once set by Result or by disposal it stays set, because a
        /// manual-reset event is not cleared by the threads that wait on it.
        /// </summary>
        public ManualResetEvent ManualResetEvent { get; set; } = new ManualResetEvent(false);
    }
}
