using ObvaVex.Components.ViewModels;
using ObvaVex.Targeting.Services;
using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Commissioning.Views
{
    /// <summary>
    /// The device recovery view, opened from the workspace menu; it works on the active target.
    /// </summary>
    public class DeviceRecoverViewModel : BaseNavigableViewModel
    {
        /// <summary>
        /// The target to recover: the active one, or null when there is none.
        /// </summary>
        public Target Target => IoC.Instance.Resolve<ITargetsManager>()?.ActiveTarget;
    }
}
