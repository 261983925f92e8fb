/*
 * Returns the bytes of a named resource as an array.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IResourceStreamer
    {
        byte[] GetResourceBuffer(string resName);
    }
}
