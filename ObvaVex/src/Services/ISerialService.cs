namespace ObvaVex.Services
{
    /// <summary>Makes the serial ports of the platform.</summary>
    public interface ISerialService
    {
        /// <summary>A closed port named <paramref name="portName"/> with the given line settings.</summary>
        ISerialPort CreatePort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits);
    }
}
