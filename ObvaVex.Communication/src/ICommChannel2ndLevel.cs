/*
 * A channel contract layered on another ICommChannel, exposed as BaseChannel. It adds header and
 * footer sizes, the received-message size, an execution delay and an address override.
 */
using System;

namespace ObvaVex.Communication
{
	public interface ICommChannel2ndLevel : ICommChannel, IDisposable
	{
		#region Properties

		ICommChannel BaseChannel { get; }

		Int32 HeaderSize { get; }

		Int32 FooterSize { get; }

		#endregion Properties

		#region Functions

		Int32 GetReceivedMessageSize();

		void SetExecutionDelay(Int32 exeDelay);

		void OverrideAddress(Int32 overrideAddress);

		#endregion Functions
	}
}
