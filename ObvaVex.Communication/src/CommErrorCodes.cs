/*
 * Turns the status a device returns into an Err. ConvertTargetErr checks for 0 first, then looks
 * the code up in one table. A code that is not in the table gets a generic Err chosen by its
 * range, and the raw number is recorded through CommErr.SetErr. ToString passes the result
 * straight to CommErr.GetErrDescr, which takes the recorded number back out and puts it into the
 * text.
 */
using System.Collections.Generic;

namespace ObvaVex.Communication
{
    /// <summary>
    /// The error codes that a device's runtime returns in its replies (an i32 or u16 status; 0 is success), and their
    /// <see cref="Err"/> codes: 0x0001 and up are runtime errors (Target_), 0x0101 and up bootloader errors (Boot_),
    /// 0x0201 and up snapshot errors (SnapShot_), 0x0301 Special_SysErrFreezeEnabled, numbered in the order of <see cref="Err"/>. An unknown code is a
    /// Target_GenericError, Boot_GenericError or SnapShot_GenericError by its range, with the code in its text.
    /// </summary>
    public static class CommErrorCodes
    {
        /// <summary>The code of success.</summary>
        private const int Ok = 0;

        /// <summary>
        /// Filled through Add when the type initializes, so a duplicate key throws there and makes
        /// the whole class unusable. The keys run without gaps from 0x0001 to 0x003D, from 0x0101
        /// to 0x010F and from 0x0201 to 0x0206, plus 0x0301.
        /// </summary>
        private static readonly Dictionary<int, Err> errors = new Dictionary<int, Err>
        {
            { 0x0001, Err.Target_FileNotFound },
            { 0x0002, Err.Target_CantReadFile },
            { 0x0003, Err.Target_OutOfMemory },
            { 0x0004, Err.Target_InvalidFileFormat },
            { 0x0005, Err.Target_UnknownContainerBlock },
            { 0x0006, Err.Target_BeginBlockError },
            { 0x0007, Err.Target_UnknownVersion },
            { 0x0008, Err.Target_ClearBlockError },
            { 0x0009, Err.Target_ConfigBlockError },
            { 0x000A, Err.Target_CodeBlockError },
            { 0x000B, Err.Target_IllegalInstruction },
            { 0x000C, Err.Target_UnsupportedType },
            { 0x000D, Err.Target_IndexOutOfBounds },
            { 0x000E, Err.Target_ErrorDeletingTasks },
            { 0x000F, Err.Target_ErrorWritingFlash },
            { 0x0010, Err.Target_OnlineChangesInvalidCmd },
            { 0x0011, Err.Target_OnlineChangesCantStopTasks },
            { 0x0012, Err.Target_InvalidStringLen },
            { 0x0013, Err.Target_DivByZero },
            { 0x0014, Err.Target_NegativeSquareRoot },
            { 0x0015, Err.Target_ZeroNegativeLogarithm },
            { 0x0016, Err.Target_UnableToWriteFile },
            { 0x0017, Err.Target_DownloadIncompleted },
            { 0x0018, Err.Target_UnbalancedRetStack },
            { 0x0019, Err.Target_UnbalancedEvStack },
            { 0x001A, Err.Target_CorruptedEvStack },
            { 0x001B, Err.Target_CorruptedRetStack },
            { 0x001C, Err.Target_InvalidSysCall },
            { 0x001D, Err.Target_UnbalancedLocalStack },
            { 0x001E, Err.Target_StringInvalidPos },
            { 0x001F, Err.Target_TaskExceedDeadline },
            { 0x0020, Err.Target_AssertFail },
            { 0x0021, Err.Target_AppForceColdStart },
            { 0x0022, Err.Target_BlockNotFound },
            { 0x0023, Err.Target_SystemOverloadedError },
            { 0x0024, Err.Target_NeverEndingLoop },
            { 0x0025, Err.Target_UnknownVMOption },
            { 0x0026, Err.Target_InvalidVMOption },
            { 0x0027, Err.Target_NullReference },
            { 0x0028, Err.Target_InitTaskFailed },
            { 0x0029, Err.Target_ProfilingInclusive },
            { 0x002A, Err.Target_NullPointer },
            { 0x002B, Err.Target_WrongPassword },
            { 0x002C, Err.Target_PasswordLengthWrong },
            { 0x002D, Err.Target_ChangePasswordDenied },
            { 0x002E, Err.Target_NeedBinarySecurity },
            { 0x002F, Err.Target_NeedConnectSecurity },
            { 0x0030, Err.Target_Syscall_Error },
            { 0x0031, Err.Target_Invalid_Param },
            { 0x0032, Err.Target_OpNotAllowed },
            { 0x0033, Err.Target_RetainWrittenTooOften },
            { 0x0034, Err.Target_SubRangeOutOfRange },
            { 0x0035, Err.Target_ApplicationInvalidCallSequence },
            { 0x0036, Err.Target_NfcSaveTooOften },
            { 0x0037, Err.Target_InvalidDatetimeFormat },
            { 0x0038, Err.Target_AppNotAuth },
            { 0x0039, Err.Target_ApplicationApiCalledFromWrongTask },
            { 0x003A, Err.Target_RetainErrorAccess },
            { 0x003B, Err.Target_DecompressionFailed },
            { 0x003C, Err.Target_InvalidIdeEvent },
            { 0x003D, Err.Target_InvalidApiParam },

            { 0x0101, Err.Boot_InvalidCommand },
            { 0x0102, Err.Boot_InvalidPacket },
            { 0x0103, Err.Boot_InvalidParam },
            { 0x0104, Err.Boot_NoSpace },
            { 0x0105, Err.Boot_NoAccess },
            { 0x0106, Err.Boot_CannotWrite },
            { 0x0107, Err.Boot_CannotRead },
            { 0x0108, Err.Boot_DoesNotExist },
            { 0x0109, Err.Boot_Unknown },
            { 0x010A, Err.Boot_FileSystemStringTooLong },
            { 0x010B, Err.Boot_FlashUnknownCommand },
            { 0x010C, Err.Boot_MessageToBeSentTooLong },
            { 0x010D, Err.Boot_ReceivedUnknowCommand },
            { 0x010E, Err.Boot_ReceivedInvalidMessage },
            { 0x010F, Err.Boot_FunctionNotSupported },

            { 0x0201, Err.SnapShot_Invalid },
            { 0x0202, Err.SnapShot_FunctionNotAvailable },
            { 0x0203, Err.SnapShot_MemoryNotFound },
            { 0x0204, Err.SnapShot_TaskNumberMismatch },
            { 0x0205, Err.SnapShot_UnmatchedSignature },
            { 0x0206, Err.SnapShot_UnsupportedVersion },

            { 0x0301, Err.Special_SysErrFreezeEnabled },
        };

