using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Utils;
using ObvaVex.Mobile.Views.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Views with a <see cref="UploadFirmwareViewModel"/>
    /// </summary>
    public class UploadFirmwareView : FakeNavigableView<UploadFirmwareViewModel>
    {
        /// <inheritdoc /> 
        protected override void OnAppear()
        {
            //Download all of the firmware based packet blocks needed
            TaskUtils.DoAction(ViewModel.FullDownload);
        }
    }
}
