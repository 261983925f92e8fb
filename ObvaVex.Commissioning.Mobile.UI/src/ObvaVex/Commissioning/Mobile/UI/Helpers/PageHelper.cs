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
        /// cleared, once the page has disappeared. A later appearance of the view model ties them again.
        /// </summary>
        public static void ClearBindingContext(Page page)
        {
            if (page == null)
                return;

            if (page is BaseNavigableContentPage navigablePage)
                navigablePage.IsClosed = true;

            if (page.BindingContext is INavigableViewModel viewModel)
                Navigator.Instance.Disappear(viewModel);

            // A page still on screen keeps its view model until it has disappeared (its disappearing hooks read it).
            page.Disappearing -= ClearWhenDisappeared;
            if (page is BaseNavigableContentPage { IsDisappeared: false })
                page.Disappearing += ClearWhenDisappeared;
            else
                page.BindingContext = null;
        }

        private static void ClearWhenDisappeared(object sender, System.EventArgs e)
        {
            var page = (BaseNavigableContentPage)sender;
            page.Disappearing -= ClearWhenDisappeared;
            if (page.IsClosed)
                page.BindingContext = null;
        }
    }
}
