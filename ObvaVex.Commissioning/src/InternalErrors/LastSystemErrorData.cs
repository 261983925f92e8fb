namespace ObvaVex.InternalErrors
{
    /// <summary>
    /// The last error of a device with the place in the program where it happened, in <see cref="SystemErrorsData"/>.
    /// </summary>
    public class LastSystemErrorData : SystemErrorData
    {
        /// <summary>The program organisation unit and offset where the error happened.</summary>
        public SystemErrorsPouData PouInfo { get; set; }
    }
}
