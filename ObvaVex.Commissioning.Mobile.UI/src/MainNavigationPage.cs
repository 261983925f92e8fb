/*
 * A navigation stack that serves as the shell's detail and as a navigator. It pushes and pops
 * pages on the UI thread and keeps App.CurrentPage pointing at the top page. While shown, it
 * listens for the manager's open-display requests and pushes a DynamicUIView for the requested web
 * content. CustomOnBackButtonPressed and GetCustomNavigationIcon apply the same rules, so the
 * toolbar icon always matches what a back press does. IsDisappeared follows the page's appearing
 * and disappearing events.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.Helpers;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.Mobile.Views.Contracts;
using ObvaVex.Utils;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Represents an extension to the Xamarin Forms Navigation Page plus a Navigator service
    /// </summary>
    public class MainNavigationPage : NavigationPage, IMobileNavigator, IIsDisappeared
    {
        /// <summary>
        /// Whether this view has disappered or not
        /// </summary>
        public bool IsDisappeared { get; private set; }

        /// <summary>
        /// Represents the DispatcherService for the UI
        /// </summary>
        private IDispatcherService dispatcherService;
        /// <summary>
        /// Atvise services manager
        /// </summary>
        private WebServices.Atvise.Services.AtviseManager atviseManager;

        /// <summary>
        /// Represents the DispatcherService for the UI
        /// </summary>
        protected IDispatcherService DispatcherService => dispatcherService ?? (dispatcherService = IoC.Instance.Resolve<IDispatcherService>());
        /// <summary>
        /// Atviose services manager
        /// </summary>
        protected WebServices.Atvise.Services.AtviseManager AtviseManager => atviseManager ?? (atviseManager = IoC.Instance.Resolve<WebServices.Atvise.Services.AtviseManager>());

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="root">The root page</param>
        public MainNavigationPage(Page root) : base(root)
        {
            //Apply the first selected Theme to the navigation bar
            BarBackgroundColor = (Color)Application.Current.Resources["PrimaryBackgroundColor"];
            // Colours are read once from the application resources when the stack is built and are
            // not bound, so they keep their first values for this stack.
            BackgroundColor = (Color)Application.Current.Resources["PrimaryBackgroundColor"];
            BarTextColor = (Color)Application.Current.Resources["PrimaryTextIconColor"];           
        }

        /// <summary>
        /// Handles the OnAppearing event
        /// </summary>
        protected override void OnAppearing()
        {
            // Cleared before the base call and the subscription, so anything checking
            // IsDisappeared during appearing sees the page as visible.
            IsDisappeared = false;
            // Subscribing on every appearance and unsubscribing on every disappearance keeps one
            // handler attached while the page is shown; the AtviseManager property resolves the
            // manager on first use.
            base.OnAppearing();

            //Subscribe
            if (AtviseManager != null)
                AtviseManager.OpenDisplayRequested += AtviseManager_OpenDisplayRequested;
        }

        /// <summary>
        /// Handles the OnDisappearing event
        /// </summary>
        protected override void OnDisappearing()
        {
            //Unsubscribe
            if (AtviseManager != null)
                AtviseManager.OpenDisplayRequested -= AtviseManager_OpenDisplayRequested;
            
            base.OnDisappearing();
            // Set only after the base handler has run, so handlers of the disappearing event still
            // see the page as not disappeared.
            IsDisappeared = true;
        }

        /// <summary>
        /// We need to cleanup things after a PageModel pops its Page.
        /// Follows a pattern similar to how Xamarin.Forms treats child Views.
        /// </summary>
        /// <param name="child"></param>
        /// <param name="oldLogicalIndex"></param>
        protected override void OnChildRemoved(Element child, int oldLogicalIndex)
        {
            // Ensure cleanup of the child in case it's not the root page
            PageHelper.ClearChildPage(child);

            base.OnChildRemoved(child, oldLogicalIndex);
        }

        /// <summary>
        /// The event to determine whether we want the <see cref="MasterDetailPage"/> to use custom navigation
        /// </summary>
        /// <returns>Whether the back button press was handled</returns>
        public bool CustomOnBackButtonPressed()
        {
            // Three facts are read from the stack first: the view model type of the top page,
            // whether the root is the only page, and whether a modal is open.
            bool isFirstPage = false;
            bool executeOriginChecking = false;
            Type currentContentViewModelType = null;

            var navigation = Navigation;
            // The root-page case opens the menu on this flyout page, so the shell must be the
            // application's main page at that point.
            var flyoutPage = Application.Current.MainPage as FlyoutPage;

            //Look for the first page to get its type
            if (navigation != null)
            {
                if (navigation.NavigationStack.Count > 0)
                {
                    var currentContentPage = navigation.NavigationStack.Last();
                    // The top page's binding context must not be null here, because its type is
                    // read directly.
                    currentContentViewModelType = currentContentPage.BindingContext.GetType();
                }

                //If first Page we need to show menu
                if (navigation.NavigationStack.Count == 1)
                    isFirstPage = true;

                //Get if a modal is being used 
                if (navigation.ModalStack.Count > 0)
                    executeOriginChecking = true;
            }

            //Execute the normal event
            if (executeOriginChecking)
                return base.OnBackButtonPressed();

            // On the root page the menu opens and false reports the press as not handled.
            if (isFirstPage)
            {
                flyoutPage.IsPresented = true;
                return false;
            }

            // Example: with data loaded and a stack of [A, Home], only one page is bound to the
            // home view model type, so if ForceBack is false the logout view model appears. With
            // [Home, Home] the count is 2 and the press pops normally.
            if (currentContentViewModelType == MasterPageViewModel.GetHomeViewModelType())
            {
                if ((MobileWorkspace.Current?.DataLoaded ?? false) && navigation != null)
                {
                    //If there are other contents on the same view, go back
                    if (navigation.NavigationStack?.Count(page => page.BindingContext.GetType() == currentContentViewModelType) <= 1)
                    {
                        if (!(navigation?.NavigationStack?.LastOrDefault()?.BindingContext as BaseMobileNavigableViewModel).ForceBack)
                        {
                            // Logout is shown instead of a pop, and true reports the press as
                            // handled.
                            IoC.Instance.Resolve<LogoutViewModel>()?.Appear();
                            return true;
                        }
                    };
                }
            }

            // Every other case uses the default back handling of NavigationPage, which pops the
            // top page.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Returns the type of icon which should be rendered to the toolbar
        /// </summary>
        /// <returns>The value to be set in the toolbar</returns>
        public IconType GetCustomNavigationIcon()
        {
            // Follows the same case order as CustomOnBackButtonPressed. An open modal gives Back,
            // the root page gives Menu, and the home view shown once with loaded data and no
            // ForceBack gives Disconnect. Anything else gives Back. A missing binding context on
            // the top page is tolerated here by the null-conditional operators.
            bool isFirstPage = false;
            bool executeOriginChecking = false;
            Type currentContetViewModelType = null;

            var navigation = Navigation;

            //Look for the first page to get its type
            if (navigation != null)
            {
                if (navigation.NavigationStack.Count > 0)
                    currentContetViewModelType = navigation.NavigationStack.Last()?.BindingContext?.GetType();

                //If first Page we need to show menu
                if (navigation.NavigationStack.Count == 1)
                    isFirstPage = true;

                //Get if a modal is being used 
                if (navigation.ModalStack.Count > 0)
                    executeOriginChecking = true;
            }

            if (executeOriginChecking)
            {
                return IconType.Back;
            }

            if (isFirstPage)
            {
                return IconType.Menu;
            }

            if (currentContetViewModelType == MasterPageViewModel.GetHomeViewModelType())
            {
                if ((MobileWorkspace.Current?.DataLoaded ?? false) && navigation != null)
                {
                    //If there are other contents on the same view, go back
                    if (navigation.NavigationStack?.Count(page => page.BindingContext?.GetType() == currentContetViewModelType) <= 1)
                    {
                        if (!(navigation?.NavigationStack?.LastOrDefault()?.BindingContext as BaseMobileNavigableViewModel).ForceBack)
                        {
                            return IconType.Disconnect;
                        }
                    };
                }
            }

            return IconType.Back;
        }

        /// <summary>
        /// Goes back to the last viewed page.
        /// </summary>
        /// <param name="hideModal">Whether the view has to be hidden as modal or not (if not needed)</param>
        public void GoBack(bool hideModal)
        {
            // Pops on the UI thread and waits for the pop to finish before setting App.CurrentPage
            // from the new top page; a top page that is not a BaseNavigableContentPage sets it to
            // null.
            DispatcherService.ExecuteOnUiThread(async () =>
            {
                if (hideModal) await Navigation.PopModalAsync();
                else await Navigation.PopAsync();

                App.CurrentPage = Navigation?.NavigationStack?.Last() as BaseNavigableContentPage;
            });
        }

        /// <summary>
        /// Goes back to the last viewed page.
        /// </summary>
        /// <param name="hideModal">Whether the view has to be hidden as modal or not (if not needed)</param>
        public void GoBackAsync(bool hideModal)
        {
            // Like GoBack, the pop is awaited before App.CurrentPage is read from the stack.
            DispatcherService.ExecuteOnUiThreadAsync(async () =>
            {
                if (hideModal) await Navigation.PopModalAsync();
                else await Navigation.PopAsync();

                App.CurrentPage = Navigation?.NavigationStack?.Last() as BaseNavigableContentPage;
            });
        }

        /// <summary>
        /// Navigates to a required view.
        /// </summary>
        /// <param name="view">The view to navigate</param>
        /// <param name="showModal">Whether the view has to be shown as modal or not.</param>
        public void NavigateTo(object view, bool showModal)
        {
            var page = view as Page;
            // The push is awaited before App.CurrentPage is set, so it changes only once the page
            // is on the stack; a modal page is tracked the same way as a pushed one.
            DispatcherService.ExecuteOnUiThread(async () =>
            {
                if (showModal) await Navigation.PushModalAsync(page);
                else await Navigation.PushAsync(page);

                App.CurrentPage = page as BaseNavigableContentPage;
            });
        }

        /// <summary>
        /// Sets or stops gesture menu
        /// </summary>
        /// <param name="isActivated">Whether it should be enabled or not</param>
        public void GestureMenu(bool isActivated)
        {
            //Overriden cause the Detail page is the Navigation itself
        }

        #region Atvise

        /// <summary>
        /// Runs for each open-display request while the stack is shown. A new display is pushed
        /// only when the top page is a DynamicUIView showing a different URL, so repeating the
        /// request for the display already open does nothing. With any other page on top the
        /// request is ignored.
        /// </summary>
        private void AtviseManager_OpenDisplayRequested(object sender, WebServices.Atvise.DataModels.Request.OpenDisplayRequest openDisplayRequest)
        {
            DispatcherService.ExecuteOnUiThread(() =>
            {
                var view = CurrentPage as DynamicUIView;
                var webContentUrl = AtviseManager?.GetWebContentUrl(openDisplayRequest.displayName);

                //Look for equivalents
                if (view != null)
                {
                    var viewModel = view.BindingContext as DynamicUIViewModel;
                    if (viewModel?.WebContentUrl != webContentUrl)
                    {
                        // Create a ViewModel instance for DynamicUI
                        var dynamicUIViewModel = IoC.Instance.Resolve<DynamicUIViewModel>();
                        // Links the new display's view model to the one it was opened from.
                        dynamicUIViewModel.Parent = view.BindingContext as BaseViewModel;
                        dynamicUIViewModel.WebContentUrl = webContentUrl;

                        var newView = IoC.Instance.Resolve<DynamicUIView>();
                        newView.BindingContext = dynamicUIViewModel;
                        // The request's navBarTitle becomes both the page title and the view
                        // model's PageTitle.
                        newView.Title = dynamicUIViewModel.PageTitle = openDisplayRequest.navBarTitle;

                        //Navigate to the new view
                        NavigateTo(newView, false);
                    }
                }
            });
        }
        #endregion

        #region Nested types

        /// <summary>
        /// Methods or actions done by the icon displayed
        /// on top left
        /// </summary>
        public enum IconType
        {
            /// <summary>
            /// Used when the root page is shown, and also
            /// in a child page when a Modal page is displayed
            /// </summary>
            Menu = 0,
            /// <summary>
            /// Navigate back to the last used view
            /// </summary>
            Back = 1,
            /// <summary>
            /// Used to disconnect from the current
            /// service and move to the Setup page
            /// </summary>
            Disconnect = 2
        }

        #endregion
    }
}
