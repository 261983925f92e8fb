namespace ObvaVex.Services
{
    /// <summary>The parity bit of a serial character; the values are those of System.IO.Ports.Parity.</summary>
    public enum Parity
    {
        None = 0,
        Odd = 1,
        Even = 2,
        Mark = 3,
        Space = 4,
    }
}
