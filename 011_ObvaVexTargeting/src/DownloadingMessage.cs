using ObvaVex.Components.Contracts;
using ObvaVex.Components.Contracts.Types;

namespace ObvaVex.Targeting
{
    public enum DownloadingMessage
    {
        DownloadStart = 0,
        DownloadEnd,
        DownloadWithError,
    }
}
