/*
 * Lists NFC operations, each request paired with a matching "Performed" member.
 */
namespace ObvaVex.Commissioning.Mobile.NFC
{
    public enum NFCOperation
    {
        /// <summary>
        /// Requests take values 0 to 7 and their "Performed" pairs take 8 to 15, so ReadHeader is 0
        /// and ReadHeaderPerformed is 8.
        /// </summary>
        ReadHeader,
        ReadParametersData,
        ReadHeaderAndCacheData,
        ReadCachedParametersData,
        Write,
        WriteHeader,
        WriteAllData,
        Validate,
        ReadHeaderPerformed,
        ReadParametersDataPerformed,
        ReadHeaderAndCacheDataPerformed,
        ReadCachedParametersDataPerformed,
        WritePerformed,
        WriteHeaderPerformed,
        WriteAllDataPerformed,
        ValidatePerformed
    }
}
