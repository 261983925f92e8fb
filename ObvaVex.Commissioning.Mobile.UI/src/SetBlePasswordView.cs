/*
 * Runs the view model's SetBlePassword action through TaskUtils.DoAction when the page appears,
 * tagged with OnAppear's name.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Utils;
using ObvaVex.Mobile.Views.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public class SetBlePasswordView : FakeNavigableView<SetBlePasswordViewModel>
    {
        protected override void OnAppear()
        {
            TaskUtils.DoAction(() => ViewModel.SetBlePassword(), nameof(OnAppear));
        }
    }
}
