/*
 * Answers app-configuration queries by mapping the request key to a current UI value: the theme
 * name, or one of several color resources as a hex string. ComposeAtviseResponse wraps a found
 * value in an anonymous object with returnCode 0. When no value is found it returns returnCode 501
 * with a message naming the key. CreateRequestedViewModel turns a missing workspace, an unknown
 * key or any exception into (false, null).
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;
using System;
using System.Net;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Components.Services;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
    /// <summary>
    /// Service that returns information of the app configuration
    /// </summary>
    class GetAppConfigService: IAtviseResponseService
    {
        public Object ComposeAtviseResponse(HttpListenerRequest request)
        {
            GetAppConfigDAL getAppConfigDAL = new GetAppConfigDAL();
            GetAppConfigRequest getAppConfigRequest = getAppConfigDAL.ReadAtviseRequestData(request);

            (bool valueExists, string value) = CreateRequestedViewModel(getAppConfigRequest);

            // A missing workspace or a thrown exception also lands in the 501 branch, so the
            // "Unhandled key" message can appear even for a key that is listed in the switch.
            if (valueExists) {
                return new {
                    value = value,
                    returnCode = 0,
                    returnMessage = ""
                };
            }
            else {
                return new {
                    returnCode = 501,
                    returnMessage = $"[GetAppConfigRequest] Unhandled key: {getAppConfigRequest.key}",
                };
            }
        }

        protected (bool valueExists, string value) CreateRequestedViewModel(GetAppConfigRequest getAppConfigRequest)
        {
            // The catch covers every case, so a failing resource lookup or a failed cast to Color
            // produces (false, null) instead of an exception reaching the caller.
            try {
                if (MobileWorkspace.Current == null) {
                    return (false, null);
                }

                switch (getAppConfigRequest.key) {
                    case "theme":
                        // The theme is read inside a UI-thread callback and returned right after
                        // ExecuteOnUiThread. "light" is returned if the callback has not assigned
                        // the value by then. RequestedTheme.ToString gives the enum member name,
                        // whose casing can differ from this default.
                        string currentTheme = "light";
                        IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() => {
                            currentTheme = Application.Current.RequestedTheme.ToString();
                        });
                        return (true, currentTheme);
                    case "color-background":
                        // Each color case reads the application resource keyed by the
                        // ApplicaStyles member name, casts it to Color and formats it with ToHex.
                        return (true, ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources[nameof(ApplicaStyles.BaseBackgroundColor)]).ToHex());
                    case "color-text":
                        return (true, ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources[nameof(ApplicaStyles.BaseTextIconColor)]).ToHex());
                    case "color-description":
                        return (true, ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources[nameof(ApplicaStyles.BaseDescriptionColor)]).ToHex());
                    case "color-toolbar":
                        return (true, ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources[nameof(ApplicaStyles.PrimaryBackgroundColor)]).ToHex());
                    case "color-alarms":
                        return (true, ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources[nameof(ApplicaStyles.BaseAlarmsColor)]).ToHex());
                    default:
                        return (false, null);
                }
            }
            catch {
                return (false, null);
            }
        }
    }
}
