namespace ObvaVex.Commissioning.Mobile.Modbus.Models
{
    /// <summary>How a boot loader procedure (<see cref="BootLoaderManager.Start"/>) ended.</summary>
    public class BootLoaderProcedureOutcome
    {
        public BootLoaderProcedureOutcome(OperationResponse response, string message = null)
        {
            Response = response;
            Message = message;
        }

        /// <summary>Ok, Error, Timeout (the device did not come back) or Warning (the device runs, not the package's firmware).</summary>
        public OperationResponse Response { get; }

        /// <summary>What went wrong; null when it went well.</summary>
        public string Message { get; }
    }
}
