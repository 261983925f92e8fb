/*
 * Applies a configuration to the workspace, forwarding progress to the loading operation and
 * timing the work with a Firebase performance trace that records the parameter count. A cloned
 * configuration is applied only after MatchApp accepts it. Without a live connection,
 * ConfigurationManager_ApplyingValue receives every value applied during the call.
 */
using ObvaVex.CloudServices.Extensions.Contracts;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.DataModels.NFC;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Components;
using ObvaVex.Components.Services;
using ObvaVex.Mobile;
using ObvaVex.Mobile.Services.Contracts;
using ObvaVex.Modbus.IO;
using ObvaVex.Services;
using ObvaVex.Targeting;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using TroubleshootingStrings = ObvaVex.Commissioning.Resources.TroubleshootingStrings;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        public async Task<(bool, DiagnosticsContainer)> ApplyConfigurationAsync(Configuration configuration, LoadingOperation operation)
        {
            var firebasePerfService = IoC.Instance.Resolve<IFirebasePerformanceService>();
            firebasePerfService?.StartTrace("Perf_ConfApply");
            if (!IsConnectionAlive)
            {
                // The handler is detached again at the end of this method under the same
                // condition.
                ConfigurationManager.ApplyingValue += ConfigurationManager_ApplyingValue;
            }
            bool updated = false;
            DiagnosticsContainer diagnostics = null;
            if (configuration.Type == ConfigurationType.Cloned)
            {
                // If MatchApp rejects the clone, nothing is applied and the result is false with
                // null diagnostics.
                if (await MatchApp(configuration))
                {
                    // Progress callbacks reach the operation only when one was given.
                    updated = ApplyConfiguration(configuration, out diagnostics, true, 2, onProgress: (progress, total) => operation?.UpdateProgress(progress, total));
                }
            }
            else
            {
                updated = ApplyConfiguration(configuration, out diagnostics, true, 2, onProgress: (progress, total) => operation?.UpdateProgress(progress, total));
            }
            if (!IsConnectionAlive)
            {
                ConfigurationManager.ApplyingValue -= ConfigurationManager_ApplyingValue;
            }
            firebasePerfService?.SendTrace(new[] { "pribero_ConfApply_paramsNumber" }, new[] { configuration.Parameters.Count().ToString() }, null);
            return (updated, diagnostics);
        }
    }
}