        /// <summary>The <see cref="Err"/> of a device's error code.</summary>
        public static Err ConvertTargetErr(int code)
        {
            // Success maps to Err.Ok without recording any details, and for it ToString gives
            // null.
            if (code == Ok)
                return Err.Ok;
            // A listed code returns its own Err and records no details, since its number adds
            // nothing to the text.
            if (errors.TryGetValue(code, out Err err))
                return err;

            // Only 0x0201 to 0x02FF count as snapshot codes and only 0x0101 to 0x01FF as
            // bootloader codes. Everything else, including 0x0200, 0x0302 and negative values, is
            // a runtime code. For example, 0x0110 gives Boot_GenericError and 0x0207 gives
            // SnapShot_GenericError.
            Err generic = code >= 0x0201 && code < 0x0300 ? Err.SnapShot_GenericError
                : code >= 0x0101 && code < 0x0200 ? Err.Boot_GenericError
                : Err.Target_GenericError;
            // The raw code is stored under the generic Err, and a second unknown code of the same
            // range replaces it if it comes before the text is taken. GetErrDescr puts it into the
            // first placeholder, or appends it in brackets when the text has none, so 0x0110 shows
            // in decimal as 272.
            return CommErr.SetErr(generic, code);
        }

        /// <summary>The text of a device's error code: null for success.</summary>
        public static string ToString(int code)
        {
            // GetErrDescr takes out the detail that ConvertTargetErr just recorded, so for an
            // unknown code this call leaves nothing behind in CommErr.
            return CommErr.GetErrDescr(ConvertTargetErr(code));
        }
    }
}
