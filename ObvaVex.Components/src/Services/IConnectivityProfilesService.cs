
namespace ObvaVex.Components.Services
{
	/// <summary>
	/// Tells which kinds of network connection the device has now (a platform-dependent service).
	/// </summary>
	public interface IConnectivityProfilesService
	{
		/// <summary>
		/// Whether a Wi-Fi connection is available.
		/// </summary>
		bool IsWifiConnectionAvailable();

		/// <summary>
		/// Whether a cellular connection is available.
		/// </summary>
		bool IsCellularConnectionAvailable();
	}
}
