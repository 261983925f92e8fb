/*
 * Navigable view model for the loading screen, adding nothing to its base.
 */
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class LoadingUIViewModel : BaseMobileNavigableViewModel
    {
        public LoadingUIViewModel()
        {
        }
    }
}
