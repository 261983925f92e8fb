using System;
using ObvaVex.Components.Entities;
using Plugin.BluetoothLE;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// A BLE device found by the scan of the connection page, kept up to date by its later advertisements.
    /// </summary>
    public class CustomBleScanResult : NotificableEntity
    {
        private IScanResult result;
        private DateTime lastSeen;

        /// <summary>
        /// The last advertisement of the device.
        /// </summary>
        public IScanResult Result
        {
            get => result;
            private set
            {
                SetProperty(ref result, value);
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// The advertised name of the device.
        /// </summary>
        public string Name => Result?.AdvertisementData?.LocalName ?? Result?.Device?.Name;

        /// <summary>
        /// When the last advertisement came (UTC).
        /// </summary>
        public DateTime LastSeen
        {
            get => lastSeen;
            private set => SetProperty(ref lastSeen, value);
        }

        public CustomBleScanResult(IScanResult result)
        {
            Update(result);
        }

        /// <summary>
        /// Takes a newer advertisement of the same device.
        /// </summary>
        public void Update(IScanResult result)
        {
            Result = result;
            LastSeen = DateTime.UtcNow;
        }
    }
}
