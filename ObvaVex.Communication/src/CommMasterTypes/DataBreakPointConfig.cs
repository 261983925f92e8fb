/*
 * Packed data-breakpoint record: with Pack = 1 its fields total 4+2+1 = 7 bytes, matching
 * DataBreakPointConfigSize.
 */
using System;
using System.Runtime.InteropServices;

namespace ObvaVex.Communication.CommMasterTypes
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DataBreakPointConfig
	{
		public const Int32 DataBreakPointConfigSize = 7;

		public UInt32 Address;
		public UInt16 Length;
		public Byte Mask;
	}
}
