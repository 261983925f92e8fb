/*
 * Shows an HTML manual of the device in the web content page.
 */
namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// The view of <see cref="ViewModels.HtmlManualViewModel"/>: a web content page.
    /// </summary>
    public class HtmlManualView : WebContentView
    {
    }
}
