// Stand-in for the firmware update service on Android (DroidUpdateService, which binds FWUpdateService, a foreground
// service that keeps the phone awake): the host runs FWUpdateService's update on a background task, without the
// notification. A legacy (Modbus) device gets the package's firmware through its boot loader; any other device gets the
// smart packet through the workspace.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Modbus.Models;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Compression;
using ObvaVex.Components.Services;
using ObvaVex.Utils;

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

            void Finish(string result)
            {
                HostLog.Write("firmware update ended" + (result == null ? string.Empty : ": " + result));
                onFinish?.Invoke(result);
            }

            Task.Run(() =>
            {
                try
                {
                    string result = null;
                    if (mobileWorkspace.LegacyTarget)
                    {
                        string unzippedPath = PathUtils.Combine(mobileWorkspace.PlatformService.ApplicationReservedDirectory, "firmwareTMP");
                        try
                        {
                            mobileWorkspace.LegacyManager.ModbusManager?.StopMonitoring();

                            if (Directory.Exists(unzippedPath)) Directory.Delete(unzippedPath, true);
                            Directory.CreateDirectory(unzippedPath);

                            using (var extract = new MemoryStream())
                            {
                                extract.Write(file);
                                if (!ZipUtils.ExtractZipFile(extract, unzippedPath, CancellationToken.None, null, null).Success)
                                {
                                    throw new Exception(ApplicaStrings.InvalidZipFile);
                                }
                            }

                            var bootLoaderManager = new BootLoaderManager(mobileWorkspace.LegacyManager.ModbusMaster);
                            bootLoaderManager.Progress += (s, e) => operation?.UpdateProgress(e.UploadedBytes, e.TotalBytes);
                            BootLoaderProcedureOutcome outcome = bootLoaderManager.Start(unzippedPath);
                            switch (outcome.Response)
                            {
                                case OperationResponse.Timeout:
                                case OperationResponse.Error:
                                    result = $"{ApplicaStrings.UpdateFailed}: {outcome.Message}";
                                    break;
                                case OperationResponse.Warning:
                                    result = outcome.Message;
                                    break;
                            }
                        }
                        catch (Exception e) { result = $"{ApplicaStrings.UpdateFailed}: {e.Message}"; }
                        finally
                        {
                            if (Directory.Exists(unzippedPath)) Directory.Delete(unzippedPath, true);
                        }
                    }
                    else
                    {
                        result = mobileWorkspace.FullDownloadSmart(file, operation);
                    }

                    Finish(result);
                }
                catch (Exception e) { Finish(e.Message); }
                finally
                {
                    updating = false;
                }
            });
        }
    }
}
