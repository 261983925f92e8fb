/*
 * Exposes the title and message of a DialogMessageSettings for a dialog with no button texts or
 * reset event, reading each as empty when missing so that its visibility flag turns false.
 */
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ShowMessageAsyncViewModel : NotificableEntity
    {
        private DialogMessageSettings DialogSettings { get; }

        public string Title => DialogSettings?.Title ?? string.Empty;

        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message => DialogSettings?.Message ?? string.Empty;

        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        public ShowMessageAsyncViewModel(DialogMessageSettings settings)
        {
            DialogSettings = settings;
        }
    }
}
