namespace ObvaVex.Services
{
    /// <summary>The stop bits of a serial character; the values are those of System.IO.Ports.StopBits.</summary>
    public enum StopBits
    {
        None = 0,
        One = 1,
        Two = 2,
        OnePointFive = 3,
    }
}
