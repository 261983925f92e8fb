using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        /// <summary>
        /// Whether the firmware of the connected device carries a signature that a known target lists, and whose target
        /// it is.
        /// </summary>
        public (bool isSigned, string signerName) IsSigned()
        {
            string sign = (TargetsManager?.ActiveTarget as RuntimeTarget)?.Master?.DeviceVer?.FirmwareSignature;
            if (string.IsNullOrEmpty(sign))
                return (false, null);

            string description = null;
            Signature signature = IoC.Instance.Resolve<TargetsInfoManager>()?.GetSignature(sign, BinaryType.OS, out description);
            return (signature != null, description);
        }
    }
}
