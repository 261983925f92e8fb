/*
 * Fixed 22-byte breakpoint record: Pack = 1 removes padding, so the seven fields add up to
 * 2+4+2+4+4+4+2 = 22 bytes, which matches BreakPointConfigSize.
 */
using System;
using System.Runtime.InteropServices;

namespace ObvaVex.Communication.CommMasterTypes
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BreakPointConfig
	{
		public const Int32 BreakPointConfigSize = 22;

		public UInt16 PouId;
		public UInt32 Offset;
		public UInt16 Condition;
		public UInt32 Hit;
		public UInt32 TaskId;
		public UInt32 InstanceId;
		public UInt16 ConditionLength;
	};
}
