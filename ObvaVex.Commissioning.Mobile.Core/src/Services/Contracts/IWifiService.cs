/*
 * Exposes Wi-Fi state and a settings shortcut, with property change notifications.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    using System.ComponentModel;

    public interface IWifiService : INotifyPropertyChanging, INotifyPropertyChanged
    {
        bool IsWifiEnabled { get; }

        void NavigateToSettings();

        /// <summary>
        /// Connection is a method call while enablement is a property.
        /// </summary>
        bool IsWifiConnected();
    }
}
