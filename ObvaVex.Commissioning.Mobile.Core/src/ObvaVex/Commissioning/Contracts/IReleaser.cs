namespace ObvaVex.Commissioning.Contracts
{
    /// <summary>
    /// Using releasers you can release managed code earlier.
    /// </summary>
    public interface IReleaser
    {
        void Release();
    }
}
