using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.ViewModels;
using System;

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
    }
}
