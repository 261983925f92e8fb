using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// The view model of a page that shows a text message; the application registers one instance of it.
    /// </summary>
    public class TextMessageViewModel : BaseMobileNavigableViewModel
    {
    }
}
