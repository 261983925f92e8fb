/*
 * Describes a full download request and the progress reports it produces. FullDownloadSettings
 * carries either a file name or raw binary data, plus flags, encryption type, password and a
 * callback. DownloadProcessInfo is the value that callback receives: a DownloadStatus with an
 * optional message or amount. DownloadFlags is a bit set, so its values combine with bitwise OR.
 */
using System;

namespace ObvaVex.Communication.CommMasterTypes
{
    #region Enums
    [Flags]
    public enum DownloadFlags
    {
        None = 0,
        ReservedFlag = (1 << 0),
        DefaultApp = (1 << 1)
    }
    public enum DownloadStatus
    {
        Init = 0,
        Starting,
        BinaryLoaded,
        WaitingForDownloadPermission,
        WaitingForDownloadPermissionBypass,
        WaitingForDownloadPermissionAllowed,
        WaitingForDownloadPermissionDenied,
        ReadyToStart,
        DownloadStarted,
        DownloadProgress,
        Downloaded,
        DownloadCompleted,
        ApplicationLoaded,
        ApplicationStarting,
        ApplicationStarted,
        DownloadSuccess,
        DownloadFailed,
        DownloadEnded,
        FinalOperations,
        Abort,
        CurrentOperation,
        Error
    }
    public enum EncryptionType : byte
    {
        None,
        AES,
        RSA,
        Speck
    }
    #endregion

    #region Delegates
    public delegate bool OnDownloadProcessDelegate(DownloadProcessInfo info);
    #endregion

    public class FullDownloadSettings
    {
        #region Properties

        public string Filename;
        public byte[] BinaryData;
        public DownloadFlags Flags;
        public OnDownloadProcessDelegate DownloadProcess;
        public EncryptionType Encryption;
        public bool DoNotLoadApp;
        public string Password;
        #endregion

        #region Constructors

        /// <summary>
        /// Private, so every instance goes through a public constructor, which chains here first to
        /// set the defaults before storing its own argument.
        /// </summary>
        private FullDownloadSettings()
        {
            Flags = DownloadFlags.None;
            // The default callback returns false for every report; a caller wanting progress
            // reports replaces it.
            DownloadProcess = (i) => { return false; };
            Encryption = EncryptionType.None;
            DoNotLoadApp = false;
            Password = string.Empty;
        }

        public FullDownloadSettings(string filename) : this()
        {
            Filename = filename;
        }

        /// <summary>
        /// Only BinaryData is set here, so Filename stays null; the file-name constructor likewise
        /// leaves BinaryData null.
        /// </summary>
        public FullDownloadSettings(byte[] binaryData) : this()
        {
            BinaryData = binaryData;
        }
        #endregion
    }

    public class DownloadProcessInfo
    {
        #region Properties

        /// <summary>
        /// Each constructor sets Status plus at most one of Amount or Message, so the other keeps
        /// its default of 0 or null.
        /// </summary>
        public readonly int Amount;
        public readonly string Message;
        public readonly DownloadStatus Status;
        #endregion

        #region Constructors

        public DownloadProcessInfo(DownloadStatus status)
        {
            Status = status;
        }

        public DownloadProcessInfo(DownloadStatus status, string message) : this(status)
        {
            Message = message;
        }

        public DownloadProcessInfo(DownloadStatus status, int amount) : this(status)
        {
            Amount = amount;
        }

        #endregion
    }
}
