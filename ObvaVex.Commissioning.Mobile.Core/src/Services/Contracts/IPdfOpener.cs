/*
 * Opens a PDF from a file path.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IPdfOpener
    {
        void OpenPDF(string filePath);
    }
}
