// Stand-in for the NFC manager on Android (DroidNFCManager, over the phone's NFC adapter): the host's tag is the file
// named by the host setting NfcTagFile (see NFCFileSource), so NFC is there and on; asking to switch it on is logged.
using ObvaVex.Commissioning.Mobile.NFC;

namespace AndroidHost.Services
{
    /// <summary>
    /// Reads and writes NFC tags.
    /// </summary>
    public class HostNFCManager : BaseNFCManager
    {
        public override bool IsNfcEnabled => true;

        public override bool IsNfcFeatureAvailable => true;

        public override void Enable()
        {
            HostLog.Write("open NFC settings (the host's NFC is always on)");
        }
    }
}
