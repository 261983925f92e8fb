/*
 * Signs the user in to one of two remote services before remote plants are listed.
 * AuthenticateTera posts tenant, user name and password for a token, saves the credentials and the
 * token in the registry on success, then initialises RemotePlantsViewModel for TERA.
 * AuthenticateRed opens a browser login page in a web view, using an OAuth authorization-code
 * request with PKCE. Both check the network first, set MobileWorkspace.Current.IsAutoConnecting,
 * and set AutoConnectCompletedEvent when they finish or give up.
 */
using ObvaVex.Commissioning.Mobile.Red;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Resources;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.CloudServices;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Communication;
using ObvaVex.Targeting;
using ObvaVex.Components.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Services;
using ObvaVex.Commissioning.Mobile.Welsalia;
using System.Reactive;
using System.Reactive.Linq;
using Device = Xamarin.Forms.Device;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class ConnectionViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Device families read from the type in a BLE advertisement's manufacturer data. The BLE
        /// connection uses PJ and ACU to pick Modbus node 1 without asking, and uses PJ to mark the
        /// connected device type.
        /// </summary>
        public enum PriberoBleDeviceType
        {
            NONE,
            PJ,
            ACU,
            PGDX,
            GTWBT
        }

        private async Task AuthenticateTera(LoadingOperation operation, bool autoConnect)
        {
            if (await PlatformService.IsConnectedAsync(5000))
            {
                MobileWorkspace.Current.IsAutoConnecting = autoConnect;

                try
                {
                    using var response = await WelsaliaAPI.PostTeraToken(Tenant, UserName, Password);
                    // A non-OK status ends the attempt here and clears the token. In verbose debug
                    // mode the dialog shows the status code and content as diagnosis instead of
                    // the plain login-failure warning.
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        AutoConnectCompletedEvent?.Set();
                        token = null;
                        if (PlatformService.IsVerboseDebugEnabled)
                        {
                            DebugLogsUtils.WriteLine($"{CommissioningStrings.DiagnosisInfo}:{Environment.NewLine}{response.StatusCode}:{response.Content}");
                            DialogService.ShowMessage(new DialogMessageSettings(string.Format("{0}{1}:{2}", Environment.NewLine, response.StatusCode, response.Content), CommissioningStrings.DiagnosisInfo, DialogMessageType.Error));
                        }
                        else
                        {
                            DebugLogsUtils.WriteLine(ApplicaStrings.LoginFail ?? "");
                            DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.LoginFail, DialogMessageType.Warning));
                        }

                        return;
                    }

                    var content = await response.Content.ReadAsStringAsync();
                    token = Newtonsoft.Json.JsonConvert.DeserializeObject<TokenResponse>(content)?.Token;
                }
                catch (Exception exception)
                {
                    // An exception clears the token. Outside verbose mode nothing is shown here,
                    // so the user sees only the warning below.
                    token = null;
                    if (PlatformService.IsVerboseDebugEnabled)
                    {
                        DebugLogsUtils.WriteLine(exception.Message + Environment.NewLine + exception.StackTrace);
                        DialogService.ShowMessage(new DialogMessageSettings(exception.Message + Environment.NewLine + exception.StackTrace, ApplicaStrings.LoginFail, DialogMessageType.Error));
                    }
                }

                // This is reached with no token after an exception, or when the response body
                // carries no token. In verbose mode an exception therefore shows both the
                // diagnosis dialog and this warning.
                if (token == null)
                {
                    AutoConnectCompletedEvent?.Set();
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.LoginFail, DialogMessageType.Warning));
                    return;
                }

                // The tenant, user name, password and token are written to the registry only once
                // a token has been obtained.
                RegistryService.TrySetValue(RegistryKeys.GetProductKey("Tenant", RegistryKeys.TENANT_KEY), Tenant);
                RegistryService.TrySetValue(RegistryKeys.GetProductKey("Tenant", RegistryKeys.USER_KEY), UserName);
                RegistryService.TrySetValue(RegistryKeys.GetProductKey("Tenant", RegistryKeys.PASSWORD_KEY), Password);
                RegistryService.TrySetValue("Token", token);

                ButtonText = ApplicaStrings.Connect;
                await RemotePlantsViewModel.Init(false, operation, autoConnect, ConnectionType.TERA);
                // Moves to subpage 1 when the initialisation found content, and to subpage 0
                // otherwise.
                SubpageIndex = RemotePlantsViewModel.IsContentAvailable ? 1 : 0;
                await Task.Delay(300);
                AutoConnectCompletedEvent?.Set();
            }
            else
            {
                DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.PleaseCheckYourInternetConnection, DialogMessageType.Warning));
                AutoConnectCompletedEvent?.Set();
            }
        }

        private async Task AuthenticateRed(LoadingOperation operation, bool autoConnect)
        {
            if (await PlatformService.IsConnectedAsync(5000))
            {
                MobileWorkspace.Current.IsAutoConnecting = autoConnect;

                redLoginRequest = RedAPI.NewLoginRequest();
                // The state and S256 code challenge come from the new login request kept in
                // redLoginRequest. The redirect URI is escaped because it is embedded as a query
                // value.
                var auth = $"{RedAPI.RED_Auth}?response_type=code&state={redLoginRequest.state}&prompt=login&client_id={ApplicationConstants.RedClient}&scope=openid%20profile&redirect_uri={Uri.EscapeDataString(RedAuthRedirect)}&code_challenge={redLoginRequest.codeChallenge}&code_challenge_method=S256";
                URL = auth;
                // The method switches to subpage 2 and asks the view to load URL, but does not
                // wait for the user to sign in. AutoConnectCompletedEvent is therefore set about
                // 300 ms later either way.
                SubpageIndex = 2;
                LoadRedLoginWebView?.Invoke();

                await Task.Delay(300);
                AutoConnectCompletedEvent?.Set();
            }
            else
            {
                DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.PleaseCheckYourInternetConnection, DialogMessageType.Warning));
                AutoConnectCompletedEvent?.Set();
            }
        }
    }
}
