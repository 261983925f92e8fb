using System.Linq;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Components.ViewModels;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Helpers
{
    /// <summary>
    /// Cleans up pages that leave the screen for good.
    /// </summary>
    public static class PageHelper
    {
        /// <summary>
        /// Cleans up a page removed from a navigation stack or a flyout; for a navigation page, every page on its stacks.
        /// </summary>
        public static void ClearChildPage(Element child)
        {
            if (child is NavigationPage navigationPage)
            {
                foreach (Page page in navigationPage.Navigation.ModalStack.Concat(navigationPage.Navigation.NavigationStack).ToList())
                    ClearBindingContext(page);
            }
            else if (child is Page page)
            {
                ClearBindingContext(page);
            }
        }

        /// <summary>
        /// Unties <paramref name="page"/> from its view model: the navigator forgets the pair and the binding context is
        /// cleared. A later appearance of the view model ties them again.
        /// </summary>
        public static void ClearBindingContext(Page page)
        {
            if (page == null)
                return;

            if (page is BaseNavigableContentPage navigablePage)
                navigablePage.IsClosed = true;

            if (page.BindingContext is INavigableViewModel viewModel)
                Navigator.Instance.Disappear(viewModel);

            page.BindingContext = null;
        }
    }
}
