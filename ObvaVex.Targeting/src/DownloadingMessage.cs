/*
 * Names the stages of a download: start, normal end, or end with an error.
 */
using ObvaVex.Components.Contracts;

namespace ObvaVex.Targeting
{
    public enum DownloadingMessage
    {
        /// <summary>
        /// Zero, so a default value reads as DownloadStart.
        /// </summary>
        DownloadStart = 0,
        DownloadEnd,
        DownloadWithError,
    }
}
