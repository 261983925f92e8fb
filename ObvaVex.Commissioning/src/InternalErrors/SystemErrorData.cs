using System;
using ObvaVex.Communication;

namespace ObvaVex.InternalErrors
{
    /// <summary>
    /// One error of the history of a device, in <see cref="SystemErrorsData"/>.
    /// </summary>
    public class SystemErrorData
    {
        /// <summary>When the error happened (device time).</summary>
        public DateTime Time { get; set; }

        /// <summary>The error.</summary>
        public Err Error { get; set; }

        /// <summary>The device's code of the error.</summary>
        public int ErrorCode { get; set; }
    }
}
