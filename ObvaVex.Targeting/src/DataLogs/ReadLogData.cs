using ObvaVex.Components.Services;

namespace ObvaVex.Targeting.DataLogs
{
    /// <summary>
    /// Reads <paramref name="size"/> bytes of the device's log area from <paramref name="offset"/>
    /// (the shape of <c>ICommMaster.GetDataLog</c>, command 0x3E). Returns the error text, or null and the bytes read.
    /// <paramref name="operationOffset"/> and <paramref name="operationTot"/> place this read inside the progress of
    /// <paramref name="operation"/>.
    /// </summary>
    public delegate (string error, byte[] data) ReadLogData(uint offset, uint size, LoadingOperation operation = null, long operationOffset = 0, long operationTot = 0);
}
