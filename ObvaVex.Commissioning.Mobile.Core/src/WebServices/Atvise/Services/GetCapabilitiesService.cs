/*
 * Answers whether a named capability is supported and returns the boolean in
 * GetCapabilitiesResponse. Any name that parses as an AtviseWebMiRequest member is supported.
 * Otherwise, a name that parses as a NavigateToPage is supported, except that dateTime and
 * setDevName depend on the current workspace. Any other name is unsupported.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;
using System;
using System.Net;
using ObvaVex.Communication;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.ViewModels;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
    public class GetCapabilitiesService: IAtviseResponseService
    {
        public Object ComposeAtviseResponse(HttpListenerRequest request)
        {
            GetCapabilitiesDAL getCapabilitiesDAL = new GetCapabilitiesDAL();
            GetCapabilitiesRequest getCapabilitiesRequest = getCapabilitiesDAL.ReadAtviseRequestData(request);

            return new GetCapabilitiesResponse() { result = CheckSupport(getCapabilitiesRequest) };
        }

        protected bool CheckSupport(GetCapabilitiesRequest request)
        {
            // Enum.TryParse with this overload is case-sensitive and also accepts numeric strings,
            // so a value such as "3" counts as supported here.
            if (Enum.TryParse(request.capability, out AtviseWebMiRequest capability)) {
                return true;
            }

            if (Enum.TryParse(request.capability, out NavigateToPage page)) {
                switch (page) {
                    case NavigateToPage.dateTime:
                        // dateTime is supported only when the workspace reports that time can be
                        // set for the active profile.
                        return MobileWorkspace.Current.CanSetTime(MobileWorkspace.Current.ActiveProfile);
                    case NavigateToPage.setDevName:
                        // setDevName needs all three: a Bluetooth LE channel, a BLUETOOTH
                        // connection type and a channel that allows the device name to be set.
                        if (MobileWorkspace.Current.Channel is CommChannelBluetoothLE ch) {
                            return MobileWorkspace.Current.ConnectionType == ConnectionType.BLUETOOTH
                                && ch.CanSetDeviceName();
                        }
                        else {
                            return false;
                        }
                    default:
                        return true;
                }
            }

            return false;
        }

    }
}
