/*
 * Describes the current connection as two strings: a channel family in result and a finer detail.
 * TERA and RED connections both report "remote", with the detail naming which of the two is in
 * use. Other connections take their detail from the connected device type. A null workspace makes
 * both switches match nothing, so both strings become "unknown".
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;
using System;
using System.Net;
using ObvaVex.Commissioning.Mobile.Services;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
    public class GetConnectionChannelService : IAtviseResponseService
    {
        public Object ComposeAtviseResponse(HttpListenerRequest request)
        {
            return new GetConnectionChannelResponse() { result = GetResult(), detail = GetDetail() };
        }

        private string GetResult()
        {
            // The null-conditional turns a missing workspace into a null value that matches no
            // case, which falls through to "unknown".
            switch (MobileWorkspace.Current?.ConnectionType) {
                case ConnectionType.NFC:
                    return "nfc";
                case ConnectionType.BLUETOOTH:
                    return "bluetooth";
                case ConnectionType.WIFI:
                    return "wifi";
                case ConnectionType.TERA:
                case ConnectionType.RED:
                    return "remote"; // "remote" índicates that it is using a gateway
            }

            return "unknown";
        }

        private string GetDetail()
        {
            switch (MobileWorkspace.Current?.ConnectionType) {
                case ConnectionType.TERA:
                    return "tera";
                case ConnectionType.RED:
                    return "red";
            }

            // This switch is reached only for connections that are not TERA or RED. For example, a
            // Bluetooth link to a STONE device gives result "bluetooth" and detail "stone". CPCO
            // and PCO share "modbus".
            switch (MobileWorkspace.Current?.ConnectedDeviceType) {
                case DeviceType.PJ:
                    return "legacy";
                case DeviceType.STONE:
                    return "stone";
                case DeviceType.CPCO:
                case DeviceType.PCO:
                    return "modbus";
                case DeviceType.CPCO_WEB_API:
                    return "webapi-v1";
                case DeviceType.CPCO_WEB_API_V2:
                    return "webapi-v2";
                case DeviceType.PGDX:
                    return "pgdx";
            }

            return "unknown";
        }
    }
}
