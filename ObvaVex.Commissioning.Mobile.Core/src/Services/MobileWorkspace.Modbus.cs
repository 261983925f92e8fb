using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Commissioning.ViewModels;
using System;
using System.Linq;
using ObvaVex.Commissioning.BusinessModels;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// The handlers of the Modbus load (<see cref="Initialize"/>) that the other parts name.
    /// </summary>
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        /// <summary>
        /// The Modbus manager of the legacy device read every parameter once: the monitoring runs, the load is completed.
        /// </summary>
        private void LegacyManager_FirstMonitoringCompleted(object sender, EventArgs e)
        {
            if (sender is ModbusManager manager)
            {
                manager.FirstMonitoringCompleted -= LegacyManager_FirstMonitoringCompleted;
            }
            FirstMonitoringCompleted = true;
            OnLoadCompleted();
        }

        /// <summary>
        /// The Modbus manager of the legacy device started (<c>true</c>) or finished (<c>false</c>) writing.
        /// </summary>
        private void LegacyManager_WriteChanged(object sender, bool e)
        {
            WritePending = e;
        }

        /// <summary>
        /// The row of <paramref name="parameter"/> in the workspace data (the order the parameters are read in);
        /// parameters the data does not list come last.
        /// </summary>
        private int RowIndex(Parameter parameter)
        {
            var parameters = CurrentWorkspaceData?.Parameters;
            var index = parameters == null ? -1 : Array.FindIndex(parameters.ToArray(), p => p.Name == parameter.Name);
            return index < 0 ? int.MaxValue : index;
        }

        /// <summary>
        /// The channel of the Modbus load changed state: when it drops, the connection is reported lost and the workspace closes.
        /// </summary>
        private void Channel_ConnectionStatusChanged(object sender, ConnectionStatus status)
        {
            if (status != ConnectionStatus.Disconnected)
            {
                return;
            }

            if (sender is ICommChannel channel)
            {
                channel.ConnectionStatusChanged -= Channel_ConnectionStatusChanged;
            }

            DebugLogsUtils.WriteLine($"{CommissioningStrings.Error}:{ApplicaStrings.ConnectionLost}");
            if (PlatformService.IsVerboseDebugEnabled)
            {
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, null, new Action[] { null, () => DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.ConnectionLostCause, TroubleshootingStrings.ConnectionLostSuggestion)) }, DialogMessageType.Error));
            }
            else
            {
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, DialogMessageType.Error));
            }
            Close(true);
        }
    }
}
