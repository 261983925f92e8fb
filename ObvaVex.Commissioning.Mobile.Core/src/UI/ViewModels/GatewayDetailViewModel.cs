/*
 * Backs a page that shows one gateway's connection type, status and devices, and lets the user add
 * a device or invite end users by e-mail. Each remote action first checks connectivity. It then
 * trades the stored refresh token for a new access token and saves the new token pair in the
 * registry. If any of these steps fails, the action stops and shows a dialog. An auth error also
 * disconnects and returns to the home view. The Refresh, AddDevice and RegisterEnduser commands
 * run on thread-pool tasks. CurrentGateway must be set before they run, since they read its ID and
 * Plant without null checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaVex.CloudServices;
using ObvaVex.CloudServices.Extensions.Contracts;
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Red;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using Newtonsoft.Json;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class GatewayDetailViewModel : BaseMobileNavigableViewModel
    {
        #region Public Constants
        /// <summary>
        /// Status strings compared against RedDevice.Status by DeviceAdapter.
        /// </summary>
        public const string CATEGORY_ONLINE = "ONLINE";
        public const string CATEGORY_LIFETEST = "LIFETEST";
        public const string CATEGORY_OFFLINE = "OFFLINE";
        public const string CATEGORY_ALARMS = "ALARMS";
        #endregion
        #region DeviceAdapter
        /// <summary>
        /// Wraps one RedDevice for binding, turning missing data into display defaults.
        /// </summary>
        public class DeviceAdapter : BaseViewModel
        {
            public string Title { get { return Item?.Description ?? string.Empty; } }
            public string AddressTitle { get { return ApplicaStrings.Address + ":"; } }
            /// <summary>
            /// A null Item or null address shows as "1", not as an empty string.
            /// </summary>
            public string Address { get { return Item?.DeviceAddress?.ToString() ?? "1"; } }
            public string ModelTitle { get { return ApplicaStrings.Model + ":"; } }
            public string Model { get { return Item?.DeviceModelDescription ?? string.Empty; } }
            public string Image { get { return Item?.DeviceImage?.DeviceImageBytes; } }
            public bool ShowImage { get { return Item?.DeviceImage?.DeviceImageBytes != null; } }
            /// <summary>
            /// LIFETEST counts as offline here, so a life-test device sets IsOffline and no other
            /// flag.
            /// </summary>
            public bool IsOffline { get { return Item?.Status == CATEGORY_OFFLINE || Item?.Status == CATEGORY_LIFETEST; } }
            public bool IsOnline { get { return Item?.Status == CATEGORY_ONLINE; } }
            public bool IsAlarm { get { return Item?.Status == CATEGORY_ALARMS; } }
            /// <summary>
            /// Only a null status is unknown; a status string outside the four constants leaves all
            /// four flags false.
            /// </summary>
            public bool IsUnknown { get { return Item?.Status == null; } }
            public RedDevice Item { get; set; }
            public DeviceAdapter(RedDevice item)
            {
                Item = item;
            }
            public void OnClick()
            {
            }
        }
        #endregion
        #region Protected Fields
        /// <summary>
        /// Null until RefreshDevices assigns it; OnAppear uses that null to detect the first visit.
        /// </summary>
        private List<DeviceAdapter> _devices;
        private DelegateCommand addDeviceCommand;
        private DelegateCommand registerEnduserCommand;
        #endregion
        #region Public Properties
        /// <summary>
        /// The getter never returns null, so a null list from the server binds as an empty list.
        /// The getter hands out a fresh list each time in that case, not the backing field.
        /// </summary>
        public List<DeviceAdapter> Devices { get { return _devices ?? new List<DeviceAdapter>(); } set { SetProperty(ref _devices, value); } }
        public RedGateway CurrentGateway { get; set; }
        /// <summary>
        /// Codes compared against CurrentGateway.ConnecionStatus; ForcePending can override them.
        /// </summary>
        public const string GTW_STATUS_OFFLINE = "0";
        public const string GTW_STATUS_ONLINE = "1";
        public const string GTW_STATUS_PENDING = "2";
        public string ConnectionImage
        {
            get
            {
                // Known part numbers map to a connection icon. Any other value, including a null
                // gateway, falls through to the Wi-Fi icon.
                switch (CurrentGateway?.PartNumber)
                {
                    case "GTW000MGP0":
                    case "GTW000T2G0":
                        return "ic_2g.png";
                    case "GTW000T4A0":
                    case "GTW000T4C0":
                    case "GTW000T4E0":
                    case "GTW000T4G0":
                    case "GTW00LT4E0":
                        return "ic_4g.png";
                    case "GTW000TWB0":
                        return "ic_eth.png";
                }
                return "ic_wifi.png";
            }
        }
        public int MaxDevices
        {
            get
            {
                // The two listed part numbers accept one device and all others accept ten;
                // ExecuteAddDevice enforces this limit before it adds a device.
                switch (CurrentGateway?.PartNumber)
                {
                    case "GTW000MWT0":
                    case "GTW000MGP0":
                        return 1;
                }
                return 10;
            }
        }
        public string ConnectionString
        {
            get
            {
                // Part numbers not listed give an empty label even when ConnectionImage picks an
                // icon for them.
                switch (CurrentGateway?.PartNumber)
                {
                    case "GTW000TWB0":
                        return "Ethernet";
                    case "GTW000MWT0":
                    case "GTW000TFA0":
                        return "Wi-Fi";
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// True for one minute after a "GTWStatusTime" timestamp is stored for this gateway's ID.
        /// Reading it has a side effect: when the stored time is missing or older, the key is
        /// removed. Example: a time stored 30 seconds ago gives 0.5 minutes, so the property is
        /// true; at 90 seconds it is false and the key is deleted.
        /// </summary>
        public bool ForcePending
        {
            get
            {
                if (IoC.Instance.Resolve<IRegistryService>().TryGetValue<DateTime>(RegistryKeys.GetProductKey("GTWStatusTime", CurrentGateway?.ID), out var time, DateTime.MinValue))
                {
                    if ((DateTime.UtcNow - time).TotalMinutes < 1)
                        return true;
                }
                IoC.Instance.Resolve<IRegistryService>().Remove(RegistryKeys.GetProductKey("GTWStatusTime", CurrentGateway?.ID));
                return false;
            }
        }
        /// <summary>
        /// Each status flag reads ForcePending, so each access hits the registry; while it is true
        /// the gateway shows as pending, not online or offline.
        /// </summary>
        public bool IsOffline { get { return ForcePending ? false : CurrentGateway?.ConnecionStatus == GTW_STATUS_OFFLINE; } }
        public bool IsOnline { get { return ForcePending ? false : CurrentGateway?.ConnecionStatus == GTW_STATUS_ONLINE; } }
        public bool IsPending { get { return ForcePending ? true : CurrentGateway?.ConnecionStatus == GTW_STATUS_PENDING; } }
        /// <summary>
        /// True when ConnecionStatus is null or any code other than "0", "1" or "2", and
        /// ForcePending is false.
        /// </summary>
        public bool IsUnknown { get { return !IsOffline && !IsOnline && !IsPending; } }
        public string Plant { get { return CurrentGateway?.Plant?.Description ?? string.Empty; } }
        public string Community { get { return CurrentGateway?.Plant?.Community?.Description ?? string.Empty; } }
        public string Gateway { get { return CurrentGateway?.Name ?? string.Empty; } }
        /// <summary>
        /// The command is created on first access and reused after that.
        /// </summary>
        public ICommand AddDevice { get { return addDeviceCommand ?? (addDeviceCommand = new DelegateCommand(ExecuteAddDevice)); } }
        public ICommand RegisterEnduser { get { return registerEnduserCommand ?? (registerEnduserCommand = new DelegateCommand(ExecuteRegisterEnduser)); } }
        /// <summary>
        /// Invoked after the server accepts a new device; ExecuteAddDevice ignores exceptions it
        /// throws.
        /// </summary>
        public Action OnDeviceAdded { get; set; }
        #endregion
        #region Constructors
        public GatewayDetailViewModel()
        {
            PageTitle = ApplicaStrings.GatewayDetail;
        }
        /// <summary>
        /// Checks the backing field rather than Devices, because that getter never returns null;
        /// after the first load has assigned a list, appearing again does not set IsRefreshing.
        /// </summary>
        public void OnAppear()
        {
            if (_devices == null)
                IsRefreshing = true;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Returns true only when the token refresh and the device fetch both succeed. Every
        /// failure shows a dialog and returns false, leaving the current Devices unchanged.
        /// </summary>
        public async Task<bool> RefreshDevices()
        {
            //check whether connection is available
            if (!await PlatformService.IsConnectedAsync(5000))
            {
                DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.PleaseCheckYourInternetConnection, DialogMessageType.Information, DialogButton.OK));
                return false;
            }

            //refresh access token
            IoC.Instance.Resolve<IRegistryService>().TryGetValue<string>("RedRefreshToken", out var refreshToken, null);
            // Item2 carries an error message, and a non-empty one means the refresh token is no
            // longer accepted. In that case the user is disconnected and the home view is shown.
            var auth = await RedAPI.RefreshPriberoJsonToken(refreshToken);
            if (!string.IsNullOrWhiteSpace(auth.Item2))
            {
                DialogService.ShowMessage(new DialogMessageSettings(auth.Item2, DialogMessageType.Information, DialogButton.OK));
                MobileWorkspace.Current.OnRedDisconnected(null, null);
                var home = MasterPageViewModel.HomeViewModelFactory?.Invoke();
                home?.Appear();
                return false;
            }
            // Item1 is the JSON body; a missing access token in it counts as an auth failure.
            var authResponse = JsonConvert.DeserializeObject<PriberoAuthenticationResponse>(auth.Item1);
            if (authResponse == null || string.IsNullOrWhiteSpace(authResponse.AccessToken))
            {
                //display error
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.AuthError, DialogMessageType.Information, DialogButton.OK));
                return false;
            }
            // Both tokens are stored so the next refresh uses the newly issued refresh token.
            RegistryService.TrySetValue("RedAuthToken", authResponse.AccessToken);
            RegistryService.TrySetValue("RedRefreshToken", authResponse.RefreshToken);

            // Throws if CurrentGateway is null, because ID is dereferenced directly.
            var result = await RedAPI.GetRedGatewayDevices(authResponse.AccessToken, CurrentGateway.ID.ToString(), PlatformService.IsVerboseDebugEnabled);
            if (!string.IsNullOrWhiteSpace(result.Error))
            {
                DialogService.ShowMessage(new DialogMessageSettings(result.Error, DialogMessageType.Information, DialogButton.OK));
                return false;
            }
            // Elements that are not RedDevice become adapters with a null Item. Such an adapter
            // shows an empty title, address "1" and IsUnknown true.
            Devices = result.devices?.Select(d => new DeviceAdapter(d as RedDevice))?.ToList();
            // Raised explicitly after the setter so bound lists update.
            OnPropertyChanged(nameof(Devices));
            return true;
        }
        #endregion
        #region Refresh
        private DelegateCommand refreshCommand;
        public ICommand Refresh { get { return refreshCommand ?? (refreshCommand = new DelegateCommand(ExecuteRefreshCommand)); } }
        private bool isRefreshing;
        public bool IsRefreshing { get { return isRefreshing; } set { isRefreshing = value; OnPropertyChanged(nameof(IsRefreshing)); } }
        /// <summary>
        /// Runs the fetch off the calling thread. The finally block clears IsRefreshing whether
        /// RefreshDevices returns true or false, or throws.
        /// </summary>
        private void ExecuteRefreshCommand()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    await RefreshDevices();
                }
                finally
                {
                    IsRefreshing = false;
                }
            });
        }
        #endregion
        #region Add Device
        /// <summary>
        /// Runs five steps: a device-count check, a token refresh, a model catalogue download, a
        /// model-picking loop, and the create-unit call. Returns inside the try skip the analytics
        /// LogEvent at the end, so the null-token branch logs the event itself.
        /// </summary>
        public void ExecuteAddDevice()
        {
            _ = Task.Run(async () =>
            {
                var analyticsService = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
                var eventName = "Action_RedDeviceRegistration";
                try
                {
                    // Example: on a gateway limited to 1 device with one device already listed, 1
                    // >= 1 blocks the add. The check uses the last fetched list and does not fetch
                    // a new one.
                    if ((Devices?.Count ?? 0) >= MaxDevices)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.MaxDevicesError, DialogMessageType.Information, DialogButton.OK));
                        return;
                    }
                    var loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                    var accessToken = await LoadingService.ExecuteOperationAsync(loadingOperation, GetAccessToken);
                    if (accessToken == null)
                    {
                        analyticsService?.LogEvent(eventName);
                        return;
                    }
                    loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                    var newestModelsResponse = await LoadingService.ExecuteOperationAsync(loadingOperation, async () =>
                    {
                        // Downloads the model catalogue path built from the configured tenant,
                        // falling back to the constant tenant when settings are null, with a 5000
                        // timeout value.
                        return await ContentManagerApi.ExtraDownload($"models/{ApplicationSettings.RedTenant ?? ApplicationConstants.RedTenant}/models.json", ApplicationSettings.WelsaliaPublicTenant ?? ContentManagerApi.PUBLIC_TENANT(), 5000, IoC.Instance.Resolve<IFirebasePerformanceService>());
                    });
                    string content = null;
                    // Any status other than OK leaves content null, and the picker then starts
                    // with an empty model list.
                    if (newestModelsResponse.StatusCode == System.Net.HttpStatusCode.OK)
                        content = await newestModelsResponse.Content.ReadAsStringAsync();
                    RedModel selectedModel = null;
                    string description = null;
                    bool rescan = false;
                    RedModel manual = null;
                    // Shows the model picker until the user picks a model, cancels, or a scan
                    // fails. In this do-while, "continue" jumps straight to the while test. So it
                    // exits whenever rescan is still false and repeats the picker only after a
                    // scan has set rescan to true.
                    do
                    {
                        rescan = false;
                        List<RedModel> models;
                        try
                        {
                            // The catalogue is parsed again on each pass so a scanned model is
                            // appended only once. A null parse result or a null models field
                            // throws into the catch and yields an empty list.
                            models = !string.IsNullOrWhiteSpace(content) ? JsonConvert.DeserializeObject<RedModelResponse>(content)?.models.ToList() : new List<RedModel>();
                        }
                        catch
                        {
                            models = new List<RedModel>();
                        }
                        // A model built from an earlier scan is offered in the list and also
                        // passed to the picker.
                        if (manual != null)
                            models.Add(manual);
                        var modelAndDescription = await IoC.Instance.Resolve<IPopupService>().RequestNewRedUnit(models, manual);
                        // A null result means the user dismissed the picker; rescan is false, so
                        // the loop ends with no model chosen.
                        if (modelAndDescription.HasValue == false)
                            continue;
                        // A result without the rescan flag ends the loop; a null model in it ends
                        // the loop with nothing chosen.
                        if (modelAndDescription.Value.rescan == false)
                        {
                            if (modelAndDescription.Value.model != null)
                            {
                                description = modelAndDescription.Value.description;
                                selectedModel = modelAndDescription.Value.model;
                            }
                            continue;
                        }
                        var detectedValue = await ScanUtils.ScanAsync();
                        if (detectedValue.HasValue == false)
                            continue;
                        // A scan that returns no value or a false success flag ends the loop,
                        // because rescan is not yet true.
                        if (!detectedValue.Value.Item2)
                            continue;
                        // From here every exit repeats the picker, including a scanned code with
                        // too few fields.
                        rescan = true;
                        // Example: "a|b|c|d|e|f" splits into six values; the first goes to the
                        // first constructor argument, the second argument is null, and the next
                        // five fill the rest in order. More than six fields are ignored.
                        var values = detectedValue.Value.result?.Split('|')?.ToList();
                        if (values == null || values.Count < 6)
                            continue;
                        manual = new RedModel(values[0], null, values[1], values[2], values[3], values[4], values[5]);
                    }
                    while (rescan);
                    // Cancelling anywhere in the loop returns here without calling the server.
                    if (selectedModel == null)
                    {
                        return;
                    }

                    loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                    var result = await LoadingService.ExecuteOperationAsync(loadingOperation, async () =>
                    {
                        // The chosen model's connection settings and code go to the server
                        // together with the description typed in the picker.
                        return await RedAPI.CreateUnit(accessToken, CurrentGateway.ID.ToString(), selectedModel.Port, selectedModel.Protocol, selectedModel.Baudrate, selectedModel.IPAddress, selectedModel.Address, selectedModel.Code, description);
                    });
                    // Disposes the response once either branch has handled it.
                    using (result)
                    if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        // Tries to show the server's own error message. If the body cannot be read
                        // or parsed, the catch shows a generic failure dialog.
                        try
                        {
                            var str = await result.Content.ReadAsStringAsync();
                            var err = JsonConvert.DeserializeObject<RedErrorResponse>(str);
                            List<string> btns = new List<string>() { ApplicaStrings.Ok };
                            // The extra button is offered only when verbose debugging is on; a
                            // Custom01 result shows the raw response body.
                            if (PlatformService.IsVerboseDebugEnabled)
                                btns.Add(ApplicaStrings.Details);
                            if (DialogService.ShowMessage(new DialogMessageSettings(err.GetErrorMessage(), ApplicaStrings.Error, DialogMessageType.Error, DialogButton.Custom, default, btns.ToArray())) == DialogResult.Custom01)
                                DialogService.ShowMessage(new DialogMessageSettings(str, ApplicaStrings.Details, DialogMessageType.Information, DialogButton.OK));
                        }
                        catch (Exception)
                        {
                            DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.OperationFailed, DialogMessageType.Information, DialogButton.OK));
                        }
                    }
                    else
                    {
                        try
                        {
                            // The callback is isolated so that its exceptions cannot block the
                            // refresh flag and the completion dialog below.
                            OnDeviceAdded?.Invoke();
                        }
                        catch
                        {
                        }
                        // Sets the flag the page uses to show refreshing state.
                        IsRefreshing = true;
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.OperationComplete, DialogMessageType.Information, DialogButton.OK));
                    }
                    // Records the model code for both success and server failure, but not when an
                    // exception skipped it.
                    analyticsService?.PutString("pribero_RedDeviceRegistration_model", selectedModel.Code);
                }
                catch (Exception)
                {
                }
                analyticsService?.LogEvent(eventName);
            });
        }
        #endregion
        #region Register Enduser
        /// <summary>
        /// Refreshes the token inside a loading operation and asks for comma-separated e-mails. It
        /// then invites each address in order and stops at the first failure, so addresses before
        /// it stay invited and later ones are not sent.
        /// </summary>
        public void ExecuteRegisterEnduser()
        {
            _ = Task.Run(async () =>
            {
                var loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                // Performs the same connectivity check, token refresh and token storage as
                // GetAccessToken, returning null on any failure.
                var accessToken = await LoadingService.ExecuteOperationAsync(loadingOperation, async () =>
                 {
                     if (!await PlatformService.IsConnectedAsync(5000))
                     {
                         DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.PleaseCheckYourInternetConnection, DialogMessageType.Information, DialogButton.OK));
                         return null;
                     }

                     //refresh access token
                     IoC.Instance.Resolve<IRegistryService>().TryGetValue<string>("RedRefreshToken", out var refreshToken, null);
                     var auth = await RedAPI.RefreshPriberoJsonToken(refreshToken);
                     if (!string.IsNullOrWhiteSpace(auth.Item2))
                     {
                         DialogService.ShowMessage(new DialogMessageSettings(auth.Item2, DialogMessageType.Information, DialogButton.OK));
                         MobileWorkspace.Current.OnRedDisconnected(null, null);
                         var home = MasterPageViewModel.HomeViewModelFactory?.Invoke();
                         home?.Appear();
                         return null;
                     }
                     var authResponse = JsonConvert.DeserializeObject<PriberoAuthenticationResponse>(auth.Item1);
                     if (authResponse == null || string.IsNullOrWhiteSpace(authResponse.AccessToken))
                     {
                         //display error
                         DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.AuthError, DialogMessageType.Information, DialogButton.OK));
                         return null;
                     }
                     RegistryService.TrySetValue("RedAuthToken", authResponse.AccessToken);
                     RegistryService.TrySetValue("RedRefreshToken", authResponse.RefreshToken);
                     return authResponse.AccessToken;
                 });
                if (accessToken == null)
                    return;
                IPopupService popupService = IoC.Instance.Resolve<IPopupService>();
                string input = await popupService.RequestInput(new DialogInputSettings(ApplicaStrings.AddMailRequest, ApplicaStrings.UserAccess,
                    (s) =>
                    {
                        if (string.IsNullOrWhiteSpace(s))
                            return ApplicaStrings.EmptyValueIsInvalid;
                        if (s.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).All((m) => Regex.IsMatch(m.Trim(), "^[a-zA-Z0-9_]+[_.-]?[a-zA-Z0-9_]+@[a-zA-Z0-9]+[a-zA-Z0-9-]*[a-zA-Z0-9](?:\\.[a-zA-Z0-9]+)*$")) == false)
                            return ApplicaStrings.InvalidValue;
                        return null;
                    }));
                // A null result means the input was cancelled, so nothing is sent.
                if (input == null)
                    return;
                var emails = input.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var email in emails)
                {
                    // The language sent is the two-letter code of the default UI culture,
                    // lowercased. The plant ID and the node of the plant's community come from
                    // CurrentGateway.
                    using (var response = await RedAPI.InviteEnduser(accessToken, email.Trim(), CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName.ToLower(), CurrentGateway.Plant.ID, CurrentGateway.Plant.Community.Node))
                        if (response.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            try
                            {
                                var str = await response.Content.ReadAsStringAsync();
                                var err = JsonConvert.DeserializeObject<RedErrorResponse>(str);
                                List<string> btns = new List<string>() { ApplicaStrings.Ok };
                                if (PlatformService.IsVerboseDebugEnabled)
                                    btns.Add(ApplicaStrings.Details);
                                if (DialogService.ShowMessage(new DialogMessageSettings(err.GetErrorMessage(), ApplicaStrings.Error, DialogMessageType.Error, DialogButton.Custom, default, btns.ToArray())) == DialogResult.Custom01)
                                    DialogService.ShowMessage(new DialogMessageSettings(str, ApplicaStrings.Details, DialogMessageType.Information, DialogButton.OK));
                            }
                            catch (Exception)
                            {
                                // A body that cannot be read or parsed falls back to a generic
                                // error dialog.
                                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.OperationFailed, ApplicaStrings.Error, DialogMessageType.Error, DialogButton.OK));
                            }

                            //operation failed
                            return;
                        }
                }
                //operation successful
                await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.OperationComplete, ApplicaStrings.User, DialogMessageType.Information, DialogButton.OK));
            });
        }
        #endregion
        #region Utilities
        /// <summary>
        /// Returns the new access token, or null after showing why it failed. Its callers treat
        /// null as "stop without calling the server".
        /// </summary>
        private async Task<string> GetAccessToken()
        {
            if (!await PlatformService.IsConnectedAsync(5000))
            {
                DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.PleaseCheckYourInternetConnection, DialogMessageType.Information, DialogButton.OK));
                return null;
            }

            //refresh access token
            IoC.Instance.Resolve<IRegistryService>().TryGetValue<string>("RedRefreshToken", out var refreshToken, null);
            var auth = await RedAPI.RefreshPriberoJsonToken(refreshToken);
            if (!string.IsNullOrWhiteSpace(auth.Item2))
            {
                DialogService.ShowMessage(new DialogMessageSettings(auth.Item2, DialogMessageType.Information, DialogButton.OK));
                MobileWorkspace.Current.OnRedDisconnected(null, null);
                var home = MasterPageViewModel.HomeViewModelFactory?.Invoke();
                home?.Appear();
                return null;
            }
            var authResponse = JsonConvert.DeserializeObject<PriberoAuthenticationResponse>(auth.Item1);
            if (authResponse == null || string.IsNullOrWhiteSpace(authResponse.AccessToken))
            {
                //display error
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.AuthError, DialogMessageType.Information, DialogButton.OK));
                return null;
            }
            RegistryService.TrySetValue("RedAuthToken", authResponse.AccessToken);
            RegistryService.TrySetValue("RedRefreshToken", authResponse.RefreshToken);
            return authResponse.AccessToken;
        }
        #endregion
    }
}
