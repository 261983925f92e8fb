// Stand-in for the firmware update service on Android (DroidUpdateService, which binds FWUpdateService, a foreground
// service that keeps the phone awake): the host runs the same update on a background task. The device's smart
// firmware package goes to the connected target; a legacy (Modbus) device needs the boot loader procedure, which the
// portable code does not have, so that update fails with a message.
using System;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Components.Services;
using ObvaVex.Targeting.BusinessModels;

namespace AndroidHost.Services
{
    /// <summary>
    /// Updates the firmware of the connected device.
    /// </summary>
    public class HostUpdateService : IUpdateService
    {
        private bool updating;

        /// <summary>
        /// Starts the update of <paramref name="file"/> and calls <paramref name="onFinish"/> with null when it went well,
        /// else with the error; an update asked for while one runs is ignored.
        /// </summary>
        public void Update(MobileWorkspace mobileWorkspace, Action<string> onFinish, byte[] file, LoadingOperation operation)
        {
            if (updating)
                return;
            updating = true;
            HostLog.Write("firmware update started");

            Task.Run(() =>
            {
                try
                {
                    string result;
                    if (mobileWorkspace.LegacyTarget)
                    {
                        result = $"{ApplicaStrings.UpdateFailed}: the boot loader of legacy devices is not available";
                    }
                    else if (mobileWorkspace.TargetsManager?.ActiveTarget is RuntimeTarget target)
                    {
                        result = target.FullDownloadSmart(file, operation);
                    }
                    else
                    {
                        result = ApplicaStrings.UpdateFailed;
                    }

                    onFinish?.Invoke(result);
                }
                catch (Exception e) { onFinish?.Invoke(e.Message); }
                finally
                {
                    updating = false;
                    HostLog.Write("firmware update ended");
                }
            });
        }
    }
}
