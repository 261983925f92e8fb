/*
 * Runs a login and logout screen for a content service. The constructor prefills tenant, user name
 * and password from the registry service. The Login command then either logs in or logs out,
 * depending on whether a "ContentToken" registry entry exists. ButtonText reads that same token to
 * choose the button label, and it also sets LoginCredentialsEnabled. Both paths start with
 * CleanUp, and ExecuteCommand raises ButtonText after every attempt so that the label and field
 * state are evaluated again.
 */
using System;
using System.Linq;
using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class WelsaliaViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Blocks re-entry: a command fired while an attempt is still running returns at once, and
        /// the flag is cleared only in ExecuteCommand's finally block.
        /// </summary>
        bool executingCommand;
        bool loginCredentialsEnabled;
        string tenant;
        string userName;
        string password;
        DelegateCommand loginCommand;
        float topHeightRow = 150f;

        public bool LoginCredentialsEnabled
        {
            get => loginCredentialsEnabled;
            set => SetProperty(ref loginCredentialsEnabled, value);
        }

        public string Tenant
        {
            get => tenant;
            // These setters call value.Trim(), so assigning null to Tenant, UserName or Password
            // throws before SetProperty runs.
            set => SetProperty(ref tenant, value.Trim());
        }

        public string UserName
        {
            get => userName;
            set => SetProperty(ref userName, value.Trim());
        }

        public string Password
        {
            get => password;
            set => SetProperty(ref password, value.Trim());
        }

        /// <summary>
        /// When the default URL is non-blank, the placeholder is the tenant label followed by a
        /// space and the URL in quotes inside parentheses; otherwise it is the label alone.
        /// </summary>
        public string TenantPlaceHolder => ApplicaStrings.Tenant + (string.IsNullOrWhiteSpace(ApplicationConstants.ContentManagerDefaultUrl) ? string.Empty : " (\"" + ApplicationConstants.ContentManagerDefaultUrl + "\")");

        public string ButtonText
        {
            get
            {
                // Each read of ButtonText also updates LoginCredentialsEnabled, so the credential
                // fields are editable only while no token is stored.
                RegistryService.TryGetValue("ContentToken", out string token, null);
                LoginCredentialsEnabled = string.IsNullOrWhiteSpace(token);
                return string.IsNullOrWhiteSpace(token) ? ApplicaStrings.Login : ApplicaStrings.Logout;
            }
        }

        public float TopHeightRow
        {
            get => topHeightRow;
            set => SetProperty(ref topHeightRow, value);
        }

        /// <summary>
        /// The command is created on first access and the same instance is reused afterwards.
        /// </summary>
        public ICommand Login => loginCommand ?? (loginCommand = new DelegateCommand(ExecuteCommand));

        public WelsaliaViewModel()
        {
            RegistryService.TryGetValue("ContentTenant", out string tempTenant, string.Empty);
            Tenant = string.IsNullOrWhiteSpace(tempTenant) ? ApplicationConstants.ContentManagerDefaultAutoFill : tempTenant;
            RegistryService.TryGetValue("ContentUser", out string tempUser, string.Empty);
            UserName = tempUser;
            RegistryService.TryGetValue("ContentPassword", out string tempPassword, string.Empty);
            Password = tempPassword;
            PageTitle = ApplicaStrings.ContentManager;
        }

        void ExecuteCommand()
        {
            if (executingCommand)
                return;

            executingCommand = true;
            // The empty catch discards any exception from login or logout, and the finally block
            // still refreshes ButtonText and clears the guard.
            TaskUtils.DoAction(async () =>
            {
                try
                {
                    RegistryService.TryGetValue("ContentToken", out string token, null);
                    if (string.IsNullOrWhiteSpace(token))
                        await DoLogin();
                    else
                        DoLogout();
                }
                catch { }
                finally
                {
                    OnPropertyChanged(nameof(ButtonText));
                    executingCommand = false;
                }
            }, nameof(ExecuteCommand));
        }

        async System.Threading.Tasks.Task DoLogin()
        {
            // Stored credentials and the token are removed before validation, so even a rejected
            // form leaves the registry cleared.
            CleanUp();

            if (Tenant.Contains("//"))
                Tenant = Tenant.Split(new[] { "//" }, StringSplitOptions.None).LastOrDefault() ?? string.Empty;

            if (string.IsNullOrWhiteSpace(Tenant) || string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Password))
            {
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.FillAllFields, DialogMessageType.Error, DialogButton.OK));
                return;
            }

            await LoadingService.ExecuteOperationAsync(new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.CheckingAuth, 0, -1),
                async () =>
                {
                    string response = await MobileWorkspace.WelsaliaLogin(RegistryService, PlatformService, DialogService, Tenant, UserName, Password, false);
                    // A blank response counts as a failed login and leaves the page open.
                    if (string.IsNullOrWhiteSpace(response))
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.LoginFail, DialogMessageType.Error, DialogButton.OK));
                    else
                    {
                        // Closes the page first, then records the tenant for analytics and shows
                        // the success message with a 2000 argument without awaiting it.
                        Disappear();
                        IFirebaseAnalyticsService firebaseAnalytics = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
                        firebaseAnalytics?.PutString("pribero_PackLogin_tenant", Tenant);
                        firebaseAnalytics?.LogEvent("Action_PackLogin");
                        DialogService.ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.LoginSucceeded, DialogMessageType.Information, DialogButton.OK), 2000);
                    }
                });
        }

        void DoLogout()
        {
            // With the token removed, the ButtonText refresh that follows shows the login label
            // and enables the cleared fields again.
            CleanUp();
            Tenant = string.Empty;
            UserName = string.Empty;
            Password = string.Empty;
            IFirebaseAnalyticsService firebaseAnalytics = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
            firebaseAnalytics?.LogEvent("Action_PackLogout");
        }

        void CleanUp()
        {
            RegistryService.Remove("ContentTenant");
            RegistryService.Remove("ContentUser");
            RegistryService.Remove("ContentPassword");
            RegistryService.Remove("ContentToken");
            RegistryService.Remove("ContentEnvironment");
            RegistryService.Remove("PriberoUserEnabled");
            RegistryService.Remove("LoggedAsDeveloper");
            // Clearing the session also turns verbose debugging off on the platform service.
            PlatformService.IsVerboseDebugEnabled = false;
        }
    }
}
