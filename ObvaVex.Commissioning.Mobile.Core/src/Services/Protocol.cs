/*
 * Declares the device families the app talks to, then serial protocol settings: optional section
 * layouts, baud rates, data length, parity, stop bits and bootloader state.
 */
namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// NONE is the zero default, so an unset DeviceType reads as NONE rather than UNKNOWN.
    /// </summary>
    public enum DeviceType
    {
        NONE,
        UNKNOWN,
        PJ,
        STONE,
        CPCO,
        CPCO_WEB_API,
        CPCO_WEB_API_V2,
        PCO,
        PGDX,
    }
}

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    public enum OptionalSectionType
    {
        NONE,
        v2_Legacy_PJ_Boot,
        v2_Legacy_PJ_Firmware,
        v3_Standard,
        v3_Applica,
        v3_STone,
        v3_cpCO,
        v3_pCO,
    }

    /// <summary>
    /// The values are ordinal positions, not rates: NewBaud2400 is 0 and NewBaud9600 is 2, so
    /// convert them through a mapping rather than casting to an int.
    /// </summary>
    public enum ProtocolNewBaud
    {
        NewBaud2400,
        NewBaud4800,
        NewBaud9600,
        NewBaud19200,
        NewBaud38400,
        NewBaud57600,
        NewBaud115200,
        NewBaud230400,
        NewBaud460800,
        NewBaud921600
    }

    /// <summary>
    /// Length8Bit is 0 and Length9Bit is 1.
    /// </summary>
    public enum ProtocolNewDataLength
    {
        Length8Bit,
        Length9Bit
    }

    public enum ProtocolNewParity
    {
        None,
        ODDParity,
        EVENParity,
    }

    public enum ProtocolStopbit
    {
        StopBit1,
        StopBit2
    }

    /// <summary>
    /// unknown comes last, so it holds 2, and the default value 0 is ExitFromBootloader.
    /// </summary>
    public enum StatusBootType
    {
        ExitFromBootloader,
        EnterInBootloader,
        unknown
    }
}
