/*
 * Drives the side menu's header and its login and logout actions, and passes menu taps on to
 * OnClick. Workspace events for load, disconnect, cloud connect and cloud disconnect all call
 * UpdateMenuContext, which fills the header image, title and subtitle on the UI thread. In cloud
 * (Red) mode the header shows either a guest or the claims from the stored access token. In any
 * other mode it shows the last custom PNG found on disk. Tapping the user area starts a browser
 * login when there is no refresh token or it has expired, and otherwise asks whether to log out.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using Newtonsoft.Json;
using ObvaVex.Commissioning.Mobile.Resources;
using ApplicaStrings = ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.PlatformConfiguration;
using ObvaVex.Components.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPageView : ContentPage
    {
        /// <summary>
        /// Matches the JSON held in the token's resource_access claim: one object per client, each
        /// with a roles array.
        /// </summary>
        public class ResourceAccessDTO
        {
            public ResourceAccess Applica { get; set; }
            public ResourceAccess RedControl { get; set; }
            public ResourceAccess Account { get; set; }
            /// <summary>
            /// Json.NET has no parameterless constructor here, so it calls this one and matches the
            /// parameter names to the JSON keys regardless of case.
            /// </summary>
            public ResourceAccessDTO(ResourceAccess applica, ResourceAccess redcontrol, ResourceAccess account)
            {
                Applica = applica;
                RedControl = redcontrol;
                Account = account;
            }
        }
        public class ResourceAccess
        {
            public string[] Roles { get; set; }

            public ResourceAccess(string[] roles)
            {
                Roles = roles;
            }
        }

        /// <summary>
        /// Resolved once per page instance; it holds the stored access and refresh tokens read
        /// below.
        /// </summary>
        private readonly ObvaVex.Components.Services.IRegistryService RegistryService = IoC.Instance.Resolve<ObvaVex.Components.Services.IRegistryService>();

        /// <summary>
        /// Receives the binding context of a tapped menu entry, or null from the login and logout
        /// paths.
        /// </summary>
        public Action<Object> OnClick { get; set; }

        public MasterPageViewModel ViewModel => BindingContext as MasterPageViewModel;

        public MasterPageView()
        {
            this.InitializeComponent();

            // Fills the header once at construction, before any workspace event can arrive.
            MobileWorkspace_Disconnected(this, EventArgs.Empty);
        }

        protected override void OnAppearing()
        {
            // A page shown without a view model sends the app to the home view model and skips the
            // base appearing logic.
            if (BindingContext is null)
            {
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
                return;
            }

            base.OnAppearing();

            // Keeps the menu content out of the iOS notch and home-indicator areas.
            Container.Padding = On<iOS>().SafeAreaInsets();
        }

        private MasterPageViewModel subscribedViewModel;

        protected override void OnBindingContextChanged()
        {
            if (subscribedViewModel != null)
            {
                // Handlers are removed before they are added, so setting the context again does
                // not register each workspace handler twice.
                MobileWorkspace.Current.LoadCompleted -= MobileWorkspace_LoadCompleted;
                MobileWorkspace.Current.Disconnected -= MobileWorkspace_Disconnected;
                MobileWorkspace.Current.RedConnected -= MobileWorkspace_RedConnected;
                MobileWorkspace.Current.RedDisconnected -= MobileWorkspace_RedDisconnected;
                subscribedViewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
                subscribedViewModel = null;
            }

            base.OnBindingContextChanged();

            if (ViewModel != null)
            {
                MobileWorkspace.Current.LoadCompleted += MobileWorkspace_LoadCompleted;
                MobileWorkspace.Current.Disconnected += MobileWorkspace_Disconnected;
                MobileWorkspace.Current.RedConnected += MobileWorkspace_RedConnected;
                MobileWorkspace.Current.RedDisconnected += MobileWorkspace_RedDisconnected;
                ViewModel.PropertyChanged += this.ViewModel_PropertyChanged;
                subscribedViewModel = ViewModel;
            }
        }

        private void UpdateMenuContext()
        {
            // It sets controls and may be triggered by workspace events from any thread, so the
            // whole update is marshalled to the UI thread.
            IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                if (MobileWorkspace.Current.ConnectionType == Commissioning.ConnectionType.RED)
                {
                    RegistryService.TryGetValue("RedAuthToken", out string token, null);

                    // With no stored access token the menu shows the guest state and invites the
                    // user to log in.
                    if (token is null)
                    {
                        CustomImage.Source = new ImageSourceConverter().ConvertFromInvariantString("ic_tmp.png") as ImageSource;
                        MobileWorkspace.Current.MenuTitle = () => ApplicaStrings.Guest;
                        MobileWorkspace.Current.MenuSubTitle = () => ApplicaStrings.TapToLogin;
                    }
                    else // Load visual contetnt for REDControl logged user
                    {
                        // Claims come back as name to list-of-values, because a JWT claim may
                        // repeat.
                        Dictionary<string, List<string>> tokenData = MobileWorkspace.DeserializeJWTToken(token);

                        try
                        {
                            tokenData.TryGetValue("name", out List<string> name);
                            tokenData.TryGetValue("preferred_username", out List<string> preferred_username);
                            tokenData.TryGetValue("email", out List<string> email);

                            // The title is a delegate read later, and it takes the first of name,
                            // preferred_username or email that exists; a token with only
                            // preferred_username shows that value. A null token map or any other
                            // exception leaves an empty title.
                            MobileWorkspace.Current.MenuTitle = () => name?.FirstOrDefault() ?? preferred_username?.FirstOrDefault() ?? email?.FirstOrDefault();
                        }
                        catch
                        {
                            MobileWorkspace.Current.MenuTitle = () => string.Empty;
                        }

                        try
                        {
                            tokenData.TryGetValue("resource_access", out List<string> resource_access);

                            // Only the first value of the claim is parsed. The subtitle is the
                            // first role listed under the Applica client, and a missing claim or
                            // bad JSON falls to the empty subtitle in the catch.
                            ResourceAccessDTO jsonRolesDeserialized = JsonConvert.DeserializeObject<ResourceAccessDTO>(resource_access.First());
                            MobileWorkspace.Current.MenuSubTitle = () => jsonRolesDeserialized?.Applica?.Roles?.FirstOrDefault();
                        }
                        catch
                        {
                            MobileWorkspace.Current.MenuSubTitle = () => string.Empty;
                        }

                        // If the connection check passes within the 5000 timeout, an avatar image
                        // is fetched from an online service, built from the current title text; if
                        // not, the local placeholder is used.
                        if (await IoC.Instance.Resolve<ObvaVex.Components.Services.IPlatformService>()?.IsConnectedAsync(5000))
                        {
                            CustomImage.Source = new ImageSourceConverter().ConvertFromInvariantString($"https://ui-avatars.com/api/?name={System.Uri.EscapeDataString(MobileWorkspace.Current.MenuTitle?.Invoke() ?? String.Empty)}&format=png&size=256&bold=true&&background=random&color=random") as ImageSource;
                        }
                        else
                        {
                            CustomImage.Source = new ImageSourceConverter().ConvertFromInvariantString("ic_tmp.png") as ImageSource;
                        }
                    }

                    // Raising these change notifications refreshes the bindings and lets
                    // ViewModel_PropertyChanged collapse empty rows.
                    ViewModel?.OnPropertyChanged("Title");
                    ViewModel?.OnPropertyChanged("Subtitle");

                    // In cloud mode this application constant decides whether the user block and
                    // its separator appear at all.
                    if (ApplicationConstants.ShowMenuRedLogin == true)
                    {
                        DescriptionsGrid.IsVisible = true;
                        Separator.IsVisible = true;
                    }
                    else
                    {
                        DescriptionsGrid.IsVisible = false;
                        Separator.IsVisible = false;
                    }
                }
                else  // Alternative view
                {
                    // Outside cloud mode the image is the last .png that the enumeration returns
                    // from the custom folder. A missing folder or a folder with no PNG gives the
                    // device placeholder.
                    string lastImage = Directory.Exists(MobileWorkspace.Current.Paths.CustomFolder)
                        ? Directory.EnumerateFiles(MobileWorkspace.Current.Paths.CustomFolder, "*.png").LastOrDefault()
                        : null;

                    CustomImage.Source = new ImageSourceConverter().ConvertFromInvariantString(lastImage ?? "ic_device_placeholder.png") as ImageSource;
                    DescriptionsGrid.IsVisible = true;
                    Separator.IsVisible = true;
                }
            });
        }

        private void MobileWorkspace_Disconnected(object sender, EventArgs e)
        {
            UpdateMenuContext();
        }

        private void MobileWorkspace_LoadCompleted(object sender, EventArgs e)
        {
            UpdateMenuContext();
        }

        /// <summary>
        /// A cloud connection change also rebuilds the menu entries, because those may depend on
        /// whether a user is signed in.
        /// </summary>
        private void MobileWorkspace_RedConnected(object sender, EventArgs e)
        {
            UpdateMenuContext();
            ViewModel?.SetMasterPageItems();
        }

        private void MobileWorkspace_RedDisconnected(object sender, EventArgs e)
        {
            UpdateMenuContext();
            ViewModel?.SetMasterPageItems();
        }

        /// <summary>
        /// Collapses grid row 1 (title) or row 2 (subtitle) to zero height when its text is null or
        /// whitespace, so an empty line leaves no gap. Other property names are ignored.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(() =>
            {
                switch (e.PropertyName)
                {
                    case "Title":
                        this.DescriptionsGrid.RowDefinitions[1].Height = string.IsNullOrWhiteSpace(this.ViewModel?.Title) ? new GridLength(0, GridUnitType.Absolute) : GridLength.Auto;
                        break;
                    case "Subtitle":
                        this.DescriptionsGrid.RowDefinitions[2].Height = string.IsNullOrWhiteSpace(this.ViewModel?.Subtitle) ? new GridLength(0, GridUnitType.Absolute) : GridLength.Auto;
                        break;
                }
            });
        }

        /// <summary>
        /// Taps on elements that have no binding context are ignored, so OnClick only receives null
        /// from the paths below.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender is BindableObject bindable)
            {
                if (bindable.BindingContext != null)
                {
                    OnClick?.Invoke(bindable.BindingContext);
                }
            }
        }

        private void RedUserAccessGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Runs off the UI thread because it awaits a connectivity check and a dialog; UI work
            // inside is dispatched back explicitly.
            Task.Run(async () =>
            {
                if (MobileWorkspace.Current.ConnectionType == Commissioning.ConnectionType.RED)
                {
                    RegistryService.TryGetValue("RedRefreshToken", out string refresh_token, null);

                    // Valid session not present
                    if ((refresh_token is null || MobileWorkspace.GetJwtExpirationDate(refresh_token) < DateTime.UtcNow))
                    {
                        IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(() =>
                        {
                            OnClick?.Invoke(null);
                        });

                        bool isConnected = await ViewModel?.PlatformService.IsConnectedAsync(5000);

                        // No internet connection
                        if (!isConnected)
                        {
                            ViewModel?.DialogService.ShowMessage(new DialogMessageSettings(Commissioning.Resources.CommissioningStrings.PleaseCheckYourInternetConnection, DialogMessageType.Warning));
                        }
                        else // With internet connection
                        {
                            // The same redirect string is escaped into the authorize URL and
                            // listed in Redirects, so the login view can recognise the callback
                            // when it arrives.
                            string redirect = ApplicationConstants.RedAuthRedirect + "://home";

                            // Builds an authorization-code request that forces a fresh login
                            // prompt and asks for the openid and profile scopes; its state and
                            // PKCE challenge bind the callback to this request.
                            var login = Red.RedAPI.NewLoginRequest();
                            RedLoginViewModel loginViewModel = new RedLoginViewModel
                            {
                                Url = Red.RedAPI.RED_Auth + "?response_type=code&state=" + login.state + "&prompt=login&client_id=" + ApplicationConstants.RedClient + "&scope=openid%20profile&redirect_uri=" + System.Uri.EscapeDataString(redirect) + "&code_challenge=" + login.codeChallenge + "&code_challenge_method=S256",
                                Redirects = new List<string> { redirect },
                                LoginRequest = login
                            };

                            loginViewModel.Appear();
                        }
                    }
                    // Valid session present
                    else if (await IoC.Instance.Resolve<IPopupService>()?.ShowMessage(new DialogMessageSettings(ApplicaStrings.LogoutRequest, ApplicaStrings.Logout, DialogMessageType.Question, DialogButton.OkCancel)) == ObvaVex.Components.Services.DialogResult.Ok)
                    {
                        IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(() =>
                        {
                            OnClick?.Invoke(null);
                        });

                        // After the user confirms, the cloud session is disconnected through the
                        // workspace, which raises RedDisconnected and so refreshes this menu, and
                        // then the app returns home.
                        MobileWorkspace.Current.OnRedDisconnected(ApplicaStrings.Disconnect, null);

                        if (MasterPageViewModel.HomeViewModelFactory != null)
                        {
                            MasterPageViewModel.HomeViewModelFactory()?.Appear();
                        }
                    }
                }
            });
        }
    }
}
