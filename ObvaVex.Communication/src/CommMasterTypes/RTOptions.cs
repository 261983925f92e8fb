/*
 * Runtime option identifiers, numbered as bytes from 0 upward in declaration order, so reordering
 * or inserting members changes their values. RTBreakTasksModes is shown through
 * LocalizedEnumConverter.
 */
using System.ComponentModel;

namespace ObvaVex.Communication.CommMasterTypes
{
    public enum RTOptions : byte
    {
        BreakTasksMode,
        ControllerFeatures,
        AltBaudrate,
        OemInfo,
        ReplyToBroadCast,
        TimeUTC,
        CommissioningCrc,
        DisableConfigCheckOnSerial,
        DisableBroadCastOnSerial,
        ContainerInfo,
        LastErrorInfo,
        SnapShotNumber,
        Signature,
        DefaultConnection,
        DeviceSign,
        IsDefaultApp,
        IsSafe
    }

    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum RTBreakTasksModes : byte
    {
        BreakOnlyInvolvedTasks,
        BreakAllTasks
    }
}
