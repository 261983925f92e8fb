using ObvaVex.Commissioning.Mobile.NFC;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Device default NFC Manager
    /// </summary>
    public class DefaultNFCManager : BaseNFCManager
    {
    }
}
