using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Modbus;
using System.Net;
using System.Net.Http;
using ObvaVex.Communication;
using Newtonsoft.Json;
using ObvaVex.Modbus;
using ObvaVex.Commissioning.Mobile.CpcoWeb;
using static ObvaVex.Commissioning.Mobile.CpcoWeb.CpcoWebApi_v2;
using ObvaVex.Utils;
using System.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Targeting;
using Pribero.Compiler.DataModel;
using ObvaVex.Components.Services;
using Xamarin.Essentials;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Contracts;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        public async Task<(string, bool)> ExportDeviceInfo(IList<UI.ViewModels.InfoViewModel.InfoAdapter> deviceInfo)
        {
            bool addedPosition = false;

            var resources = IoC.Instance.Resolve<IResourcesDictionaryService>();

            string name = (MenuTitle != null && !string.IsNullOrWhiteSpace(MenuTitle()) ? MenuTitle() : ApplicaStrings.NamelessDevice).RemoveInvalidCharacters();
            string machineCode = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_MachineCode : TargetOemInfo.MachineCode;
            string project = Workspace.Info.Version;
            string time = DateTime.Now.ToString(DateUtils.DateTimeFormat).RemoveInvalidCharacters().Replace(':', '.');
            string fileName = ObvaVex.Utils.PathUtils.Combine(PersonalPaths.ReportsFolder, $"{name}_{ApplicaStrings.DeviceInfo}_{machineCode}_{project}_{time}.pdf".Replace(' ', '_'));


            RegistryService.TryGetValue<bool?>("CachedExportPositionAnswer.2", out var cached);

            if (cached.HasValue == false)
            {
                cached = IoC.Instance.Resolve<IDialogService>().ShowMessage(
                new DialogMessageSettings(ApplicaStrings.SharePosition, type: DialogMessageType.Question, buttons: DialogButton.YesNo)) == DialogResult.Yes;

                RegistryService.TrySetValue<bool>("CachedExportPositionAnswer.2", cached.Value);
            }

            if (cached.HasValue && cached.Value)
            {
                var status = await IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(async () =>
                {
                    var requestStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    return requestStatus;
                });

                if (status == PermissionStatus.Granted)
                {
                    GeolocationPosition position = await IoC.Instance.Resolve<IGeolocationService>().TryGetPositionAsync(5000);

                    if (position != GeolocationPosition.Unknown)
                    {
                        string address = null;

                        if (await PlatformService.IsConnectedAsync(5000))
                        {
                            var placemark = (await Geocoding.GetPlacemarksAsync(position.Latitude.Value, position.Longitude.Value))?.FirstOrDefault();

                            if (placemark != null)
                                address = $"{placemark.Thoroughfare} {placemark.SubThoroughfare}, ({placemark.PostalCode}) {placemark.Locality}, {placemark.SubAdminArea} {placemark.CountryName}";
                        }

                        address = !string.IsNullOrWhiteSpace(address) ? address : $"{position.Latitude}, {position.Longitude}";

                        var lat = position.Latitude?.ToString();
                        var lon = position.Longitude?.ToString();

                        deviceInfo.Add(new UI.ViewModels.InfoViewModel.InfoAdapter(ApplicaStrings.Position, address, null, null) { url = $"https://maps.google.com/maps?q={lat}%20{lon}&t=&z=11" });
                        addedPosition = true;
                    }
                }
            }

            var manifest = ProductManifest.Load(Paths.ManifestFilePath);

            string fontWeight = ApplicationUtils.GetFontWeight();
            byte[] fontRegular = IoC.Instance.Resolve<IAssetsOrBundleResourcesReader>()?.GetBytes(Application.Current.Resources["FontRegular"].ToString())?.ReadAllBytes();
            byte[] fontBold = IoC.Instance.Resolve<IAssetsOrBundleResourcesReader>()?.GetBytes(Application.Current.Resources["FontBold"].ToString())?.ReadAllBytes();

            string html = $@"<html>
    <head>
        <style type='text/css'>
            @font-face {{font-family: 'Font-Regular'; src: url(data:application/x-font-ttf;charset=utf-8;base64,{Convert.ToBase64String(fontRegular)}) format('truetype');}}
            @font-face {{font-family: 'Font-Bold'; src: url(data:application/x-font-ttf;charset=utf-8;base64,{Convert.ToBase64String(fontBold)}) format('truetype');}}
            *{{font-family: 'Font-Regular';color: {resources.Get("Export_TextColor")};}}
            body{{padding: 15pt; margin:0; background-color: {resources.Get("Export_PrimaryBackgroundColor")};}}
            a {{text-decoration: none; vertical-align: center;}}
            svg {{vertical-align: center;}}
            h1, span{{text-align: left;font-family: 'Font-Bold';font-weight: {fontWeight};}}         
            table{{width:100%; border-spacing: 0; text-align: center; table-layout:fixed;}}
            tr:nth-child(even){{background-color: {resources.Get("Export_SecondaryBackgroundColor")};}}
            th{{border-bottom: solid 2px {resources.Get("Export_PrimaryLineColor")}; vertical-align: bottom;}}
            td{{border-bottom: solid 1px {resources.Get("Export_SecondaryLineColor")}; padding-top: 8pt; padding-bottom: 8pt;}}
            td:nth-child(1), th{{font-family: 'Font-Bold';font-weight: {fontWeight}; line-break: anywhere;}}
            p {{margin:0;}}
            #linkMap {{font-size: 12px;}}
            #bottomLeft{{position:absolute; float:left; margin-top:20px; margin-bottom:20px; margin-right: 25%; line-break: anywhere;}}
            #bottomRight{{position:absolute; float:right; margin-top:20px; margin-bottom:20px; margin-left: 75%; margin-right:auto;}}
        </style>
    </head>
    <body>
        <h1>{ApplicaStrings.DeviceInfo}</h1>
        <table>
            <colgroup>
			    <col span='1' style='width: 50%; padding-left: 5px;'>
			    <col span='1' style='width: 50%; padding-left: 5px;'>
		    </colgroup>
            <thead>
                <tr>
                    <th>{ApplicaStrings.Info}</th>
                    <th>{ApplicaStrings.Value}</th>
                </tr>
            </thead>
            <tbody>{string.Join(string.Empty, deviceInfo.Select(it => $"<tr><td>{it.Name} {(((it?.url?.StartsWith("https://maps.google.com")) == true)? "<div id=\"linkMap\">(<a href=\""+ it?.url + "\">Open map</a>)</div>" : "") }</td><td><time>{it.Value}</time></td></tr>")).Replace("'", "'").Replace("16#", "0x")}
            </tbody>
        </table>
        <div id='bottomLeft'><p>{ApplicationConstants.AppName} {ObvaVex.IoC.Instance.Resolve<IPlatformService>()?.AssemblyVersion}&nbsp;&nbsp;&nbsp;&nbsp;{(manifest.PackageMeaningufulName.Length > 35 ? manifest.PackageMeaningufulName.Substring(0, 30) + "..." : manifest.PackageMeaningufulName)} {manifest.ProjectVersion} r.{manifest.PackageRevision}</p></div>
        <div id='bottomRight'><p>{DateTime.Now.ToString(DateUtils.DateTimeFormat)}</p></div>
    </body>
</html>";

            string path = await IoC.Instance.Resolve<IToPdfService>()?.ToPdfAsync(html, fileName, Services.Contracts.PageSize.IsoA4, PageMargin.CreateInMillimeters(10));

            return (path, addedPosition);
        }

        private async Task<DateTime?> GetDeviceTime()
        {
            DateTime? time = null;

            if (ConnectedDeviceType == DeviceType.CPCO_WEB_API_V2)
            {
                await Task.Delay(250);

                string clientIp = (HttpManager as CpcoWebManager_v2)?.ip;

                try
                {
                    using (HttpResponseMessage response = await CpcoWebApi_v2.GetSystemInfo(clientIp))
                    {
                        CpcoV2_Response<SystemInfoPayload> settings = null;

                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            string contentResponse = await response.Content.ReadAsStringAsync();
                            settings = JsonConvert.DeserializeObject<CpcoV2_Response<SystemInfoPayload>>(contentResponse);

                            if (settings.error == 0)
                                return DateTime.TryParse(settings.payload.payload.time, out var date) ? date : (DateTime?)null;
                        }

                        if (response.StatusCode != HttpStatusCode.OK || settings.error != 0)
                        {
                            using (HttpResponseMessage logsResponse = await CpcoWebApi_v2.PostLogs(clientIp, "999"))
                            {
                                if (logsResponse.StatusCode == HttpStatusCode.OK)
                                {
                                    string contentResponse = await logsResponse.Content.ReadAsStringAsync();
                                    var log = JsonConvert.DeserializeObject<CpcoV2_Response<LogsDataPayload>>(contentResponse);

                                    if (log.error == null || log.error == 0)
                                        return log.payload.DeviceTime;
                                }

                                return time;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    return null;
                }
            }

            if (CanGetTime(ActiveProfile))
                time = GetDate(ActiveProfile);
            else if (time == null)
            {
                ModbusDateTimeResponse cmd69response = null;
                await ObvaVex.Utils.TaskUtils.DoAction(() => cmd69response = GetTime(CurrentSlaveIdResponse?.SlaveAddress ?? 1), "CanGetTimeAsync");

                time = (cmd69response != null) ? (DateTime.TryParse(new string(cmd69response.MessageFrame.Slice(3, cmd69response.ByteCount).Select(b => (char)b).ToArray()), out var date) ? date : (DateTime?)null) : null;
            }

            return time;
        }

#if false // another product's API (binary sections read through a Modbus profile): nothing here has it, and nothing calls this
        public async Task<ISAI_section_list> GetSectionsList(string nomeApplica)
        {
            if (this.ActiveProfile.CanReadBinarySections)
            {
                ApplicaOptionalSection applicaOptionalSection = new ApplicaOptionalSection(this.TargetDeviceInfo, this.HttpManager, this.ActiveProfile as ModbusProfile);

                ISAI_section_list tmpResult = await Task.Run(() => applicaOptionalSection.GetSectionsList(nomeApplica));

                return tmpResult;
            }

            return null;
        }
#endif
    }
}
