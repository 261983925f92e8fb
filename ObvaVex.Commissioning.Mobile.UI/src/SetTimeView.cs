/*
 * Runs the view model's SetTime action, passing true, through TaskUtils.DoAction whenever the page
 * appears.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Mobile.Views.BaseClasses;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public class SetTimeView : FakeNavigableView<SetTimeViewModel>
    {
        protected override void OnAppear()
        {
            TaskUtils.DoAction(() => ViewModel.SetTime(true), nameof(OnAppear));
        }
    }
}
