/*
 * Hosts the app shell: a flyout menu plus a detail area that holds a MainNavigationPage stack. It
 * also serves as the navigator that views call to change screens. NavigateTo either skips the page
 * as a duplicate, starts a new detail stack with it, or pushes it onto the current stack. It then
 * sets the view model's parent and App.CurrentPage, and finally picks the application's main page.
 * A few setup views bypass the shell and become the main page themselves, and page changes go
 * through the dispatcher service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.Helpers;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using ObvaVex.Components.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using iOS = Xamarin.Forms.PlatformConfiguration.iOS;
using Page = Xamarin.Forms.Page;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;
using FlyoutPage = Xamarin.Forms.FlyoutPage;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Represents an extension to the Xamarin Forms MasterDetail page plus a Navigator service
    /// </summary>
    public class MainMasterDetailPage : FlyoutPage, IMobileNavigator
    {
        /// <summary>
        /// The master page for a general MasterDetailPage
        /// </summary>
        private MasterPageView MasterPage => Flyout as MasterPageView;

        /// <summary>
        /// Views which can be stored more than once in the navigation stack 
        /// </summary>
        protected virtual List<Type> DuplicableTypes => new List<Type> { typeof(DynamicUIView), typeof(WizardView) };

        /// <summary>
        /// Represents the DispatcherService for the UI
        /// </summary>
        protected readonly IDispatcherService DispatcherService = IoC.Instance.Resolve<IDispatcherService>();

        /// <summary>
        /// Constructor
        /// <para> Initializes the View Model and subscribes to the item selected event from the master page. </para>
        /// </summary>
        public MainMasterDetailPage()
        {
            // Initialize must run first so the flyout and its click handler exist; the swipe
            // gesture is then requested, though GestureMenu keeps it off on iOS.
            Initialize();
            GestureMenu(true);
        }

        /// <summary>
        /// We need to cleanup things after a PageModel pops its Page.
        /// Follows a pattern similar to how Xamarin.Forms treats child Views.
        /// </summary>
        protected override void OnChildRemoved(Element child, int oldLogicalIndex)
        {
            // Pages removed from this page are cleaned up by PageHelper before the base removal
            // runs.
            PageHelper.ClearChildPage(child);
            base.OnChildRemoved(child, oldLogicalIndex);
        }

        /// <summary>
        /// Chooses the application's main page for a page that has just been navigated to. It is
        /// the page itself for the standalone views; otherwise it is this shell, given an empty
        /// detail page if none exists yet.
        /// </summary>
        private void SetMainPage(Page view)
        {
            Page mainPage;

            //Set the content being shown in the MainDetailPage: 
            //  If the host having the Navigation is not this FlyoutPage, its type safe area is always different and also the style. For that reason, the host page setting useSafeArea property when apple is used.
            if (DoesntHaveMasterDetail(view.GetType()))
            {
                mainPage = view;
                mainPage.On<iOS>().SetUseSafeArea(true);
            }
            else
            {
                mainPage = this;
                Detail = Detail ?? new Page();
            }

            //Set the MainDetailPage
            if (Application.Current.MainPage != mainPage)
                DispatcherService.ExecuteOnUiThread(() =>
                {
                    // The main page is swapped only when it differs, and the old main page's
                    // binding context is cleared after the swap.
                    Page previous = Application.Current.MainPage;
                    Application.Current.MainPage = mainPage;
                    PageHelper.ClearBindingContext(previous);
                });
        }

        /// <summary>
        /// Starts a new stack rooted at the view when its view model does not ask to be shown as a
        /// child page, and returns true. Otherwise it leaves the detail untouched and returns
        /// false, so the caller pushes the view onto the current stack.
        /// </summary>
        private bool SetManagedNavigationDetailPage(Page view)
        {
            if (!(view.BindingContext as BaseMobileNavigableViewModel).ShowInChildPage)
            {
                DispatcherService.ExecuteOnUiThread(() =>
                {
                    //Remove the current child view
                    if (Detail != null && Detail is MainNavigationPage navigationPage)
                        PageHelper.ClearChildPage(navigationPage);

                    // The old stack is cleaned up first, then replaced by a new one whose root is
                    // the view.
                    Detail = new MainNavigationPage(view);

                    //Define the NavigationPage styles, we need them to be managed from the style resources
                    var previousTheme = ThemeEnum.Dark; //Sets the previous theme as the dark by default
                    //It might not be an error if the value was not present
                    IoC.Instance.Resolve<IRegistryService>()?.TryGetValue("DarkTheme", out previousTheme);
                    // The native dark theme is applied each time a new stack is created, using
                    // whatever value the registry lookup left in previousTheme.
                    IoC.Instance.Resolve<IPlatformService>()?.SetNativeDarkTheme(previousTheme);
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Whether a type doesn't use the MasterDetail page or not
        /// </summary>
        /// <param name="viewType">The type to check</param>
        /// <returns>Whether the view doesn't use the MasterDetail view or not</returns>
        protected virtual bool DoesntHaveMasterDetail(Type viewType) => (viewType == typeof(DisclaimerView) ||
                                                                         viewType == typeof(LandingView) ||
                                                                         viewType == typeof(ForceAppUpdateView) ||
                                                                         viewType == typeof(SetupView));

        /// <summary>
        /// Initializes the MasterDetailPage
        /// </summary>
        protected virtual void Initialize()
        {
            //Configure FlyoutPage behaviors
            FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;

            //Configure Master page
            Flyout = new MasterPageView
            {
                BindingContext = IoC.Instance.Resolve<MasterPageViewModel>(),
                IconImageSource = "ic_nav_menu.png"            
            };

            // Taps in the flyout are routed to OnClick, which closes the menu and forwards the
            // selected item.
            MasterPage.OnClick = OnClick;
        }

        /// <summary>
        /// Navigates to a required view.
        /// </summary>
        /// <param name="view">The view to navigate</param>
        /// <param name="showModal">Whether the view has to be shown as modal or not.</param>
        public void NavigateTo(object view, bool showModal)
        {
            // The view must be a Page. On iOS every page type except DynamicUIView gets the safe
            // area.
            var page = view as Page;
            if (page.GetType() != typeof(DynamicUIView))
                page.On<iOS>().SetUseSafeArea(true);

            //Navigate depending on the current NavigationPage stack and types
            var currentPage = Detail;
            // When the detail is a navigation stack, the new page is compared with the page on top
            // of that stack, not with the stack itself.
            if (Detail is MainNavigationPage stacked && stacked != null)
            {
                currentPage = stacked.CurrentPage;
            }
            // A page whose type is already on top is dropped, with its binding context cleared,
            // unless the type is in DuplicableTypes. For example, a WizardView opened over a
            // WizardView is shown, while a second page of any other type is discarded.
            if (currentPage != null && page != null && currentPage.GetType() == page.GetType() && !DuplicableTypes.Any(t => t == currentPage.GetType()))
            {
                //Avoid recreating the same page, just make sure it doesn't have a navigation element
                PageHelper.ClearBindingContext(page);
                return;
            }
            else
            {
                //Set binding context for Navigation
                BaseViewModel newParent;
                // For a new stack, or when there is no detail, the menu's view model becomes the
                // parent. Otherwise the parent is the view model of the current top page, read
                // before the push, and the page is pushed onto that stack.
                if (SetManagedNavigationDetailPage(page) || Detail == null)
                {
                    //Establish this view controller as parent of the detail page we're going to navigate to
                    newParent = Flyout.BindingContext as BaseViewModel;
                }
                else
                {
                    //Establish the current detail view controller as parent
                    newParent = (Detail as NavigationPage)?.Navigation?.NavigationStack?.Last()?.BindingContext as BaseViewModel;
                    (Detail as IMobileNavigator)?.NavigateTo(page, showModal);
                }

                //Assign the parent for both, the view itself and the detail page
                if (page.BindingContext is BaseMobileNavigableViewModel mobileViewModel)
                    mobileViewModel.Parent = newParent;

                //Assign the current page
                App.CurrentPage = page as BaseNavigableContentPage;

                // Runs for every page that is not skipped, so leaving a standalone setup view for
                // a shell view makes this page the main page again.
                SetMainPage(page);
            }
        }

        /// <summary>
        /// Goes back to the last viewed page.
        /// </summary>
        /// <param name="hideModal">Whether the view has to be hidden as modal or not (if not needed)</param>
        public void GoBack(bool hideModal)
        {
            ((IMobileNavigator)Detail).GoBack(hideModal);
        }

        /// <summary>
        /// Goes back to the last viewed page.
        /// </summary>
        /// <param name="hideModal">Whether the view has to be hidden as modal or not (if not needed)</param>
        public void GoBackAsync(bool hideModal)
        {
            ((IMobileNavigator)Detail).GoBackAsync(hideModal);
        }

        /// <summary>
        /// Sets or stops gesture menu
        /// </summary>
        /// <param name="isActivated">Whether it should be enabled or not</param>
        public void GestureMenu(bool isActivated)
        {
            DispatcherService.ExecuteOnUiThread(() =>
            {
                // Swipe-to-open is never enabled on iOS; on other platforms it follows
                // isActivated.
                IsGestureEnabled = Device.RuntimePlatform != Device.iOS && isActivated;
            });
        }

        /// <summary>
        /// A null context only closes the flyout. A MasterPageItem is forwarded only when the menu
        /// has a view model and the detail stack is showing a page.
        /// </summary>
        private void OnClick(object context)
        {
            if (context == null)
            {
                IsPresented = false;
                return;
            }

            if (MasterPage.ViewModel != null && context is MasterPageItem menuItem)
            {
                if (Detail is NavigationPage controller && controller.CurrentPage != null)
                {
                    // The flyout starts closing before the selection is handled, so the menu is
                    // already hiding when the chosen page opens.
                    IsPresented = false;

                    TaskUtils.DoAction(async () =>
                    {
                        //Wait until fade animation over the MasterView is finalized
                        await System.Threading.Tasks.Task.Delay(200);

                        MasterPage.ViewModel.SelectedPageItem(menuItem);

                    },nameof(OnClick));
                }
            }
        }
    }
}
