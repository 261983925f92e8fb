// Stand-in for the PDF opener on Android (DroidPdfOpener, which hands the file to a PDF viewer): there is no viewer
// here; the file is named in the log, or, like the Android toast, the log says that none can open it.
using System.IO;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace AndroidHost.Services
{
    /// <summary>
    /// Opens a PDF file.
    /// </summary>
    public class HostPdfOpener : IPdfOpener
    {
        public void OpenPDF(string filePath)
        {
            if (File.Exists(filePath))
                HostLog.Write($"open PDF {filePath}");
            else
                HostLog.Write(string.Format(ApplicaStrings.NoApplicationsAvailableForTYPE, ".pdf") + $" ({filePath})");
        }
    }
}
