/*
 * Page with no layout of its own that starts the view model's Clone every time it appears, running
 * it through TaskUtils.DoAction labelled with the method's name.
 */
using ObvaVex.Mobile.Views.BaseClasses;
using ObvaVex.Utils;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// View used to get the files  from nfc device
    /// </summary>
    public class CloneView : FakeNavigableView<CloneViewModel>
    {
        /// <inheritdoc />
        protected override void OnAppear()
        {
            TaskUtils.DoAction(() => ViewModel.Clone(),
                            nameof(OnAppear));
        }
    }
}
