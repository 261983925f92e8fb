/*
 * Two encapsulation-forcing options, held both as a packed struct of booleans and as bit flags 1
 * and 2 that can be combined in one byte.
 */
using System;
using System.Runtime.InteropServices;

namespace ObvaVex.Communication.CommMasterTypes
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ExtraData
    {
        public Boolean ForceModbusEncapsulation;
        public Boolean ForceFramesEncapsulation;
    }

    [Flags]
    public enum ExtraDataFlags : byte
    {
        ExtraDataForceModbusEncapsulationFlag = 1,
        ExtraDataForceFramesEncapsulationFlag = 2,
    }
}
