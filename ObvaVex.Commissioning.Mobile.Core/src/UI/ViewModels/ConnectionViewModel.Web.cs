/*
 * Finds devices with a web API on the local network over mDNS and connects to the one the user
 * taps. StartWebScan attaches ServiceBrowser_ServiceAdded, which lists each new announcement in
 * DevicesWeb. A tap goes through SelectWebDeviceAsync into ConnectToWebDeviceAsync, which takes
 * one of three paths by service type and loads the workspace when the device answers. Each path
 * shares the address and the product values read from the TXT records, and hands a refused
 * answer's HTTP status to ShowWebDeviceRefusal.
 */
#nullable enable
using ObvaVex.Commissioning.Mobile.CpcoWeb;
using ObvaVex.Commissioning.Mobile.Pgdx;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Components.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Tmds.MDns;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class ConnectionViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// The DNS-SD service types of the devices with a web API: CPCO web (first version), CPCO web v2, PGDX display.
        /// </summary>
        public const string CPCO_WEB_SERVICE = "_cpco-web._tcp", CPCO_WEB_V2_SERVICE = "_cpco-web2._tcp", PGDX_SERVICE = "_pgdx._tcp";

        /// <summary>
        /// The devices with a web API found by the mDNS discovery.
        /// </summary>
        public ObservableCollection<ServiceAnnouncement> DevicesWeb { get; } = new ObservableCollection<ServiceAnnouncement>();

        /// <summary>
        /// Starts the mDNS discovery of the web devices the app supports (CPCO web, PGDX).
        /// </summary>
        private void StartWebScan()
        {
            var types = new List<string>();
            if (ApplicationConstants.CpcoSupport)
                types.AddRange(new[] { CPCO_WEB_SERVICE, CPCO_WEB_V2_SERVICE });
            if (ApplicationConstants.PgdxSupport)
                types.Add(PGDX_SERVICE);
            // When the app supports neither kind of web device, no browse starts and no handler is
            // attached.
            if (types.Count == 0)
                return;
            // Removing before adding keeps a single subscription when the scan restarts, so each
            // announcement is handled once.
            ServiceBrowser.ServiceAdded -= ServiceBrowser_ServiceAdded;
            ServiceBrowser.ServiceAdded += ServiceBrowser_ServiceAdded;
            ServiceBrowser.StartBrowse(types);
        }

        private void ServiceBrowser_ServiceAdded(object sender, ServiceAnnouncementEventArgs e)
        {
            // DevicesWeb is changed only on the UI thread. An announcement with the same instance
            // and type as a listed one is not added again.
            DispatcherService.ExecuteOnUiThread(() =>
            {
                if (!DevicesWeb.Any(item => item.Instance == e.Announcement.Instance && item.Type == e.Announcement.Type))
                    DevicesWeb.Add(e.Announcement);
            });
        }

        /// <summary>
        /// Connects to the tapped web device.
        /// </summary>
        private Task SelectWebDeviceAsync(ServiceAnnouncement service) => ConnectTappedAsync(_ => ConnectToWebDeviceAsync(service));

        /// <summary>
        /// Loads the workspace of a web device by the kind its service tells: CPCO web with the names of its parameters;
        /// CPCO web v2 with the nonce that the user's credentials get; PGDX with the session and the variables that the
        /// user's credentials get. Its TXT records give the product (OemId, ProjectGuid, ProjectVersion, MachineCode).
        /// </summary>
        private async Task ConnectToWebDeviceAsync(ServiceAnnouncement service)
        {
            string ip = $"{service.Addresses.First()}:{service.Port}";
            // Returns the text after the first record starting with "key=". For example,
            // "OemId=42" gives "42", and a missing key gives an empty string.
            string Txt(string key) => service.Txt.FirstOrDefault(s => s.StartsWith(key + "="))?.Substring(key.Length + 1) ?? string.Empty;
            string oemID = Txt("OemId"), projectGUID = Txt("ProjectGuid"), version = Txt("ProjectVersion"), machineCode = Txt("MachineCode");

            // A tap is never an automatic connection. The connection type is CPCO_WEB for all
            // three kinds of device, PGDX included.
            MobileWorkspace.Current.IsAutoConnecting = false;
            MobileWorkspace.Current.ConnectionType = ConnectionType.CPCO_WEB;

            if (service.Type == CPCO_WEB_SERVICE)
            {
                // The first CPCO web version asks for no credentials. Any status but 200 ends the
                // connection here.
                using var response = await CpcoWebApi.GetParametersMetadata(ip);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    ShowWebDeviceRefusal(response.StatusCode);
                    return;
                }
                // The parameter names are the keys of the JSON object returned; a null result
                // gives an empty list.
                string[] names = JsonConvert.DeserializeObject<Dictionary<string, object>>(await response.Content.ReadAsStringAsync())?.Keys.ToArray() ?? new string[0];
                MobileWorkspace.Current.ConnectedDeviceType = DeviceType.CPCO_WEB_API;
                MobileWorkspace.Current.LoadWorkspaceCpcoWeb(oemID, projectGUID, version, machineCode, names, ip, service.Txt);
                return;
            }

            // The user name is asked first. An empty or cancelled user name skips the password
            // dialog and leaves the password null, so cancelling either dialog returns without a
            // message. An empty password is not null and goes on.
            string? user = DialogService.RequestInput(new DialogInputSettings(ApplicaStrings.User, service.Instance, DialogInputType.Default));
            string? password = string.IsNullOrEmpty(user) ? null : DialogService.RequestInput(new DialogInputSettings(ApplicaStrings.Password, service.Instance, DialogInputType.Password));
            if (password is null)
                return;

            if (service.Type == CPCO_WEB_V2_SERVICE)
            {
                using var response = await CpcoWebApi_v2.GetNonce(ip, string.Empty, user!, password);
                var nonce = response.StatusCode == HttpStatusCode.OK
                    ? JsonConvert.DeserializeObject<CpcoWebApi_v2.CpcoV2_Response<CpcoWebApi_v2.NoncePayload>>(await response.Content.ReadAsStringAsync())
                    : null;
                // The login fails when the status is not 200, the payload is missing, or the error
                // is set and non-zero; a null error counts as success. A 200 answer with an error
                // still reaches ShowWebDeviceRefusal with OK, so it gets the retry message.
                if (nonce?.payload is null || nonce.error.HasValue && nonce.error != 0)
                {
                    ShowWebDeviceRefusal(response.StatusCode);
                    return;
                }
                MobileWorkspace.Current.ConnectedDeviceType = DeviceType.CPCO_WEB_API_V2;
                MobileWorkspace.Current.LoadWorkspaceCpcoWeb_v2(oemID, projectGUID, version, machineCode, ip, user!, password, nonce.payload, service.Txt);
                return;
            }

            // PGDX needs two calls: the login returns a token in the "token" field of its JSON,
            // and that token then fetches the variables.
            using var login = await PgdxApi.Login(ip, user!, password);
            string? token = login.StatusCode == HttpStatusCode.OK ? (string?)JObject.Parse(await login.Content.ReadAsStringAsync())["token"] : null;
            if (string.IsNullOrEmpty(token))
            {
                ShowWebDeviceRefusal(login.StatusCode);
                return;
            }
            using var variables = await PgdxApi.GetVariables(ip, token!);
            // Any status but 200, or a body that deserializes to null, stops before the workspace
            // loads.
            var parameters = variables.StatusCode == HttpStatusCode.OK
                ? JsonConvert.DeserializeObject<Targeting.ParameterInfo[]>(await variables.Content.ReadAsStringAsync())
                : null;
            if (parameters is null)
            {
                ShowWebDeviceRefusal(variables.StatusCode);
                return;
            }
            MobileWorkspace.Current.ConnectedDeviceType = DeviceType.PGDX;
            MobileWorkspace.Current.LoadWorkspacePgdx(oemID, projectGUID, version, machineCode, parameters, null!, token!, ip);
        }

        /// <summary>
        /// Tells the user why the web device refused: the credentials, or no answer.
        /// </summary>
        private void ShowWebDeviceRefusal(HttpStatusCode status)
        {
            // Only 401 is shown as a wrong password. Every other status, including a 200 whose
            // content was refused, gets the unable-to-connect message with a retry button.
            if (status == HttpStatusCode.Unauthorized)
                DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.WrongPassword, DialogMessageType.Warning));
            else
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToConnect + Environment.NewLine + ApplicaStrings.PleaseRetry, ApplicaStrings.Retry));
        }
    }
}
