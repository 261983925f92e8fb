/*
 * Runs the view model's SetDeviceName action through TaskUtils.DoAction when the page appears,
 * tagged with OnAppear's name.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Mobile.Views.BaseClasses;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public class SetDeviceNameView : FakeNavigableView<SetDeviceNameViewModel>
    {
        protected override void OnAppear()
        {
            TaskUtils.DoAction(() => ViewModel.SetDeviceName(), nameof(OnAppear));
        }
    }
}
