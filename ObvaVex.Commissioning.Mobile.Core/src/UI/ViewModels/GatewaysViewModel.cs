/*
 * Fetches the user's gateways from a remote API, shows them filtered by status and community
 * categories, and runs a step-by-step wizard that registers a new gateway. RefreshGateways renews
 * the stored access token with the stored refresh token, loads the gateways and rebuilds the
 * category list, then raises change notifications on the UI thread. ShowGateway decides which
 * gateways FilteredGateways returns, based on the enabled categories. ExecuteAddGateway goes
 * through scan, token renewal, data entry, plant choice, optional location, creation and optional
 * invitations, and stops at the first cancel or failure. After a registration, a timestamp in the
 * registry makes GatewayAdapter report that gateway as pending for one minute.
 */
using GalaSoft.MvvmLight.Command;
using ObvaVex.Commissioning.Mobile.Red;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Components;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;


namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Gateways view model.
    /// </summary>
    public class GatewaysViewModel : Mobile.ViewModels.BaseClasses.BaseMobileNavigableViewModel
    {
        #region -- Constants -- 

        /// <summary>
        /// Status codes compared against RedGateway.ConnecionStatus and used as keys of the status
        /// categories. Any other value is shown as unknown.
        /// </summary>
        public const string GTW_STATUS_OFFLINE = "0";
        public const string GTW_STATUS_ONLINE = "1";
        public const string GTW_STATUS_PENDING = "2";

        #endregion

        #region -- Private fields --

        /// <summary>
        /// Stays null until the first refresh sets it. OnAppear relies on that null to tell whether
        /// a load has happened yet.
        /// </summary>
        private List<GatewayAdapter> _gateways;

        private DelegateCommand addGatewayCommand;

        private DelegateCommand refreshCommand;
        private bool isRefreshing;

        #endregion

        #region -- Public properties --

        /// <summary>
        /// Never returns null. When no list is held, each read gets a new empty list, so
        /// FilteredGateways and the category building in RefreshGateways can enumerate without null
        /// checks.
        /// </summary>
        private List<GatewayAdapter> Gateways
        {
            get
            {
                return _gateways ?? new List<GatewayAdapter>();
            }
            set => SetProperty(ref _gateways, value);
        }

        /// <summary>
        /// Recomputed on every read: keeps the gateways ShowGateway accepts and sorts them by
        /// Item.Name. Changing a category therefore only needs a change notification for this
        /// property, not a stored list.
        /// </summary>
        public List<GatewayAdapter> FilteredGateways
            => Gateways
                .Where(n => ShowGateway(n))
                .OrderBy(n => n.Item.Name)
                .ToList();

        /// <summary>
        /// Replaced with new instances by each successful refresh, so every category comes back
        /// disabled after a refresh.
        /// </summary>
        public List<GatewayCategoryAdapter> Categories { get; set; }

        public ICommand AddGateway => addGatewayCommand ?? (addGatewayCommand = new DelegateCommand(ExecuteAddGateway));

        #endregion

        #region -- Constructor --

        /// <summary>
        /// Starts with the three status categories only. Community categories are added later by
        /// RefreshGateways.
        /// </summary>
        public GatewaysViewModel()
        {
            this.PageTitle = ApplicaStrings.Gateways;
            Categories = new List<GatewayCategoryAdapter>()
            {
                GatewayCategoryAdapter.FromStatus(GTW_STATUS_OFFLINE),
                GatewayCategoryAdapter.FromStatus(GTW_STATUS_ONLINE),
                GatewayCategoryAdapter.FromStatus(GTW_STATUS_PENDING)
            };
        }

        #endregion 

        /// <summary>
        /// Only raises IsRefreshing, and only when no gateway list has been loaded yet.
        /// RefreshGateways is not called here.
        /// </summary>
        public void OnAppear()
        {
            if (_gateways == null)
            {
                IsRefreshing = true;
            }           
        }

        #region -- Interface Implementations --

        /// <summary>
        /// Returns false after showing a warning when there is no connection, when the token
        /// renewal or gateway request reports an error, or when the response has no access token.
        /// Returns true after the list and categories are replaced. The finally block clears
        /// IsRefreshing on every path, including exceptions, which still propagate to the caller.
        /// </summary>
        public async Task<bool> RefreshGateways()
        {
            try
            {
                if (!await PlatformService.IsConnectedAsync())
                {
                    DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.PleaseCheckYourInternetConnection, DialogMessageType.Warning, DialogButton.OK));
                    return false;
                }

                IRegistryService registryService = IoC.Instance.Resolve<IRegistryService>();
                
                string refreshToken;
                // A missing refresh token is passed on as null; how the API treats it is up to
                // RedAPI.
                if (!registryService.TryGetValue<string>("RedRefreshToken", out refreshToken))
                    refreshToken = null;

                (string tokenResponse, string errorMsg) = await RedAPI.RefreshPriberoJsonToken(refreshToken);
                // A renewal error counts as a lost session: the workspace is told the connection
                // is gone and the home view is shown.
                if (!string.IsNullOrWhiteSpace(errorMsg))
                {
                    DialogService.ShowMessage(new DialogMessageSettings(errorMsg, DialogMessageType.Warning, DialogButton.OK));

                    MobileWorkspace.Current.OnRedDisconnected(null,null);
                    MasterPageViewModel.HomeViewModelFactory?.Invoke()?.Appear();
                    return false;
                }

                PriberoAuthenticationResponse response = JsonConvert.DeserializeObject<PriberoAuthenticationResponse>(tokenResponse);

                if (response == null || string.IsNullOrWhiteSpace(response.AccessToken))
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.AuthError, DialogMessageType.Warning, DialogButton.OK));
                    return false;
                }

                // Both tokens are saved before the gateway request, so the renewed pair is kept
                // even if that request then fails.
                RegistryService.TrySetValue("RedAuthToken", response.AccessToken);
                RegistryService.TrySetValue("RedRefreshToken", response.RefreshToken);

                (string inviteError, IEnumerable<RedGateway> gateways) = await RedAPI.GetRedGateways(response.AccessToken, PlatformService.IsVerboseDebugEnabled);

                if (!string.IsNullOrWhiteSpace(inviteError))
                {
                    DialogService.ShowMessage(new DialogMessageSettings(inviteError, DialogMessageType.Warning, DialogButton.OK));
                    return false;
                }

                // A null gateway sequence leaves the backing field null, which the getter turns
                // into an empty list. Each adapter gets OnDeviceAdded so the detail page can
                // trigger a refresh.
                Gateways = gateways?.Select(g => new GatewayAdapter(g, OnDeviceAdded)).ToList();

                List<GatewayCategoryAdapter> categories = new List<GatewayCategoryAdapter>()
                {
                    GatewayCategoryAdapter.FromStatus(GTW_STATUS_OFFLINE),
                    GatewayCategoryAdapter.FromStatus(GTW_STATUS_ONLINE),
                    GatewayCategoryAdapter.FromStatus(GTW_STATUS_PENDING)
                };
                // Adds one community category per distinct Community, ordered by description. The
                // Node check skips a community whose key is already present. A gateway without
                // plant or community yields a category with a null key, so at most one such
                // category is added.
                Gateways.Select(c => c.Item?.Plant?.Community).Distinct().OrderBy(c => c?.Description).ForEach(c =>
                {
                    if (!categories.Any(cat => cat.Type == GatewaysViewModel.GatewayCategoryType.Community && cat.Key == c?.Node))
                    {
                        categories.Add(GatewaysViewModel.GatewayCategoryAdapter.FromName(c));
                    }
                });
                // Only these new instances are subscribed, so toggling any of them refreshes
                // FilteredGateways.
                foreach(GatewayCategoryAdapter cat in categories)
                {
                    cat.StatusChanged += Categories_StatusChanged;
                }
                Categories = categories;

                // The notifications are marshalled to the UI thread because this method runs on a
                // background task when started from the Refresh command.
                IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(() =>
                {
                    OnPropertyChanged(nameof(Gateways));
                    OnPropertyChanged(nameof(FilteredGateways));
                    OnPropertyChanged(nameof(Categories));
                });

                return true;
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// With no category enabled, every gateway is shown. Otherwise a gateway is shown when it
        /// matches any enabled category, so the filters combine with OR. For example, with Online
        /// and community X enabled, an offline gateway in X is shown. Status matching uses the raw
        /// ConnecionStatus, not ForcePending.
        /// </summary>
        public bool ShowGateway(GatewayAdapter gateway)
        {
            if (Categories.Count(c => c.IsEnabled) == 0)
            {
                return true;
            }
            return Categories
                .Where(c => c.IsEnabled)
                .Any(c =>
                    (c.Type == GatewayCategoryType.Status && c.Key != null && c.Key == gateway.Item.ConnecionStatus) ||
                    (c.Type == GatewayCategoryType.Community && c.Key == gateway.Item?.Plant?.Community?.Node)
                    );
        }

        /// <summary>
        /// Raised by GatewayCategoryAdapter.OnClick. Only the filtered list changes, so only that
        /// property is announced.
        /// </summary>
        private void Categories_StatusChanged(object sender, EventArgs e)
        {

            IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(() =>
            {
                OnPropertyChanged(nameof(FilteredGateways));
            });
        }

        /// <summary>
        /// Validator for the plant description input: it returns an error text for blank input and
        /// null to accept.
        /// </summary>
        private string ValidatePlantName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return CommissioningStrings.NameCannotBeEmpty;
            }
            return null;
        }

       

        /// <summary>
        /// The whole wizard runs on a thread-pool task, so the caller returns at once. Each cancel
        /// or failure logs the same analytics event without parameters and stops. Exceptions that
        /// escape are handled by the continuation at the end.
        /// </summary>
        public void ExecuteAddGateway()
        {
            Task.Run(async () =>
            {
                ObvaVex.Commissioning.Services.Contracts.IFirebaseAnalyticsService firebase = IoC.Instance.Resolve<ObvaVex.Commissioning.Services.Contracts.IFirebaseAnalyticsService>();
                string firebaseEvent = "Action_RedGatewayRegistration";
                // Analytics values sent only after a successful registration: whether the user
                // agreed to share a location, and whether a new plant was created.
                bool positionAccepted = false;
                bool newPlant = false;
                string partNumber = null;
                string serialNumber = null;
                string uuid = null;
                string ccv = null;
                string description = null;

                (string, bool)? gatewayInfo = await ScanUtils.ScanAsync(ApplicaStrings.AddManually);
                // A null scan result means the user backed out, so nothing further is shown.
                if (!gatewayInfo.HasValue)
                {
                    firebase?.LogEvent(firebaseEvent);
                    return;
                }

                // When the flag is set, Item1 is treated as scanned text split on '|'. Field 0 is
                // ignored and fields 1 to 4 fill part number, serial number, UUID and CCV. For
                // example, "X|P1|S1|U1|C1" gives UUID "U1" and the default description "GTW_U1".
                // When the flag is not set, all fields stay null and are typed by hand.
                if (gatewayInfo.Value.Item2)
                {
                    string[] qrFields = gatewayInfo.Value.Item1?.Split(new string[] { "|" },StringSplitOptions.None);
                    // Fewer than five fields cannot fill all four values, so the scan is rejected.
                    if (qrFields == null || qrFields.Length < 5)
                    {
                        firebase?.LogEvent(firebaseEvent);
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.InvalidQR, DialogMessageType.Warning, DialogButton.OK));
                        return;
                    }
                    partNumber = qrFields[1];
                    serialNumber = qrFields[2];
                    uuid = qrFields[3];
                    ccv = qrFields[4];
                    description = "GTW_" + uuid; 
                }

                ObvaVex.Components.Services.LoadingOperation loadingAccessToken = new ObvaVex.Components.Services.LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                // Repeats the token renewal of RefreshGateways inside a loading indicator. It
                // returns null on every failure after showing its own message, so the caller only
                // checks for null.
                string accessToken = await this.LoadingService.ExecuteOperationAsync(loadingAccessToken, async () =>
                {
                    if (!await PlatformService.IsConnectedAsync())
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.PleaseCheckYourInternetConnection, DialogMessageType.Warning, DialogButton.OK));
                        return null;
                    }

                    IRegistryService registryService = IoC.Instance.Resolve<IRegistryService>();

                    string refreshToken;
                    if (!registryService.TryGetValue<string>("RedRefreshToken", out refreshToken))
                        refreshToken = null;

                    (string tokenResponse, string errorMsg) = await RedAPI.RefreshPriberoJsonToken(refreshToken);
                    if (!string.IsNullOrWhiteSpace(errorMsg))
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(errorMsg, DialogMessageType.Warning, DialogButton.OK));

                        MobileWorkspace.Current.OnRedDisconnected(null, null);
                        MasterPageViewModel.HomeViewModelFactory?.Invoke()?.Appear();
                        return null;
                    }

                    PriberoAuthenticationResponse response = JsonConvert.DeserializeObject<PriberoAuthenticationResponse>(tokenResponse);

                    if (response == null || string.IsNullOrWhiteSpace(response.AccessToken))
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.AuthError, DialogMessageType.Warning, DialogButton.OK));
                        return null;
                    }

                    RegistryService.TrySetValue("RedAuthToken", response.AccessToken);
                    RegistryService.TrySetValue("RedRefreshToken", response.RefreshToken);
                    return response.AccessToken;
                });

                if (accessToken == null)
                {
                    firebase?.LogEvent(firebaseEvent);
                    return;
                }

                // Five fields, prefilled with the scanned values. The fifth argument is true
                // exactly when a value was scanned, and is always false for the description. Each
                // validator accepts any non-blank text.
                List<string> data = await IoC.Instance.Resolve<IPopupService>().RequestMultipleInput(
                    null,
                    ApplicaStrings.NewGateway,
                    new List<EntryInputData>() {
                        new EntryInputData(ApplicaStrings.PartNumber, "GTW000T4A0",partNumber, DialogInputType.Default, !string.IsNullOrWhiteSpace(partNumber), text => !string.IsNullOrWhiteSpace(text) ? null : ApplicaStrings.Error),
                        new EntryInputData(ApplicaStrings.SerialNumber, "01234567890123456789",serialNumber, DialogInputType.Default, !string.IsNullOrWhiteSpace(serialNumber), text => !string.IsNullOrWhiteSpace(text) ? null : ApplicaStrings.Error),
                        new EntryInputData(ApplicaStrings.UUID, "0123456789AB", uuid, DialogInputType.Default, !string.IsNullOrWhiteSpace(uuid), text => !string.IsNullOrWhiteSpace(text) ? null : ApplicaStrings.Error),
                        new EntryInputData(ApplicaStrings.CCV, "0123", ccv, DialogInputType.Default, !string.IsNullOrWhiteSpace(ccv), text => !string.IsNullOrWhiteSpace(text) ? null : ApplicaStrings.Error),
                        new EntryInputData(ApplicaStrings.Description, ApplicaStrings.Description,description, DialogInputType.Default, false, text => !string.IsNullOrWhiteSpace(text) ? null : ApplicaStrings.Error),
                    }
                    );

                // A null result or any blank entry stops the wizard. The indexes below follow the
                // order of the entries above.
                if(data == null || data.Any(s => string.IsNullOrWhiteSpace(s)))
                {
                    firebase?.LogEvent(firebaseEvent);
                    return;
                }

                partNumber = data[0];
                serialNumber = data[1];
                uuid = data[2];
                ccv = data[3];
                description = data[4];

                ObvaVex.Components.Services.LoadingOperation loadingTree = new ObvaVex.Components.Services.LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                (string treeError, IEnumerable<Usercommunitiestree> tree) = await LoadingService.ExecuteOperationAsync(loadingTree, async () =>
                {
                    return await RedAPI.GetRedPlantsTree(accessToken, PlatformService.IsVerboseDebugEnabled);
                });

                // The error check comes before tree is used, so the tree is only read when no
                // error text was returned.
                if (!string.IsNullOrWhiteSpace(treeError))
                {
                    firebase?.LogEvent(firebaseEvent);
                    DialogService.ShowMessage(new DialogMessageSettings(treeError, DialogMessageType.Warning, DialogButton.OK));
                    return;
                }

                (string plant, string community)? selectPlantResponse = await IoC.Instance.Resolve<IPopupService>().CustomRequest(
                    ApplicaStrings.SelectOrCreatePlantMessage,
                    ApplicaStrings.NewGateway,
                    tree.ToList());

                if(!selectPlantResponse.HasValue)
                {
                    firebase?.LogEvent(firebaseEvent);
                    return;
                }

                string lat = null;
                string lon = null;
                string plantDescription = null;

                // Only a new plant asks for a description and an optional location. An existing
                // plant keeps plantDescription, lat and lon null.
                if(selectPlantResponse?.plant == null)
                {
                    newPlant = true;
                    plantDescription = await IoC.Instance.Resolve<IPopupService>().RequestInput(new DialogInputSettings(ApplicaStrings.PlantDescription, ApplicaStrings.NewPlant,ValidatePlantName));
                    if (plantDescription == null)
                    {
                        firebase?.LogEvent(firebaseEvent);
                        return;
                    }

                    if (await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.SetPlantLocationMessage, ApplicaStrings.NewPlant, DialogMessageType.Question, DialogButton.YesNo)) == DialogResult.Yes)
                    {
                        // Records that the user agreed to share a location, even if the permission
                        // is refused or no position is found afterwards.
                        positionAccepted = true;
                        // The permission request is run through the dispatcher so it is shown from
                        // the UI thread, since this code runs on a background task.
                        if(await IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(async () => await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>())== Xamarin.Essentials.PermissionStatus.Granted)
                        {
                            ObvaVex.Services.GeolocationPosition location = await IoC.Instance.Resolve<ObvaVex.Services.IGeolocationService>().TryGetPositionAsync();
                            // An unknown position leaves lat and lon null. The user can still go
                            // on without coordinates or cancel.
                            if (location != ObvaVex.Services.GeolocationPosition.Unknown)
                            {
                                lat = location.Latitude?.ToString();
                                lon = location.Longitude?.ToString();
                            }
                            else
                            {
                                if(await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.LocationGetFailed + Environment.NewLine + ApplicaStrings.ContinueAnywayQuestion,ApplicaStrings.Error, DialogMessageType.Question, DialogButton.YesNo))!= DialogResult.Yes)
                                {
                                    firebase?.LogEvent(firebaseEvent);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            if (await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.LocationPermissionNeeded + Environment.NewLine + ApplicaStrings.ContinueAnywayQuestion, ApplicaStrings.Error, DialogMessageType.Question, DialogButton.YesNo)) != DialogResult.Yes)
                            {
                                firebase?.LogEvent(firebaseEvent);
                                return;
                            }
                        }
                    }
                }

                // A new plant gets a generated code: the eight bytes of the current UTC tick count
                // as 16 hex characters, followed by the UUID. With a 12-character UUID this makes
                // 28 characters and is kept whole. A 20-character UUID makes 36 and is cut to 30.
                // Existing codes are cut to 30 as well.
                string plantCode = selectPlantResponse?.plant;
                if (plantCode == null)
                {
                    plantCode = string.Join("", BitConverter.GetBytes(DateTime.UtcNow.Ticks).Select((b) => string.Format("{0:X2}", b))) + uuid;
                }
                plantCode = plantCode.Substring(0, Math.Min(plantCode.Length, 30));

                ObvaVex.Components.Services.LoadingOperation loadingCreateGateway = new ObvaVex.Components.Services.LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                System.Net.Http.HttpResponseMessage createGateway = await LoadingService.ExecuteOperationAsync(loadingCreateGateway, async () =>
                {
                    return await RedAPI.CreateGateway(
                        accessToken,
                        selectPlantResponse?.plant == null,
                        plantCode,
                        selectPlantResponse?.community,
                        partNumber,
                        serialNumber,
                        uuid,
                        description,
                        ccv,
                        plantDescription,
                        lat,
                        lon
                        );
                });

                // Any status other than 200 is treated as a failure. The body is read as a
                // RedErrorResponse and its message is shown. The Details button, added only in
                // verbose debug mode, shows the raw JSON. A read or parse failure shows a generic
                // message. The response is disposed in every case.
                if (createGateway.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    try
                    {
                        string json = await createGateway.Content.ReadAsStringAsync();
                        RedErrorResponse error = JsonConvert.DeserializeObject<RedErrorResponse>(json);

                        List<string> buttons = new List<string>() { ApplicaStrings.Ok };
                        if (PlatformService.IsVerboseDebugEnabled)
                        {
                            buttons.Add(ApplicaStrings.Details);
                        }

                        if (DialogService.ShowMessage(new DialogMessageSettings(error.GetErrorMessage(), ApplicaStrings.Error, DialogMessageType.Error, DialogButton.Custom, null, buttons.ToArray())) == DialogResult.Custom01)
                        {
                            DialogService.ShowMessage(new DialogMessageSettings(json , ApplicaStrings.Details, DialogMessageType.Warning, DialogButton.OK));
                        }
                    }
                    catch (Exception)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.OperationFailed, DialogMessageType.Warning, DialogButton.OK));
                    }
                    finally
                    {
                        createGateway.Dispose();
                    }
                    firebase?.LogEvent(firebaseEvent);
                    return;
                }
                else
                {
                    try
                    {
                        // The body of a successful response is read and thrown away, with any read
                        // error ignored, before the response is disposed.
                        await createGateway.Content.ReadAsStringAsync();
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        createGateway.Dispose();
                    }
                }

                // Stores the registration time under a key built from the UUID.
                // GatewayAdapter.ForcePending reads a key built the same way from the gateway ID
                // and shows the gateway as pending for one minute.
                IoC.Instance.Resolve<IRegistryService>().TrySetValue(RegistryKeys.GetProductKey("GTWStatusTime", uuid), DateTime.UtcNow);

                // Marks the list as refreshing so the new gateway can appear, without waiting for
                // the optional invitation steps below.
                IsRefreshing = true;
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.GatewayAddedSuccessfully, DialogMessageType.Warning, DialogButton.OK));

                // Parameters are set before LogEvent so they go with this event. This is the only
                // path that sets them.
                firebase?.PutString("pribero_RedGatewayRegistration_community", selectPlantResponse?.community);
                firebase?.PutString("pribero_RedGatewayRegistration_newPlant", newPlant.ToString());
                firebase?.PutString("pribero_RedGatewayRegistration_partNumber", partNumber);
                firebase?.PutString("pribero_RedGatewayRegistration_position", positionAccepted.ToString());
                firebase?.LogEvent(firebaseEvent);

                if (await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.RegisterUserRequest, ApplicaStrings.UserAccess, DialogMessageType.Question, DialogButton.YesNo)) == DialogResult.Yes)
                {
                    string mails = await IoC.Instance.Resolve<IPopupService>().RequestInput(new DialogInputSettings(ApplicaStrings.AddMailRequest, ApplicaStrings.UserAccess, s =>
                    {
                        if (string.IsNullOrWhiteSpace(s))
                        {
                            return ApplicaStrings.EmptyValueIsInvalid;
                        }
                        return s.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries)
                            .All(m => Regex.IsMatch(m.Trim(), "^[a-zA-Z0-9_]+[_.-]?[a-zA-Z0-9_]+@[a-zA-Z0-9]+[a-zA-Z0-9-]*[a-zA-Z0-9](?:\\.[a-zA-Z0-9]+)*$"))
                            ? null
                            : ApplicaStrings.InvalidValue;
                    }));
                    if (mails == null)
                    {
                        return;
                    }

                    // Invitations are sent one at a time with the same plant code and community.
                    // The first non-200 response shows its error and ends the method, so later
                    // addresses are not invited and no completion message is shown.
                    foreach (string mail in mails.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // The language sent is the two-letter code of the default UI culture, in
                        // lower case.
                        using (System.Net.Http.HttpResponseMessage inviteResponse = await RedAPI.InviteEnduser(accessToken, mail.Trim(), CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName.ToLower(), plantCode, selectPlantResponse?.community))
                        {
                            if (inviteResponse.StatusCode != System.Net.HttpStatusCode.OK)
                            {
                                try
                                {
                                    string json = await inviteResponse.Content.ReadAsStringAsync();
                                    RedErrorResponse error = JsonConvert.DeserializeObject<RedErrorResponse>(json);

                                    List<string> buttons = new List<string>() { ApplicaStrings.Ok };
                                    if (PlatformService.IsVerboseDebugEnabled)
                                    {
                                        buttons.Add(ApplicaStrings.Details);
                                    }

                                    if (await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(error.GetErrorMessage(), ApplicaStrings.Error, DialogMessageType.Error, DialogButton.Custom, null, buttons.ToArray())) == DialogResult.Custom01)
                                    {
                                        await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(json, ApplicaStrings.Details, DialogMessageType.Warning, DialogButton.OK));
                                    }
                                }
                                catch (Exception)
                                {
                                    await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.OperationFailed, ApplicaStrings.Error, DialogMessageType.Error, DialogButton.OK));
                                }
                                return;
                            }
                        }
                    }

                    await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.OperationComplete, ApplicaStrings.User, DialogMessageType.Warning, DialogButton.OK));
                }
            }).ContinueWith(t =>
            {
                // Reading Exception marks the fault as observed, so it is not reported later as an
                // unobserved task exception. A generic message is shown instead.
                _ = t.Exception;
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.OperationFailed, DialogMessageType.Warning, DialogButton.OK));
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Passed to each GatewayAdapter and on to the detail page, so adding a device there marks
        /// this list for refresh.
        /// </summary>
        private void OnDeviceAdded()
        {
            IsRefreshing = true;
        }

        #endregion

        #region -- Auxiliar Methods --

        /// <summary>
        /// forcePending overrides the code. Codes outside the three constants, including null, map
        /// to the unknown label. For example, ("1", true) gives the pending label.
        /// </summary>
        public static string GetStatusLabelFromCode(string code, bool forcePending)
        {
            if (forcePending)
                return ApplicaStrings.StatusPending;

            switch (code)
            {
                case GTW_STATUS_OFFLINE:
                    return ApplicaStrings.StatusOffline;
                case GTW_STATUS_ONLINE:
                    return ApplicaStrings.StatusOnline;
                case GTW_STATUS_PENDING:
                    return ApplicaStrings.StatusPending;
                default:
                    return ApplicaStrings.StatusUnknown;
            }
        }

        #endregion

        #region -- Commands --     

        /// <summary>
        /// Returns the <see cref="ICommand"/> that executes the refresh gateways command.
        /// </summary>
        public ICommand Refresh => refreshCommand ?? (refreshCommand = new DelegateCommand(ExecuteRefreshCommand));

        /// <summary>
        /// Gets or sets a flag indicating if the refresh process is executing.
        /// </summary>
        public bool IsRefreshing
        {
            // The setter raises the notification on every assignment, even when the value does not
            // change.
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                this.OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// Runs RefreshGateways on a thread-pool task. That method already clears IsRefreshing in
        /// its own finally block, and this one clears it again.
        /// </summary>
        private void ExecuteRefreshCommand()
        {
            Task.Run(async () =>
            {
                try
                {
                    await RefreshGateways();
                }
                finally
                {
                    IsRefreshing = false;
                }
            });
        }

        #endregion

        #region -- Inner classes --

        /// <summary>
        /// Wraps a RedGateway with display values for the list. It uses the registry to show a
        /// recently registered gateway as pending.
        /// </summary>
        public class GatewayAdapter : BaseViewModel
        {
            public string Title => Item?.Name ?? string.Empty;
            public string Community => Item?.Plant?.Community?.Description ?? string.Empty;

            /// <summary>
            /// Maps known part numbers to picture file names. Several part numbers share one
            /// picture, and unknown or null part numbers give an empty name.
            /// </summary>
            public string Image
            {
                get
                {
                    switch (Item?.PartNumber)
                    {
                        case "GTW000MGP0":
                            return "gme_2g.jpg";
                        case "GTW000MWT0":
                            return "gme_wifi.jpg";
                        case "GTW000T2G0":
                            return "ghe_2g.jpg";
                        case "GTW000T4A0":
                        case "GTW000T4C0":
                        case "GTW000T4E0":
                        case "GTW000T4G0":
                        case "GTW00LT4E0":
                            return "ghe_4g.jpg";
                        case "GTW000TFA0":
                            return "ghe_wifi.jpg";
                        case "GTW000TWB0":
                            return "ghe_eth.jpg";
                        default:
                            return string.Empty;
                    }
                }
            }

            /// <summary>
            /// Maps part numbers to a connection icon. Anything not listed, including null, falls
            /// back to the Wi-Fi icon.
            /// </summary>
            public string ConnectionImage
            {
                get
                {
                    switch (Item?.PartNumber)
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
                        case "GTW000MWT0":
                        case "GTW000TFA0":
                        default:
                            return "ic_wifi.png";
                    }
                }
            }

            public string StatusString => GetStatusLabelFromCode(Item?.ConnecionStatus, ForcePending);
            /// <summary>
            /// True while less than one minute has passed since the registration time stored for
            /// this gateway's ID, for example 30 seconds after registration. Otherwise the key is
            /// removed, whether it existed or not, so each read after expiry also deletes the
            /// entry.
            /// </summary>
            public bool ForcePending
            {
                get
                {
                    DateTime refreshTime;
                    if (IoC.Instance.Resolve<IRegistryService>().TryGetValue(RegistryKeys.GetProductKey("GTWStatusTime", Item?.ID), out refreshTime, DateTime.MinValue))
                    {
                        if((DateTime.UtcNow - refreshTime).TotalMinutes < 1)
                        {
                            return true;
                        }
                    }
                    IoC.Instance.Resolve<IRegistryService>().Remove(RegistryKeys.GetProductKey("GTWStatusTime", Item?.ID));
                    return false;
                }
            }

            /// <summary>
            /// Pending overrides the reported state. For a gateway reporting "1" that was
            /// registered within the last minute, IsPending is true and IsOnline is false.
            /// IsUnknown covers null or unlisted status codes.
            /// </summary>
            public bool IsOffline => !ForcePending && Item?.ConnecionStatus == GTW_STATUS_OFFLINE;
            public bool IsOnline => !ForcePending && Item?.ConnecionStatus == GTW_STATUS_ONLINE;
            public bool IsPending => ForcePending || Item?.ConnecionStatus == GTW_STATUS_PENDING;
            public bool IsUnknown => !IsOffline && !IsOnline && !IsPending;

            public string Plant => Item?.Plant?.Description ?? string.Empty;

            /// <summary>
            /// A null device count gives false, so Devices is then an empty string.
            /// </summary>
            public bool HasDevices => Item?.Devices > 0;

            public string Devices => HasDevices ? $"{ApplicaStrings.Devices}: {Item?.Devices??0}" : string.Empty;

            public RedGateway Item { get; set; }
            private Action OnDeviceAdded { get; set; }

            public GatewayAdapter(RedGateway item, Action onDeviceAdded)
            {
                Item = item;
                OnDeviceAdded = onDeviceAdded;
            }

            /// <summary>
            /// Opens the detail page as a child page for this gateway and hands it the refresh
            /// callback from the list.
            /// </summary>
            public void OnClick()
            {
                GatewayDetailViewModel viewModel = IoC.Instance.Resolve<GatewayDetailViewModel>();
                viewModel.CurrentGateway = Item;
                viewModel.ShowInChildPage = true;
                viewModel.OnDeviceAdded = OnDeviceAdded;
                viewModel.Appear();
            }
        }
        /// <summary>
        /// Says whether a category filters by connection status or by community node.
        /// </summary>
        public enum GatewayCategoryType
        {
            Status,
            Community,
        }
        /// <summary>
        /// A toggleable filter chip. Key holds either a status code or a community node, depending
        /// on Type, and ShowGateway matches it against the gateway's matching field.
        /// </summary>
        public class GatewayCategoryAdapter : BaseViewModel
        {
            private bool isEnabled = false;
            public string Text { get; private set; }
            public string Key { get; private set; }

            public GatewayCategoryType Type { get; private set; }

            public bool IsEnabled { get => isEnabled; set => SetProperty(ref isEnabled, value); }

            public bool IsOnline => Type == GatewayCategoryType.Status && Key == GTW_STATUS_ONLINE;
            public bool IsOffline => Type == GatewayCategoryType.Status && Key == GTW_STATUS_OFFLINE;
            public bool IsPending => Type == GatewayCategoryType.Status && Key == GTW_STATUS_PENDING;

            /// <summary>
            /// Private so that instances are only made through FromName or FromStatus, which always
            /// set Type, Key and Text together.
            /// </summary>
            private GatewayCategoryAdapter()
            {
            }

            /// <summary>
            /// A null community gives a category whose Key and Text are both null.
            /// </summary>
            public static GatewayCategoryAdapter FromName(Community community) => new GatewayCategoryAdapter() { Type = GatewayCategoryType.Community, Key = community?.Node, Text = community?.Description };
            /// <summary>
            /// Uses the plain status label. Pending is never forced for category text.
            /// </summary>
            public static GatewayCategoryAdapter FromStatus(string status) => new GatewayCategoryAdapter() { Type = GatewayCategoryType.Status, Key= status, Text = GatewaysViewModel.GetStatusLabelFromCode(status,false) };

            /// <summary>
            /// The flag is toggled before the event is raised, so handlers already see the new
            /// state when FilteredGateways is re-read.
            /// </summary>
            public void OnClick()
            {
                IsEnabled = !IsEnabled;
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }

            public event EventHandler StatusChanged;
        }
        #endregion
    }
}
