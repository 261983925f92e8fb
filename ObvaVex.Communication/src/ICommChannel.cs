using System;

namespace ObvaVex.Communication
{

	public enum ConnectionStatus
	{
		Connected,
		Disconnected
	}

	public interface ICommChannel : IDisposable
	{

		event EventHandler<ConnectionStatus> ConnectionStatusChanged;
		CommConfiguration Config { get; set; }

		#region Status Properties

		Int32 TransmissionSpeed { get; }

		Int32 SendTimeout { get; }

		Int32 ReceiveTimeout { get; }

		Int32 SendBufferSize { get; set; }

		Int32 ReceiveBufferSize { get; set; }

		Boolean Connected { get; }

		/// <summary>
		/// Number of bytes available to read which are not yet processed
		/// </summary>
		Int32 Available { get; }

		Int32 SendRetries { get; }

		/// <summary>
		/// Minimum timeout for incoming message processing
		/// </summary>
		Int32 MinReceiveTimeout { get; }

		/// <summary>
		/// Max frame buffer size, it depends on the communication flags
		/// </summary>
		Int32 DevMaxFrameBufferSize { get; set; }

		/// <summary>
		/// Number of connection retrier, it depends on the communication flags
		/// </summary>
		Int32 ConnectionRetryCount { get; }

		#endregion Properties

		#region Functions

		/// <summary>
		/// Connect to the device
		/// </summary>
		Err Connect();

		/// <summary>
		/// Disconnect from device
		/// </summary>
		Err Disconnect();

		void Reset();

		Err Send(Byte[] buffer, Func<Int32, Int32, Err> onProgress);

		Err Send(Byte[] buffer, Int32 offset, Int32 count, Func<Int32, Int32, Err> onProgress = null);

		Err Receive(Byte[] buffer, Int32 offset, Int32 count, Func<Int32, Int32, Err> onProgress = null);

		Err Receive(Byte[] buffer, Int32 count, Func<Int32, Int32, Err> onProgress);

		Err GetConfiguration(out Byte[] extraData);

		/// <summary>
		/// Dynamically adjust receive timeout
		/// </summary>
		/// <param name="timeoutMs">Timeout in milliseconds</param>
		void SetReceiveTimeout(Int32 timeoutMs);

		#endregion Functions
	}
}
