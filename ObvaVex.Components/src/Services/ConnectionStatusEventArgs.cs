using System;

namespace ObvaVex.Components.Services
{
	/// <summary>
	/// Carries the device's new ability to connect to the internet.
	/// </summary>
	public class ConnectionStatusEventArgs : EventArgs
	{
		/// <summary>
		/// Whether the device can now connect to the internet.
		/// </summary>
		public bool IsConnected { get; }

		public ConnectionStatusEventArgs(bool isConnected)
		{
			IsConnected = isConnected;
		}
	}
}
