/*
 * Completes the Red sign-in after a web login redirects back. The view holds Url, Redirects and
 * LoginRequest. When the redirect's values arrive, OnRedRedirectDetected checks the state and
 * trades the authorization code for tokens. It then stores the tokens in the registry, tells the
 * workspace it is connected and greets the user by a name taken from the token. Every path,
 * including failures, ends by closing the screen.
 */
using ObvaVex.Commissioning.Mobile.Red;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Components.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Resources;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class RedLoginViewModel : BaseMobileNavigableViewModel
    {
        #region Private Variables

        private string url;
        private List<string> redirects;

        #endregion

        #region Public Properties

        public string Url
        {
            get { return url; }
            set { SetProperty(ref url, value); }
        }

        /// <summary>
        /// Only the first entry is used, as the redirect URI sent with the code exchange.
        /// </summary>
        public List<string> Redirects
        {
            get { return redirects; }
            set { SetProperty(ref redirects, value); }
        }

        /// <summary>
        /// The state and PKCE code verifier of the login that <see cref="Url"/> asks for.
        /// </summary>
        public (string state, string codeVerifier, string codeChallenge) LoginRequest { get; set; }

        #endregion

        public RedLoginViewModel() : base()
        {
        }

        /// <summary>
        /// values holds the redirect's parameters by name, and both code and state must be present.
        /// </summary>
        public async Task OnRedRedirectDetected(Dictionary<string, string> values)
        {
            try
            {
                IoC.Instance.Resolve<IFirebaseAnalyticsService>()?
                 .LogEvent("Action_RedLogin");

                // A missing code or state, or a state that differs from the one in LoginRequest,
                // ends silently, but the finally block still closes the screen.
                if (values == null || !values.ContainsKey("code") || !values.TryGetValue("state", out string state) || state != LoginRequest.state)
                    return ;

                // Sends the code together with the PKCE code verifier, so the token endpoint can
                // match it against the code challenge of the login request.
                var userResponse = await RedAPI.PriberoJsonTokenFromCode(values["code"], Redirects.FirstOrDefault(), LoginRequest.codeVerifier);
                var userResponseAdapter = JsonConvert.DeserializeObject<PriberoAuthenticationResponse>(userResponse.contentJson);
                // Tokens are saved and the workspace is notified only when the access token is
                // present and not blank.
                if(userResponseAdapter != null && !string.IsNullOrWhiteSpace(userResponseAdapter.AccessToken))
                {
                    RegistryService.TrySetValue<string>("RedAuthToken", userResponseAdapter.AccessToken);
                    RegistryService.TrySetValue<string>("RedRefreshToken", userResponseAdapter.RefreshToken);
                    MobileWorkspace.Current.OnRedConnected(this);
                }

                var accessToken = userResponseAdapter?.AccessToken;
                // An empty response body or a response without an access token leaves this null
                // and shows the login-failure warning.
                if (accessToken == null)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.LoginFail, DialogMessageType.Warning));
                    return;
                }

                var jwtTokenDictionary = MobileWorkspace.DeserializeJWTToken(accessToken);
                // The greeting name falls back from name to preferred_username to email, using the
                // first value of each claim; if none of them exists, the format receives null.
                jwtTokenDictionary.TryGetValue("name", out var jwtclaimname);
                jwtTokenDictionary.TryGetValue("preferred_username", out var jwtclaimpreferred_username);
                jwtTokenDictionary.TryGetValue("email", out var jwtclaimemail);
                DialogService.ShowMessageAsync(new DialogMessageSettings(
                    string.Format(ApplicaStrings.LoggedInAs,
                     jwtclaimname?.FirstOrDefault() ?? jwtclaimpreferred_username?.FirstOrDefault() ?? jwtclaimemail?.FirstOrDefault()),
                     DialogMessageType.Warning), 2000);
            }
            catch (Exception)
            {
                // Any exception from the request, the JSON parsing or the token decoding gives the
                // same login-failure warning.
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.LoginFail, DialogMessageType.Warning));
            }
            finally
            {
                // Runs on every path, so the login screen closes after success, rejection or
                // error.
                Disappear();
            }
        }
    }
}
